// Stand-in for Unity's event system (UnityEngine.EventSystems): the handler interfaces, and an
// EventSystem that keeps the selected object and sends a pointer click as the input module would.
using System;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        private GameObject _selected;

        /// <summary>A mouse click on the target: pointer enter, down (which selects it), up, click and exit.</summary>
        public void Click(GameObject target)
        {
            PointerEventData data = new PointerEventData();
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Select(target);
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            Send<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }

        private void Select(GameObject target)
        {
            if (target == _selected)
            {
                return;
            }
            BaseEventData data = new BaseEventData();
            if (_selected != null)
            {
                Send<IDeselectHandler>(_selected, h => h.OnDeselect(data));
            }
            _selected = target;
            Send<ISelectHandler>(target, h => h.OnSelect(data));
        }

        private static void Send<T>(GameObject target, Action<T> send)
        {
            // Only handlers on the target itself get the event. Unity's input module passes a
            // click up to the nearest parent that handles it, and sends the click only when the
            // pointer is released over the object it went down on.
            foreach (T handler in target.GetComponents<T>())
            {
                send(handler);
            }
        }
    }
}
