using UnityEngine;

namespace Sollevik.Core.SollevikAttributes
{
    /// <summary>
    /// Shows a field in the inspector under another label; it holds only its text.
    /// </summary>
    public class LabelTextAttribute : PropertyAttribute
    {
        public readonly string Label;

        public LabelTextAttribute(string label)
        {
            Label = label;
        }
    }
}
