using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sollevik.Utility
{
    /// <summary>
    /// Gives a placed piece its own values: each entry sets the public float field of that name, on the components
    /// of this object, to a random value between Min and Max.
    /// </summary>
    public class ProceduralDataRandomizer : MonoBehaviour
    {
        [Serializable]
        public class RandomizedField
        {
            public string FieldKey;
            public float Min;
            public float Max;
        }

        public List<RandomizedField> Fields = new List<RandomizedField>();

        public void _RandomizeData()
        {
            Component[] components = GetComponents<Component>();
            for (int i = 0; i < Fields.Count; i++)
            {
                float value = UnityEngine.Random.Range(Fields[i].Min, Fields[i].Max);
                for (int j = 0; j < components.Length; j++)
                {
                    var field = components[j].GetType().GetField(Fields[i].FieldKey);
                    if (field != null && field.FieldType == typeof(float))
                        field.SetValue(components[j], value);
                }
            }
        }
    }
}
