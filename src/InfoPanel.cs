/*
 * Shows one item's details in a single panel that is built lazily under ParentTransform. Show
 * builds it on first use, or again when ParentTransform has changed. It then fills the title with
 * the item's name and the body with its description, a blank line and its unlock info, activates
 * the panel and moves it to the end of its parent's children. Hide only deactivates it, and a
 * click anywhere on the panel calls Hide. Show does nothing while ParentTransform or the item is
 * null.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CollectionQualityOfLife
{
    /// <summary>The detail panel a card click opens: the item's name, description and how to unlock it.</summary>
    internal static class InfoPanel
    {
        public static Transform ParentTransform;
        public static TMP_FontAsset Font;

        private static GameObject _panel;
        private static TextMeshProUGUI _title;
        private static TextMeshProUGUI _body;

        public static void Show(Item item)
        {
            if (ParentTransform == null || item == null) return;
            // After a rebuild, the earlier panel stays under its former parent.
            if (_panel == null || _panel.transform.parent != ParentTransform) Build();

            _title.text = item.Name;
            _body.text = CollectionQualityOfLifeMod.SafeGet(() => item.GetDescription()) + "\n\n" + CollectionQualityOfLifeMod.GetUnlockInfo(item);
            _panel.SetActive(true);
            // Unity's UI draws later siblings over earlier ones, so this keeps the panel above the
            // cards.
            _panel.transform.SetAsLastSibling();
        }

        public static void Hide()
        {
            if (_panel != null) _panel.SetActive(false);
        }

        private static void Build()
        {
            _panel = new GameObject("InfoPanel", typeof(RectTransform));
            _panel.transform.SetParent(ParentTransform, false);
            RectTransform panelRT = _panel.GetComponent<RectTransform>();
            panelRT.anchorMin = new Vector2(0.5f, 0.5f);
            panelRT.anchorMax = new Vector2(0.5f, 0.5f);
            panelRT.pivot = new Vector2(0.5f, 0.5f);
            panelRT.sizeDelta = new Vector2(520f, 300f);

            Image bg = _panel.AddComponent<Image>();
            bg.color = SearchBar.NormalBg;
            // The image must catch raycasts for the Button below to receive clicks anywhere on the
            // panel.
            bg.raycastTarget = true;

            Outline outline = _panel.AddComponent<Outline>();
            outline.effectColor = SearchBar.Accent;
            outline.effectDistance = new Vector2(2f, -2f);

            // Clicking anywhere on the panel closes it.
            Button closeButton = _panel.AddComponent<Button>();
            closeButton.targetGraphic = bg;
            // With no transition, clicking the panel leaves its colour unchanged.
            closeButton.transition = Selectable.Transition.None;
            closeButton.onClick.AddListener(Hide);

            _title = SearchBar.MakeLabel(_panel.transform, "Title", Font, "").GetComponent<TextMeshProUGUI>();
            _title.alignment = TextAlignmentOptions.Center;
            _title.fontSize = 28f;
            _title.color = SearchBar.Accent;
            RectTransform titleRT = _title.GetComponent<RectTransform>();
            titleRT.anchorMin = new Vector2(0f, 1f);
            titleRT.offsetMin = new Vector2(20f, -60f);
            titleRT.offsetMax = new Vector2(-20f, -16f);

            _body = SearchBar.MakeLabel(_panel.transform, "Body", Font, "").GetComponent<TextMeshProUGUI>();
            _body.fontSize = 20f;
            _body.color = Color.white;
            RectTransform bodyRT = _body.GetComponent<RectTransform>();
            bodyRT.offsetMin = new Vector2(20f, 20f);
            // The top offset of -64 sits four units below the title's lower offset of -60, so body
            // and title do not overlap when both are measured from the top.
            bodyRT.offsetMax = new Vector2(-20f, -64f);
        }
    }
}
