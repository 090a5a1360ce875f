// Stands in for UnityEngine.EventSystems: UIBehaviour, EventSystem, pointer event data, raycast results and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        // The UI object under the pointer, set by the start or a test; none by default.
        public GameObject pointerOverObject;

        public GameObject currentSelectedGameObject { get; private set; }

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(e => e == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        void OnEnable()
        {
            s_Systems.Add(this);
        }

        void OnDisable()
        {
            s_Systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        /// <summary>
        /// The pointerId is ignored and only pointerOverObject is checked, whereas Unity's
        /// EventSystem asks its input module whether that pointer last hit a UI object.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId = -1)
        {
            return pointerOverObject != null;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (pointerOverObject != null)
            {
                raycastResults.Add(new RaycastResult { gameObject = pointerOverObject });
            }
        }
    }
}
