/*
 * Stores one crystal as a mesh with position, rotation and scale, and turns it into a
 * CombineInstance whose TRS matrix places the mesh when meshes are merged.
 */
using Sollevik.Utility;
using UnityEngine;
using Sollevik.Core.Math;

namespace Sollevik.CrystalGenerator
{
    [System.Serializable]
    public class CrystalInstance 
    {
        public Mesh mesh;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        /// <summary>
        /// The crystal's up axis.
        /// </summary>
        public Vector3 up { get { return rotation * Vector3.up; } }

     
        /// <summary>
        /// Scale given at construction; Grow adds fractions of it, so growth does not compound with
        /// the current scale.
        /// </summary>
        Vector3 startscale;

        public   CrystalInstance (Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.mesh = mesh;
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            startscale = scale;
        }


        public CombineInstance GetCombineInstance ()
        {
            return new CombineInstance
            {
                mesh = mesh,
                transform = Matrix4x4.TRS (position, rotation, scale)                
            };
        }

        public void Grow (float Growthspeed)
        {
            // Example: startscale (1,2,1) and Growthspeed 0.1 add (0.1,0.2,0.1) on every call.
            scale += new Vector3 (Growthspeed * startscale.x, Growthspeed * startscale.y, Growthspeed * startscale.z);
        }
    }
}
