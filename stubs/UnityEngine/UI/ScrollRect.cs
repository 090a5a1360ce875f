// Stands in for Unity UI's ScrollRect: it keeps its normalized position and reports each change.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        Vector2 m_Position;
        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            set
            {
                if (m_Position == value)
                {
                    return;
                }
                m_Position = value;
                onValueChanged.Invoke(value);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Position.y; }
            set { normalizedPosition = new Vector2(m_Position.x, value); }
        }
    }
}
