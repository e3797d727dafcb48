// Stand-in of the Essentials UI asset's AlphaFade, for building and running the project outside Unity: Show and Hide
// set the CanvasGroup's alpha and input at once instead of fading over time.
using UnityEngine;

namespace Essentials.UI.UIElements
{
    [RequireComponent(typeof(CanvasGroup))]
    public class AlphaFade : MonoBehaviour
    {
        public void Show() => Set(true);
        public void Hide() => Set(false);

        void Set(bool visible)
        {
            var group = GetComponent<CanvasGroup>();
            group.alpha = visible ? 1f : 0f;
            group.interactable = group.blocksRaycasts = visible;
        }
    }
}
