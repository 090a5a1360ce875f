// Stands in for Unity UI's ScrollRect: it keeps its normalized position and reports a change in its LateUpdate.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        Vector2 m_Position, m_Reported;
        public RectTransform content;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        // As Unity's, once a frame after the scripts' Update, so listeners see what followed the move.
        void LateUpdate()
        {
            if (m_Reported != m_Position)
            {
                m_Reported = m_Position;
                onValueChanged.Invoke(m_Position);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Position.y; }
            set { normalizedPosition = new Vector2(m_Position.x, value); }
        }
    }
}
