/*
 * Drives a dropdown built from separate UI objects: a caption label, a popup panel, a click
 * blocker behind it and one check label per option. SetSelected records the chosen index and
 * rewrites the check marks so only that row shows "✓". OpenPopup first asks SearchBar to close any
 * open popups, then shows the blocker and popup above their siblings. ClosePopup hides both.
 * IsOpen follows these calls, so TogglePopup switches between them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CollectionQualityOfLife
{
    /// <summary>Wires up a hand-built dropdown: caption, popup list, blocker and check marks.</summary>
    internal sealed class DropdownControl
    {
        private readonly TextMeshProUGUI _caption;
        private readonly GameObject _popup;
        private readonly GameObject _blocker;
        private readonly List<TextMeshProUGUI> _checks;
        /// <summary>
        /// Starts at 0, so the first option shows the check mark if the popup opens before
        /// SetSelected is called.
        /// </summary>
        private int _selectedIndex;

        public bool IsOpen { get; private set; }

        public DropdownControl(TextMeshProUGUI caption, GameObject popup, GameObject blocker, List<TextMeshProUGUI> checks)
        {
            _caption = caption;
            _popup = popup;
            _blocker = blocker;
            _checks = checks;
        }

        public void SetCaption(string text, bool highlight)
        {
            if (_caption != null)
            {
                _caption.text = text;
                // A highlighted caption uses SearchBar.Accent; otherwise it is white.
                _caption.color = highlight ? SearchBar.Accent : Color.white;
            }
        }

        public void SetSelected(int index)
        {
            _selectedIndex = index;
            RefreshChecks();
        }

        private void RefreshChecks()
        {
            for (int i = 0; i < _checks.Count; i++)
            {
                if (_checks[i] != null)
                {
                    // An index outside the list, such as -1, leaves every row without a check
                    // mark.
                    _checks[i].text = (i == _selectedIndex) ? "✓" : "";
                }
            }
        }

        public void TogglePopup()
        {
            if (IsOpen)
            {
                ClosePopup();
                return;
            }
            OpenPopup();
        }

        public void OpenPopup()
        {
            // only one dropdown open at a time
            SearchBar.ClosePopups();

            // The blocker goes to the last sibling first, then the popup does, so the popup ends
            // up drawn above the blocker.
            if (_blocker != null)
            {
                _blocker.SetActive(true);
                _blocker.transform.SetAsLastSibling();
            }
            if (_popup != null)
            {
                _popup.SetActive(true);
                _popup.transform.SetAsLastSibling();
            }
            // Check marks are redrawn on every open, so a selection changed while the popup was
            // closed shows correctly.
            RefreshChecks();
            IsOpen = true;
        }

        public void ClosePopup()
        {
            if (_popup != null)
            {
                _popup.SetActive(false);
            }
            if (_blocker != null)
            {
                _blocker.SetActive(false);
            }
            IsOpen = false;
        }
    }
}
