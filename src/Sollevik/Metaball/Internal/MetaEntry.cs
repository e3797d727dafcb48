/*
 * Links one shape to its kind and to its index in that kind's list.
 */
using Unity.Collections;
using UnityEngine;
using static Sollevik.Metaball.Internal.MetaballExtensions;
using static Unity.Mathematics.math;

namespace Sollevik.Metaball.Internal
{

    public struct MetaEntry
    {
        public int ObjectID;
        public MetaType MetaObjectType;
        
    }

}
