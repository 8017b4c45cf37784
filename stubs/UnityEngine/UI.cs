// Stand-in for Unity's UI (UnityEngine.UI): components that hold what the mod sets, with no drawing.
// A Button runs its onClick when clicked.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
    }

    public class Outline : Behaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }

    public class RectMask2D : Behaviour
    {
    }

    public struct ColorBlock
    {
        public Color highlightedColor;
        public Color pressedColor;
    }

    public class Selectable : Behaviour
    {
        public enum Transition
        {
            None,
            ColorTint
        }

        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// This stub runs onClick for any click and ignores eventData; Unity's Button skips
        /// non-left clicks and inactive or non-interactable buttons.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }
}
