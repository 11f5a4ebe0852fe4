// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events): components that hold what is
// set on them; a button runs its listeners when clicked. No layout is computed, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void Invoke() { foreach (UnityAction call in _listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Filled }
        public Type type;
        public float fillAmount = 1f;
    }

    /// <summary>
    /// No pointer input reaches this Button: onClick runs only when Invoke is called. interactable
    /// is merely stored here, whereas Unity's Button ignores clicks while it is false.
    /// </summary>
    public sealed class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public sealed class LayoutElement : MonoBehaviour
    {
        public float preferredHeight = -1f, preferredWidth = -1f, flexibleHeight = -1f, flexibleWidth = -1f;
    }

    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public RectOffset padding;
        public TextAnchor childAlignment;
        public bool childForceExpandWidth;
    }

    public sealed class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public sealed class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
