/*
 * Builds and drives a search bar and three custom dropdowns (status filter, A-Z sort, recent sort)
 * on the collection canvas. EnsureBuilt is reached from every controller Populate through the
 * Harmony postfix; it finds the owning panel, tidies the game's own close button and filter
 * dropdown, and builds the widgets only when one of the four named objects is missing. Input and
 * dropdown callbacks write the query, StatusFilter and SortMode into CollectionQualityOfLifeMod,
 * resync captions, and call Refresh. Refresh resets paging and repopulates, which fires the
 * postfix and EnsureBuilt again; that call then returns early because the bar already exists.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CollectionQualityOfLife
{
    internal static class SearchBar
    {
        /// <summary>
        /// Holds the controls from the latest Build only; Build clears it before adding its three
        /// new dropdowns, so ClosePopups never reaches widgets from an earlier build.
        /// </summary>
        private static readonly List<DropdownControl> _allDropdowns = new List<DropdownControl>();

        private static TMP_InputField _input;
        private static GameObject _clearButton;
        private static DropdownControl _showDropdown;
        private static DropdownControl _azDropdown;
        private static DropdownControl _recentDropdown;
        /// <summary>
        /// The controller last seen by EnsureBuilt; Refresh needs it and does nothing while it is
        /// null.
        /// </summary>
        private static CollectionCanvasController _controller;
        private static bool _built;

        /// <summary>
        /// Shared with other types; the bar switches between this and FocusBg as the input gains
        /// and loses focus.
        /// </summary>
        internal static readonly Color NormalBg = new Color(0f, 0f, 0f, 0.55f);
        private static readonly Color FocusBg = new Color(0.16f, 0.13f, 0.05f, 0.92f);
        internal static readonly Color Accent = new Color(1f, 0.8f, 0.35f, 1f);
        /// <summary>
        /// Instance IDs of buttons and dropdowns already handled, so repeated EnsureBuilt calls on
        /// every redraw do not patch the same object twice.
        /// </summary>
        private static readonly HashSet<int> _closeFeelChecked = new HashSet<int>();
        private static readonly HashSet<int> _vanillaDropdownHidden = new HashSet<int>();

        /// <summary>
        /// Runs on every controller Populate, so it must be cheap when the bar exists; any
        /// exception is logged rather than thrown back into the game's redraw.
        /// </summary>
        public static void EnsureBuilt(CollectionCanvasController controller)
        {
            if (controller == null) return;
            _controller = controller;

            AttachGameCloseButtonFeel(controller);
            HideVanillaFilterDropdown(controller);

            try
            {
                Traverse traverse = Traverse.Create(controller);
                RectTransform outerPanelRT = traverse.Field("_outerPanelRT").GetValue<RectTransform>();
                Transform parent = outerPanelRT != null ? outerPanelRT : controller.transform;

                // All four named objects must be present to skip building; if any one is missing,
                // Build runs and first destroys the leftovers by name, so a partly built bar is
                // replaced whole.
                if (parent != null
                    && parent.Find("CollectionQualityOfLifeBar") != null
                    && parent.Find("ShowDropdown") != null
                    && parent.Find("AzDropdown") != null
                    && parent.Find("RecentDropdown") != null)
                {
                    _built = true;
                    return;
                }

                Build(controller);
            }
            catch (Exception ex)
            {
                MelonLogger.Error("CollectionQualityOfLife: failed to build search bar: " + ex);
            }
        }

        /// <summary>
        /// Looks for buttons whose persistent onClick calls the controller's CloseMenu and adds
        /// ButtonFeel to them unless they already carry ButtonAnimations or ButtonFeel.
        /// </summary>
        internal static void AttachGameCloseButtonFeel(CollectionCanvasController controller)
        {
            try
            {
                Button[] buttons = controller.GetComponentsInChildren<Button>(true);
                for (int i = 0; i < buttons.Length; i++)
                {
                    Button button = buttons[i];
                    if (button == null) continue;

                    int id = button.GetInstanceID();
                    // An ID is recorded only after a matching CloseMenu listener is found, so
                    // buttons without one are scanned again on each call.
                    if (_closeFeelChecked.Contains(id)) continue;

                    Button.ButtonClickedEvent clickEvent = button.onClick;
                    int count = clickEvent.GetPersistentEventCount();
                    for (int listener = 0; listener < count; listener++)
                    {
                        // Only listeners serialized in the scene are visible through the
                        // persistent-event API; listeners added from code at runtime are not
                        // checked here.
                        if (clickEvent.GetPersistentTarget(listener) != controller) continue;
                        if (clickEvent.GetPersistentMethodName(listener) != "CloseMenu") continue;

                        _closeFeelChecked.Add(id);
                        if (button.GetComponent<ButtonAnimations>() != null || button.GetComponent<ButtonFeel>() != null)
                        {
                            break;
                        }

                        button.gameObject.AddComponent<ButtonFeel>();
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds the game's own TMP dropdown by its persistent onValueChanged listener pointing at
        /// the controller's OnDropdownValueChangedCallback, then turns it off so it does not sit
        /// beside the custom Show dropdown.
        /// </summary>
        internal static void HideVanillaFilterDropdown(CollectionCanvasController controller)
        {
            try
            {
                TMP_Dropdown[] dropdowns = controller.GetComponentsInChildren<TMP_Dropdown>(true);
                for (int i = 0; i < dropdowns.Length; i++)
                {
                    TMP_Dropdown dropdown = dropdowns[i];
                    if (dropdown == null) continue;

                    int id = dropdown.GetInstanceID();
                    if (_vanillaDropdownHidden.Contains(id)) continue;

                    TMP_Dropdown.DropdownEvent changed = dropdown.onValueChanged;
                    int count = changed.GetPersistentEventCount();
                    for (int listener = 0; listener < count; listener++)
                    {
                        if (changed.GetPersistentTarget(listener) != controller) continue;
                        if (changed.GetPersistentMethodName(listener) != "OnDropdownValueChangedCallback") continue;

                        _vanillaDropdownHidden.Add(id);

                        // RemoveFiltering is called before hiding, and its exception is swallowed
                        // so a failure there still lets the dropdown be deactivated.
                        try { controller.RemoveFiltering(); } catch { }

                        dropdown.gameObject.SetActive(false);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the whole bar under the controller's outer panel, or the controller itself when
        /// that field is null, and also hands that parent and font to InfoPanel so the panel
        /// matches the bar.
        /// </summary>
        private static void Build(CollectionCanvasController controller)
        {
            Traverse traverse = Traverse.Create(controller);
            RectTransform outerPanelRT = traverse.Field("_outerPanelRT").GetValue<RectTransform>();
            TextMeshProUGUI pagesNumberTMP = traverse.Field("_pagesNumberTMP").GetValue<TextMeshProUGUI>();

            Transform parent = outerPanelRT != null ? outerPanelRT : controller.transform;
            // Borrows the font of the page-number text so the new widgets match the game's look;
            // without that label the TMP default font is used.
            TMP_FontAsset font = pagesNumberTMP != null ? pagesNumberTMP.font : TMP_Settings.defaultFontAsset;

            InfoPanel.ParentTransform = parent;
            InfoPanel.Font = font;

            // Every name this code has ever created under the parent, including popups and
            // blockers, is destroyed first so a rebuild starts from an empty slot instead of
            // doubling objects.
            string[] legacyNames = new string[]
            {
                "CollectionQualityOfLifeBar", "ShowButton", "SortButton",
                "ShowDropdown", "AzDropdown", "RecentDropdown",
                "ShowDropdownPopup", "AzDropdownPopup", "RecentDropdownPopup",
                "ShowDropdownBlocker", "AzDropdownBlocker", "RecentDropdownBlocker"
            };
            for (int i = 0; i < legacyNames.Length; i++)
            {
                Transform old = parent.Find(legacyNames[i]);
                // DestroyImmediate is used because a plain Destroy waits until the end of the
                // frame, and the new objects below reuse the same names that EnsureBuilt later
                // looks up with Find.
                if (old != null) UnityEngine.Object.DestroyImmediate(old.gameObject);
            }

            GameObject barObject = new GameObject("CollectionQualityOfLifeBar", typeof(RectTransform));
            barObject.transform.SetParent(parent, false);
            RectTransform barRT = barObject.GetComponent<RectTransform>();
            // Anchored to the bottom centre of the parent and raised 14 units; at 460 wide it
            // spans -230 to 230 around the centre, which the dropdown offsets below leave clear.
            barRT.anchorMin = new Vector2(0.5f, 0f);
            barRT.anchorMax = new Vector2(0.5f, 0f);
            barRT.pivot = new Vector2(0.5f, 0f);
            barRT.sizeDelta = new Vector2(460f, 46f);
            barRT.anchoredPosition = new Vector2(0f, 14f);

            Image bg = barObject.AddComponent<Image>();
            bg.color = NormalBg;
            bg.raycastTarget = true;

            // The outline starts disabled and is switched on only by the onSelect listener as a
            // focus highlight.
            Outline outline = barObject.AddComponent<Outline>();
            outline.effectColor = new Color(Accent.r, Accent.g, Accent.b, 0.9f);
            outline.effectDistance = new Vector2(2f, -2f);
            outline.enabled = false;

            GameObject textArea = new GameObject("Text Area", typeof(RectTransform));
            textArea.transform.SetParent(barObject.transform, false);
            RectTransform textAreaRT = textArea.GetComponent<RectTransform>();
            textAreaRT.anchorMin = Vector2.zero;
            textAreaRT.anchorMax = Vector2.one;
            // The right inset of 46 keeps typed text clear of the clear button, which occupies the
            // last 42 units of the bar.
            textAreaRT.offsetMin = new Vector2(12f, 4f);
            textAreaRT.offsetMax = new Vector2(-46f, -4f);
            textArea.AddComponent<RectMask2D>();

            GameObject placeholderObj = MakeLabel(textArea.transform, "Placeholder", font, "Search name or unlock...");
            TextMeshProUGUI placeholder = placeholderObj.GetComponent<TextMeshProUGUI>();
            placeholder.fontStyle = FontStyles.Italic;
            placeholder.color = new Color(1f, 1f, 1f, 0.45f);

            GameObject textObj = MakeLabel(textArea.transform, "Text", font, "");
            TextMeshProUGUI inputText = textObj.GetComponent<TextMeshProUGUI>();
            inputText.color = Color.white;

            _input = barObject.AddComponent<TMP_InputField>();
            _input.textViewport = textAreaRT;
            _input.textComponent = inputText;
            _input.placeholder = placeholder;
            _input.customCaretColor = true;
            _input.caretColor = Accent;
            _input.caretWidth = 3;
            _input.caretBlinkRate = 0.85f;
            _input.selectionColor = new Color(Accent.r, Accent.g, Accent.b, 0.35f);
            // The saved query is restored before OnQueryChanged is attached, so rebuilding the bar
            // does not fire a refresh and reset the page to 1.
            _input.text = CollectionQualityOfLifeMod.CurrentQuery ?? "";
            _input.onValueChanged.AddListener(OnQueryChanged);
            // Focus styling only: selection swaps the background to FocusBg and shows the outline,
            // deselection restores both.
            _input.onSelect.AddListener((string _) => { bg.color = FocusBg; outline.enabled = true; });
            _input.onDeselect.AddListener((string _) => { bg.color = NormalBg; outline.enabled = false; });

            GameObject clearObj = new GameObject("ClearButton", typeof(RectTransform));
            clearObj.transform.SetParent(barObject.transform, false);
            RectTransform clearRT = clearObj.GetComponent<RectTransform>();
            clearRT.anchorMin = new Vector2(1f, 0f);
            clearRT.anchorMax = new Vector2(1f, 1f);
            clearRT.offsetMin = new Vector2(-42f, 5f);
            clearRT.offsetMax = new Vector2(-5f, -5f);
            Image clearImage = clearObj.AddComponent<Image>();
            // Fully transparent yet still a raycast target, so the area around the × glyph takes
            // clicks.
            clearImage.color = new Color(0f, 0f, 0f, 0f);
            clearImage.raycastTarget = true;
            Button clearButton = clearObj.AddComponent<Button>();
            clearButton.targetGraphic = clearImage;
            clearButton.transition = Selectable.Transition.None;
            // Setting the text raises onValueChanged, so clearing runs OnQueryChanged, which saves
            // the empty query, hides this button and refreshes.
            clearButton.onClick.AddListener(delegate
            {
                if (_input != null) _input.text = "";
            });
            clearObj.AddComponent<ButtonFeel>();

            GameObject xObj = MakeLabel(clearObj.transform, "Label", font, "×");
            TextMeshProUGUI xText = xObj.GetComponent<TextMeshProUGUI>();
            xText.alignment = TextAlignmentOptions.Center;
            xText.fontSize = 26f;
            xText.color = Accent;

            _clearButton = clearObj;
            // Shows the button only when the restored query is non-empty; it must run after
            // _clearButton is assigned.
            UpdateClearButton();

            // Only the three dropdowns created below are kept, dropping any left from an earlier
            // Build.
            _allDropdowns.Clear();

            // Placed at x -350 with width 200, so it spans -450 to -250, left of the bar's -230
            // edge; the option index is stored directly as StatusFilter.
            _showDropdown = BuildDropdown(parent, font, "ShowDropdown", -350f, 200f,
                new string[] { "All", "Unlocked", "Locked", "Unlockable", "New" },
                delegate(int index)
                {
                    CollectionQualityOfLifeMod.StatusFilter = index;
                    SyncDropdownCaptions();
                    Refresh();
                },
                delegate
                {
                    CollectionQualityOfLifeMod.StatusFilter = 0;
                    SyncDropdownCaptions();
                    Refresh();
                });

            // Spans 257 to 387 right of the bar; any index other than 0 maps to SortMode 1, so
            // only 0 and 1 come from this control.
            _azDropdown = BuildDropdown(parent, font, "AzDropdown", 322f, 130f,
                new string[] { "A-Z", "Z-A" },
                delegate(int index)
                {
                    CollectionQualityOfLifeMod.SortMode = index != 0 ? 1 : 0;
                    SyncDropdownCaptions();
                    Refresh();
                },
                delegate
                {
                    CollectionQualityOfLifeMod.SortMode = 0;
                    SyncDropdownCaptions();
                    Refresh();
                });

            // Spans 392 to 552, just right of the A-Z control; index 0 sets SortMode 2 and index 1
            // sets SortMode 3, sharing the one SortMode field with the A-Z control.
            _recentDropdown = BuildDropdown(parent, font, "RecentDropdown", 472f, 160f,
                new string[] { "Newest first", "Oldest first" },
                delegate(int index)
                {
                    CollectionQualityOfLifeMod.SortMode = index == 0 ? 2 : 3;
                    SyncDropdownCaptions();
                    Refresh();
                },
                delegate
                {
                    // Reset here falls back to SortMode 0, the same A-Z ordering the A-Z control's
                    // reset uses.
                    CollectionQualityOfLifeMod.SortMode = 0;
                    SyncDropdownCaptions();
                    Refresh();
                });

            // Sets the starting captions and checks from the mod's current StatusFilter and
            // SortMode rather than leaving them blank.
            SyncDropdownCaptions();
            _built = true;
            MelonLogger.Msg("Collection Quality of Life bar built.");
        }

        /// <summary>
        /// Rebuilds all three captions and selection marks from the mod's shared state, so
        /// whichever control changed it, the other two reflect the result.
        /// </summary>
        private static void SyncDropdownCaptions()
        {
            if (_showDropdown != null)
            {
                string[] showOptions = new string[] { "All", "Unlocked", "Locked", "Unlockable", "New" };
                // Clamping guards the array index: a StatusFilter of 7 shows "New" (index 4) and
                // -1 shows "All" (index 0).
                int index = Mathf.Clamp(CollectionQualityOfLifeMod.StatusFilter, 0, 4);
                _showDropdown.SetCaption("Show: " + showOptions[index], false);
                _showDropdown.SetSelected(index);
            }

            // SortMode 0 or 1 counts as an A-Z order and 2 or 3 as a recent order; the two sort
            // controls get opposite values of this flag, so only one of them receives true at a
            // time.
            bool atoz = CollectionQualityOfLifeMod.SortMode <= 1;

            if (_azDropdown != null)
            {
                _azDropdown.SetCaption(CollectionQualityOfLifeMod.SortMode == 1 ? "Z-A" : "A-Z", atoz);
                _azDropdown.SetSelected(CollectionQualityOfLifeMod.SortMode == 1 ? 1 : 0);
            }

            if (_recentDropdown != null)
            {
                // With an A-Z order active the recent caption reads just "Recent" while its
                // selection still points at index 0.
                string recentCaption = "Recent";
                if (CollectionQualityOfLifeMod.SortMode == 2) recentCaption = "Recent: Newest";
                else if (CollectionQualityOfLifeMod.SortMode == 3) recentCaption = "Recent: Oldest";
                _recentDropdown.SetCaption(recentCaption, !atoz);
                _recentDropdown.SetSelected(CollectionQualityOfLifeMod.SortMode == 3 ? 1 : 0);
            }
        }

        /// <summary>
        /// Called on card clicks and menu close as well as by the controls themselves; null entries
        /// are skipped.
        /// </summary>
        public static void ClosePopups()
        {
            for (int i = 0; i < _allDropdowns.Count; i++)
            {
                if (_allDropdowns[i] != null) _allDropdowns[i].ClosePopup();
            }
        }

        /// <summary>
        /// Builds a button, a popup and a full-parent blocker as siblings under the parent, all
        /// hidden except the button, and returns the DropdownControl that ties them together.
        /// </summary>
        private static DropdownControl BuildDropdown(Transform parent, TMP_FontAsset font, string name, float xOffset, float width, string[] options, Action<int> onSelect, Action onReset)
        {
            GameObject ddObj = new GameObject(name, typeof(RectTransform));
            ddObj.transform.SetParent(parent, false);
            RectTransform ddRT = ddObj.GetComponent<RectTransform>();
            ddRT.anchorMin = new Vector2(0.5f, 0f);
            ddRT.anchorMax = new Vector2(0.5f, 0f);
            ddRT.pivot = new Vector2(0.5f, 0f);
            ddRT.sizeDelta = new Vector2(width, 46f);
            ddRT.anchoredPosition = new Vector2(xOffset, 14f);

            Image ddBg = ddObj.AddComponent<Image>();
            ddBg.color = NormalBg;
            ddBg.raycastTarget = true;

            GameObject captionObj = MakeLabel(ddObj.transform, "Label", font, "");
            TextMeshProUGUI caption = captionObj.GetComponent<TextMeshProUGUI>();
            caption.alignment = TextAlignmentOptions.Center;
            caption.fontSize = 20f;
            caption.color = Color.white;
            // The right inset of 24 leaves room for the arrow, which fills the last 28 units.
            captionObj.GetComponent<RectTransform>().offsetMax = new Vector2(-24f, 0f);

            GameObject arrowObj = MakeLabel(ddObj.transform, "Arrow", font, "▼");
            TextMeshProUGUI arrow = arrowObj.GetComponent<TextMeshProUGUI>();
            arrow.alignment = TextAlignmentOptions.Center;
            arrow.fontSize = 15f;
            arrow.color = Accent;
            RectTransform arrowRT = arrowObj.GetComponent<RectTransform>();
            arrowRT.anchorMin = new Vector2(1f, 0f);
            arrowRT.anchorMax = new Vector2(1f, 1f);
            arrowRT.offsetMin = new Vector2(-28f, 0f);
            arrowRT.offsetMax = Vector2.zero;

            GameObject popupObj = new GameObject(name + "Popup", typeof(RectTransform));
            popupObj.transform.SetParent(parent, false);
            RectTransform popupRT = popupObj.GetComponent<RectTransform>();
            popupRT.anchorMin = new Vector2(0.5f, 0f);
            popupRT.anchorMax = new Vector2(0.5f, 0f);
            popupRT.pivot = new Vector2(0.5f, 0f);
            // The popup holds one row per option plus the reset row and 8 units of padding; five
            // options give 42 × 6 + 8 = 260 units tall.
            float itemHeight = 42f;
            // Options + reset row, plus padding.
            popupRT.sizeDelta = new Vector2(width, itemHeight * (options.Length + 1) + 8f);
            // Its bottom sits at 66, which is the control's 14-unit lift plus its 46-unit height
            // plus a 6-unit gap, so the list opens upward above the control.
            popupRT.anchoredPosition = new Vector2(xOffset, 66f);

            Image popupBg = popupObj.AddComponent<Image>();
            popupBg.color = new Color(0.1f, 0.1f, 0.11f, 0.98f);
            popupBg.raycastTarget = true;

            Outline popupOutline = popupObj.AddComponent<Outline>();
            popupOutline.effectColor = new Color(Accent.r, Accent.g, Accent.b, 0.55f);
            popupOutline.effectDistance = new Vector2(1.5f, -1.5f);

            // The popup stays hidden until TogglePopup opens it.
            popupObj.SetActive(false);

            // Stretched over the whole parent with a transparent raycast image, so a click
            // anywhere outside the popup hits it and closes the list.
            GameObject blockerObj = new GameObject(name + "Blocker", typeof(RectTransform));
            blockerObj.transform.SetParent(parent, false);
            RectTransform blockerRT = blockerObj.GetComponent<RectTransform>();
            blockerRT.anchorMin = Vector2.zero;
            blockerRT.anchorMax = Vector2.one;
            blockerRT.offsetMin = Vector2.zero;
            blockerRT.offsetMax = Vector2.zero;

            Image blockerImg = blockerObj.AddComponent<Image>();
            blockerImg.color = new Color(0f, 0f, 0f, 0f);
            blockerImg.raycastTarget = true;
            blockerObj.SetActive(false);

            // Declared before the buttons so their closures share this variable; it is assigned
            // only at the end, and the null checks cover any click before then.
            DropdownControl control = null;
            List<TextMeshProUGUI> checks = new List<TextMeshProUGUI>();

            for (int i = 0; i < options.Length; i++)
            {
                // A per-iteration copy so each option's click passes its own index instead of the
                // final loop value.
                int optionIndex = i;
                GameObject optionObj = new GameObject("Option" + optionIndex, typeof(RectTransform));
                optionObj.transform.SetParent(popupObj.transform, false);
                RectTransform optionRT = optionObj.GetComponent<RectTransform>();
                optionRT.anchorMin = new Vector2(0f, 1f);
                optionRT.anchorMax = new Vector2(1f, 1f);
                optionRT.pivot = new Vector2(0.5f, 1f);
                optionRT.sizeDelta = new Vector2(0f, itemHeight);
                // Rows stack downward from 4 units below the popup top; option 2 sits at -4 - 2 ×
                // 42 = -88.
                optionRT.anchoredPosition = new Vector2(0f, -4f - optionIndex * itemHeight);

                Image optionBg = optionObj.AddComponent<Image>();
                optionBg.color = new Color(1f, 1f, 1f, 0.05f);
                optionBg.raycastTarget = true;

                Button optionBtn = optionObj.AddComponent<Button>();
                optionBtn.targetGraphic = optionBg;
                ColorBlock optionColors = optionBtn.colors;
                optionColors.highlightedColor = new Color(2.2f, 2.2f, 2.2f, 1f); // hover = lighter
                optionColors.pressedColor = new Color(0.7f, 0.7f, 0.7f);
                optionBtn.colors = optionColors;
                optionBtn.onClick.AddListener(delegate
                {
                    onSelect(optionIndex);
                    if (control != null) control.ClosePopup();
                });
                optionObj.AddComponent<ButtonFeel>();

                GameObject labelObj = MakeLabel(optionObj.transform, "Label", font, options[optionIndex]);
                TextMeshProUGUI label = labelObj.GetComponent<TextMeshProUGUI>();
                label.alignment = TextAlignmentOptions.Left;
                label.fontSize = 20f;
                label.color = Color.white;
                RectTransform labelRT = labelObj.GetComponent<RectTransform>();
                labelRT.offsetMin = new Vector2(14f, 0f);
                labelRT.offsetMax = new Vector2(-34f, 0f);

                GameObject checkObj = MakeLabel(optionObj.transform, "Check", font, "");
                TextMeshProUGUI check = checkObj.GetComponent<TextMeshProUGUI>();
                check.alignment = TextAlignmentOptions.Center;
                check.fontSize = 20f;
                check.color = Accent;
                RectTransform checkRT = checkObj.GetComponent<RectTransform>();
                checkRT.anchorMin = new Vector2(1f, 0f);
                checkRT.anchorMax = new Vector2(1f, 1f);
                checkRT.offsetMin = new Vector2(-32f, 0f);
                checkRT.offsetMax = Vector2.zero;

                // The check labels are stored in option order, matching the indices passed to
                // onSelect and SetSelected.
                checks.Add(check);
            }

            // Reset: its own themed row below the options.
            GameObject resetObj = new GameObject("ResetRow", typeof(RectTransform));
            resetObj.transform.SetParent(popupObj.transform, false);
            RectTransform resetRT = resetObj.GetComponent<RectTransform>();
            resetRT.anchorMin = new Vector2(0f, 1f);
            resetRT.anchorMax = new Vector2(1f, 1f);
            resetRT.pivot = new Vector2(0.5f, 1f);
            resetRT.sizeDelta = new Vector2(0f, itemHeight);
            // Sits directly after the last option, at -4 - n × 42 for n options.
            resetRT.anchoredPosition = new Vector2(0f, -4f - options.Length * itemHeight);

            Image resetBg = resetObj.AddComponent<Image>();
            resetBg.color = new Color(Accent.r, Accent.g, Accent.b, 0.10f);
            resetBg.raycastTarget = true;

            Button resetBtn = resetObj.AddComponent<Button>();
            resetBtn.targetGraphic = resetBg;
            ColorBlock resetColors = resetBtn.colors;
            resetColors.highlightedColor = new Color(2.2f, 2.2f, 2.2f, 1f);
            resetColors.pressedColor = new Color(0.7f, 0.7f, 0.7f);
            resetBtn.colors = resetColors;
            resetBtn.onClick.AddListener(delegate
            {
                // onReset is optional and skipped when null; the popup closes either way.
                if (onReset != null) onReset();
                if (control != null) control.ClosePopup();
            });
            resetObj.AddComponent<ButtonFeel>();

            GameObject resetLabelObj = MakeLabel(resetObj.transform, "Label", font, "Reset");
            TextMeshProUGUI resetLabel = resetLabelObj.GetComponent<TextMeshProUGUI>();
            resetLabel.alignment = TextAlignmentOptions.Center;
            resetLabel.fontStyle = FontStyles.Italic;
            resetLabel.fontSize = 19f;
            resetLabel.color = Accent;

            Button dropdownBtn = ddObj.AddComponent<Button>();
            dropdownBtn.targetGraphic = ddBg;
            ColorBlock colors = dropdownBtn.colors;
            colors.highlightedColor = new Color(1.4f, 1.4f, 1.4f, 1f);
            colors.pressedColor = new Color(0.7f, 0.7f, 0.7f);
            dropdownBtn.colors = colors;
            // TogglePopup both opens and closes the list, while options, reset and blocker only
            // ever close it.
            dropdownBtn.onClick.AddListener(delegate { if (control != null) control.TogglePopup(); });
            ddObj.AddComponent<ButtonFeel>();

            // Transition None keeps the invisible blocker from tinting when pressed.
            Button blockerBtn = blockerObj.AddComponent<Button>();
            blockerBtn.targetGraphic = blockerImg;
            blockerBtn.transition = Selectable.Transition.None;
            blockerBtn.onClick.AddListener(delegate { if (control != null) control.ClosePopup(); });

            // DropdownControl gets the caption and check labels to update later through SetCaption
            // and SetSelected.
            control = new DropdownControl(caption, popupObj, blockerObj, checks);
            _allDropdowns.Add(control);
            return control;
        }

        /// <summary>
        /// Returns to page 1 so a narrower filter never leaves the view on a page past the new end.
        /// </summary>
        private static void Refresh()
        {
            if (_controller == null) return;
            GameStatics.LastCollectionPageViewed = 1;
            Traverse traverse = Traverse.Create(_controller);
            traverse.Field("_pageNumber").SetValue(1);
            // The private PopulateItemsToDisplay runs first to rebuild the item list from the
            // current query and filters, then Populate redraws; Populate also fires the postfix,
            // which hides the info panel.
            traverse.Method("PopulateItemsToDisplay").GetValue();
            _controller.Populate();
        }

        /// <summary>
        /// Fills its parent edge to edge with zero offsets; callers reshape the RectTransform
        /// afterward when they need a narrower box.
        /// </summary>
        internal static GameObject MakeLabel(Transform parent, string name, TMP_FontAsset font, string text)
        {
            GameObject obj = new GameObject(name, typeof(RectTransform));
            obj.transform.SetParent(parent, false);
            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            TextMeshProUGUI tmp = obj.AddComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;
            tmp.text = text;
            tmp.fontSize = 24f;
            tmp.alignment = TextAlignmentOptions.Left;
            // Labels do not take raycasts, so clicks pass through the text to the button or input
            // beneath it.
            tmp.raycastTarget = false;
            return obj;
        }

        /// <summary>
        /// Every keystroke saves the query, toggles the clear button and refreshes; a null value is
        /// stored as an empty string.
        /// </summary>
        private static void OnQueryChanged(string value)
        {
            CollectionQualityOfLifeMod.CurrentQuery = value ?? "";
            UpdateClearButton();
            Refresh();
        }

        /// <summary>
        /// Keeps the × visible only while there is text to clear.
        /// </summary>
        private static void UpdateClearButton()
        {
            if (_clearButton != null)
            {
                _clearButton.SetActive(!string.IsNullOrEmpty(CollectionQualityOfLifeMod.CurrentQuery));
            }
        }
    }
}
