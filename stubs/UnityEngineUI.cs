// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMesh Pro (TMPro): the components
// keep their values; a Button's onClick and a ScrollRect's onValueChanged are plain events. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToList())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it resizes the image's RectTransform to
        /// the native pixel size of its sprite.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;

        internal override Component CloneTo(GameObject owner)
        {
            var copy = (Button)base.CloneTo(owner);
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class ScrollRect : Behaviour
    {
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
        /// <summary>
        /// A plain stored value here: setting it moves no content, unlike Unity, where it scrolls
        /// the ScrollRect's content horizontally.
        /// </summary>
        public float horizontalNormalizedPosition;

        internal override Component CloneTo(GameObject owner)
        {
            var copy = (ScrollRect)base.CloneTo(owner);
            copy.onValueChanged = new UnityEvent<Vector2>();
            return copy;
        }
    }

    public class Outline : Behaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class LayoutElement : Behaviour
    {
        public float preferredWidth;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
    }
}
