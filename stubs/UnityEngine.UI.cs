// Stand-in of the Unity engine's UI (RectTransform, CanvasGroup, Sprite, SpriteRenderer and UnityEngine.UI) and of
// TextMeshPro, for building and running the project outside Unity: components hold their values and raise their events;
// nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
            => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped in this stub, while Unity's Sprite.Create keeps it as the sprite's
        /// pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : Behaviour
    {
    }

    public partial class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public partial class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public partial class AspectRatioFitter : Behaviour
    {
        public enum AspectMode { None, FitInParent }
        public AspectMode aspectMode { get; set; }
    }

    public partial class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public virtual void Select() { }
    }

    public partial class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public partial class Toggle : Selectable
    {
        /// <summary>
        /// Setting isOn raises no event in this stub, while Unity's Toggle invokes onValueChanged.
        /// </summary>
        public bool isOn { get; set; }
    }

    public partial class Scrollbar : Selectable
    {
    }

    public partial class ScrollRect : Behaviour
    {
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; } = 1f;
    }
}

namespace TMPro
{
    using UnityEngine.UI;

    public partial class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_InputField : Selectable
    {
        string text_ = "";
        public string text { get => text_; set => text_ = value ?? ""; }
        public void ActivateInputField() { }
        public void DeactivateInputField(bool clearSelection = false) { }
        public void ReleaseSelection() { }
    }
}
