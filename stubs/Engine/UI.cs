// Stand-in for Unity's UI (UnityEngine.UI): graphics, images and selectables.
namespace UnityEngine.UI
{
    // A graphic lives on a RectTransform (every object given one is made with a RectTransform).
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour { }
}
