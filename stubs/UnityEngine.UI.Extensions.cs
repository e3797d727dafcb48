// Stand-in of the Unity UI Extensions package's ScrollRect extensions, for building and running the project outside Unity.
namespace UnityEngine.UI.Extensions
{
    public static class ScrollRectExtensions
    {
        public static void ScrollToBottom(this ScrollRect scrollRect) => scrollRect.verticalNormalizedPosition = 0f;
    }
}
