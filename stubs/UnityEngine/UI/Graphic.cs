// Stand-in for the Unity engine's UI components (UnityEngine.UI: Graphic, Image, RawImage, Text, Selectable,
// Button, InputField), for running the game's scripts off-engine. Nothing is drawn; values are kept.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic { }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public int fontSize { get; set; } = 14;

        // No font metrics here: half the font size a character.
        public float preferredWidth => (text ?? string.Empty).Length * fontSize * 0.5f;
    }

    public class Selectable : MonoBehaviour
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
