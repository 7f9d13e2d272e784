// Stand-in for the Unity engine's UI components (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, Text, Selectable,
// Button, InputField), for running the game's scripts off-engine. Nothing is drawn; values are kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;

        // No font metrics here: half the font size a character.
        public float preferredWidth => (text ?? string.Empty).Length * fontSize * 0.5f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Image image { get; set; }
    }

    public class Button : Selectable { }

    public class InputField : Selectable
    {
        public string text { get; set; } = string.Empty;
    }
}
