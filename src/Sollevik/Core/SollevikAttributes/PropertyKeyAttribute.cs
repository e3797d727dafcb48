using UnityEngine;

namespace Sollevik.Core.SollevikAttributes
{
    /// <summary>
    /// Groups a field in the inspector under a key, shown or hidden by the flag; it holds only its values.
    /// </summary>
    public class PropertyKeyAttribute : PropertyAttribute
    {
        public readonly string Key;
        public readonly bool Flag;

        public PropertyKeyAttribute(string key, bool flag)
        {
            Key = key;
            Flag = flag;
        }
    }
}
