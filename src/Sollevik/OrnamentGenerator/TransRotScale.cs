using UnityEngine;

namespace Sollevik.OrnamentGenerator
{
    /// <summary>
    /// The placement of one copy as an algorithm returns it. The default is the identity: no offset,
    /// no rotation and a scale of one.
    /// </summary>
    public class TransRotScale
    {
        public Vector3 Position;
        public Vector3 EulerRotation;
        public Vector3 Scale = Vector3.one;
    }
}
