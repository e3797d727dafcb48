using UnityEngine;

namespace Sollevik.Core.SollevikAttributes
{
    /// <summary>
    /// Shows a title above a field in the inspector; it holds only its text.
    /// </summary>
    public class TitleTextAttribute : PropertyAttribute
    {
        public readonly string Title;

        public TitleTextAttribute(string title)
        {
            Title = title;
        }
    }
}
