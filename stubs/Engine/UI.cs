// Stand-in for Unity's UI (UnityEngine.UI): graphics, images and selectables.
namespace UnityEngine.UI
{
    // A graphic lives on a RectTransform; adding one to a plain object gives the object a RectTransform.
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        internal override bool wantsRectTransform => true;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }
}
