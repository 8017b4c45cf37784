// Stand-in for TextMeshPro (TMPro): text, input field and dropdown components that hold what is set,
// with no drawing. Setting an input field's text to a new value fires onValueChanged; selecting and
// deselecting it fire onSelect and onDeselect.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset;
    }

    public enum FontStyles
    {
        Normal,
        Italic
    }

    public enum TextAlignmentOptions
    {
        Left,
        Center
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
    }

    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        private string _text = "";

        public RectTransform textViewport;
        public TextMeshProUGUI textComponent;
        public Graphic placeholder;
        public bool customCaretColor;
        public Color caretColor;
        public int caretWidth;
        public float caretBlinkRate;
        public Color selectionColor;

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public SelectionEvent onSelect { get; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; } = new SelectionEvent();

        public string text
        {
            get => _text;
            set
            {
                if (value == _text)
                {
                    return;
                }
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// This stub's OnSelect only fires onSelect with the current text; TextMeshPro's input
        /// field also activates itself for editing when selected.
        /// </summary>
        public void OnSelect(BaseEventData eventData) => onSelect.Invoke(_text);

        public void OnDeselect(BaseEventData eventData) => onDeselect.Invoke(_text);
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
    }
}
