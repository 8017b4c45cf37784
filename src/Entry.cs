/*
 * Adds a search box, a locked/unlocked filter, a recent-unlock sort, per-item unlock text and a
 * click-to-open detail panel to the collection screen, using Harmony postfixes on the screen's
 * controller and card classes. Lookup tables from item types to achievements, bulk unlocks and
 * characters are built lazily by reflection over the game assembly, and a lowercase search index
 * is built from them once. The search bar's controls write the static query, filter and sort
 * fields. The postfix on PopulateItemsToDisplay reads those fields and replaces the controller's
 * item list and page count. Each control change resets to page one, re-runs that method, then
 * redraws through Populate, whose postfix hides the detail panel and re-checks that the bar
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MelonLoader;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Adds a live unlock-info line plus a name/unlock search to the Collection.
namespace CollectionQualityOfLife
{
    /// <summary>
    /// All members are static, so the Harmony patches and UI callbacks share one set of state
    /// without holding an instance.
    /// </summary>
    public class CollectionQualityOfLifeMod : MelonMod
    {
        // Shared with the Harmony patch.
        public static string CurrentQuery = "";
        /// <summary>
        /// The Show button cycles this 0, 1, 2, then back to 0.
        /// </summary>
        public static int StatusFilter = 0; // 0 = All, 1 = Unlocked only, 2 = Locked only
        public static int SortMode = 0; // 0 = A-Z, 1 = Recently unlocked first

        /// <summary>
        /// If several achievements unlock the same item, only the first one met in the assembly
        /// scan is kept.
        /// </summary>
        private static readonly Dictionary<Type, Achievement> _achievementByItem = new Dictionary<Type, Achievement>();
        /// <summary>
        /// If an item belongs to several bulk unlocks, only the first one in AllBulkUnlocks order
        /// is kept.
        /// </summary>
        private static readonly Dictionary<Type, BulkUnlock> _bulkByItem = new Dictionary<Type, BulkUnlock>();
        /// <summary>
        /// Caches GameStatics.IsUnlockRequired per item type, so the call is made at most once per
        /// type.
        /// </summary>
        private static readonly Dictionary<Type, bool> _unlockRequiredCache = new Dictionary<Type, bool>();
        /// <summary>
        /// Holds one instance of each concrete Character subclass that could be constructed;
        /// GetPinOwner searches it.
        /// </summary>
        private static readonly List<Character> _characters = new List<Character>();
        private static bool _dataReady;

        public override void OnInitializeMelon()
        {
            HarmonyInstance.PatchAll(typeof(CollectionQualityOfLifeMod).Assembly);
            MelonLogger.Msg("Collection Quality of Life loaded.");
        }

        /// <summary>
        /// Fills the three lookup tables once per session. Each scan has its own try, so one
        /// failing scan leaves the others intact.
        /// </summary>
        private static void EnsureData()
        {
            if (_dataReady)
                return;
            // The flag is set before scanning, so a scan that throws is not retried on later
            // calls.
            _dataReady = true;

            try
            {
                foreach (var type in Assembly.GetAssembly(typeof(Achievement)).GetTypes()
                             .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Achievement))))
                {
                    try
                    {
                        // Needs a parameterless constructor; types whose construction or property
                        // read throws are skipped by the inner catch.
                        Achievement achievement = (Achievement)Activator.CreateInstance(type);
                        if (achievement.TypeOfItemUnlocked != null && !_achievementByItem.ContainsKey(achievement.TypeOfItemUnlocked))
                            _achievementByItem[achievement.TypeOfItemUnlocked] = achievement;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("CollectionQualityOfLife: achievement scan failed: " + ex.Message);
            }

            try
            {
                // Maps each item in every bulk unlock back to that bulk unlock, so GetUnlockInfo
                // can find it by item type.
                foreach (BulkUnlock bulk in BulkUnlock.AllBulkUnlocks)
                {
                    foreach (Type itemType in bulk.ItemsToUnlock)
                    {
                        if (!_bulkByItem.ContainsKey(itemType))
                            _bulkByItem[itemType] = bulk;
                    }
                }
            }
            catch { }

            try
            {
                foreach (var type in Assembly.GetAssembly(typeof(Character)).GetTypes()
                             .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Character))))
                {
                    try
                    {
                        // Instances are stored only so their character item can be compared later.
                        _characters.Add((Character)Activator.CreateInstance(type));
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Scans the characters linearly and returns the first whose GetCharacterItem has exactly
        /// itemType. A character that throws counts as no match, and null means no owner was found.
        /// </summary>
        private static Character GetPinOwner(Type itemType)
        {
            EnsureData();
            return _characters.Find(c =>
            {
                try
                {
                    Item charItem = c.GetCharacterItem();
                    return charItem != null && charItem.GetType() == itemType;
                }
                catch { return false; }
            });
        }

        // ----- How to unlock -----

        public static string GetUnlockInfo(Item item)
        {
            // A null item yields null rather than text; EnsureIndex checks for this before adding
            // the result.
            if (item == null)
                return null;
            EnsureData();
            Type itemType = item.GetType();

            try
            {
                // Sources are tried in a fixed order: achievement, bulk unlock, challenge run,
                // character pin, then specific item classes. The first one that applies decides
                // the text.
                if (_achievementByItem.TryGetValue(itemType, out Achievement achievement))
                {
                    string description;
                    // Crown rewards always show their computed description. A hidden description
                    // shows as ??? until the item is unlocked.
                    if (achievement.IsCrownReward)
                        description = SafeGet(() => achievement.GetDescription());
                    else if (achievement.IsDescriptionHidden && !SafeUnlocked(itemType))
                        description = "???";
                    else
                        description = achievement.Description ?? SafeGet(() => achievement.GetDescription());

                    // Produces "Name\nDescription", or just the achievement name when the
                    // description is empty.
                    return string.IsNullOrEmpty(description) ? achievement.Name : achievement.Name + "\n" + description;
                }

                // Bulk unlocks supply their text directly, with no lock check.
                if (_bulkByItem.TryGetValue(itemType, out BulkUnlock bulkUnlock))
                    return bulkUnlock.CollectionItemUnlockText;

                // The challenge run type is constructed only to read its ChallengeName; if it is
                // null or not a ChallengeRun, this step falls through.
                if (ChallengeRuns.ItemUnlocks.ContainsValue(itemType))
                {
                    Type challengeRunType = ChallengeRuns.GetChallengeRunByUnlockItem(item);
                    if (challengeRunType != null && Activator.CreateInstance(challengeRunType) is ChallengeRun challengeRun)
                        return "Complete the " + challengeRun.ChallengeName + " challenge run to unlock";
                }

                // Two upgradeable components = a character pin.
                if (item.UpgradeableComponents != null && item.UpgradeableComponents.Count == 2)
                {
                    // Only items with two upgradeable components whose type matches a character
                    // item get pin text; otherwise the later checks run.
                    Character owner = GetPinOwner(itemType);
                    if (owner != null)
                    {
                        string requirement = null;
                        if (owner is WetDennis)
                            requirement = "Join a secret society";
                        else if (Character.CharacterUnlockOrder != null && Character.CharacterUnlockOrder.Contains(owner.GetType()))
                        {
                            // The requirement names the character just before the owner in the
                            // unlock order. For owner order [A, B, C], C's pin reads "Win a run
                            // with B to unlock", and A, at index 0, gets no requirement.
                            int index = Character.CharacterUnlockOrder.IndexOf(owner.GetType());
                            if (index > 0 && Activator.CreateInstance(Character.CharacterUnlockOrder[index - 1]) is Character previous)
                                requirement = "Win a run with " + previous.GetName() + " to unlock";
                        }
                        // With no requirement the line is just "Name's Pin"; otherwise the
                        // requirement follows an em dash.
                        return owner.GetName() + "'s Pin" + (requirement == null ? "" : " — " + requirement);
                    }
                }

                // These fixed messages cover specific item classes that none of the lookups above
                // describe.
                if (item is Frankenstein)
                    return "Created by another item";
                if (item is StickerPadlock || item is StampPadlock)
                    return "Exists in an undiscovered Crown";
                if (item is LeftHumanHand || item is RightHumanHand)
                    return "Belongs to an undiscovered character";
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the start-availability check below still
                // runs.
                MelonLogger.Warning("CollectionQualityOfLife: unlock info failed for " + itemType.Name + ": " + ex.Message);
            }

            // Items that never need unlocking are available from the start.
            try
            {
                // If IsUnlockRequired throws, nothing is cached and the method falls through to
                // the generic text.
                if (!_unlockRequiredCache.TryGetValue(itemType, out bool required))
                {
                    required = GameStatics.IsUnlockRequired(itemType);
                    _unlockRequiredCache[itemType] = required;
                }
                if (!required)
                    return "Available from the start";
            }
            catch { }

            // Default for items that need unlocking but match no known source.
            return "Unlocked through gameplay";
        }

        /// <summary>
        /// A failed save lookup is read as locked, so the filter and the ??? masking treat the item
        /// as not yet unlocked.
        /// </summary>
        private static bool SafeUnlocked(Type itemType)
        {
            try { return SaveManager.IsItemUnlocked(itemType); }
            catch { return false; }
        }

        public static bool IsUnlocked(Item item)
        {
            return item != null && SafeUnlocked(item.GetType());
        }

        /// <summary>
        /// Turns both null and exceptions into an empty string, so callers can concatenate results
        /// without checks.
        /// </summary>
        internal static string SafeGet(Func<string> getter)
        {
            try { return getter() ?? ""; }
            catch { return ""; }
        }

        // Unlock dates keyed by item type, built from the save: UnlockedAchievement.AchievementType
        // is the achievement (not the item), so map each one back through its TypeOfItemUnlocked.
        public static Dictionary<Type, DateTime> GetUnlockDates()
        {
            // Rebuilt from the save on every call; the sort calls it once per refresh, so newly
            // unlocked items are picked up.
            Dictionary<Type, DateTime> dates = new Dictionary<Type, DateTime>();
            try
            {
                foreach (UnlockedAchievement unlocked in SaveManager.GetAchievements())
                {
                    try
                    {
                        if (unlocked.AchievementType == null)
                            continue;
                        Achievement achievement = (Achievement)Activator.CreateInstance(unlocked.AchievementType);
                        // If two saved achievements unlock the same item, the first date read is
                        // kept.
                        if (achievement.TypeOfItemUnlocked != null && !dates.ContainsKey(achievement.TypeOfItemUnlocked))
                            dates[achievement.TypeOfItemUnlocked] = unlocked.DateUnlocked;
                    }
                    catch { }
                }
            }
            catch { }
            return dates;
        }

        // ----- Search -----

        public static bool Matches(Item item, string query)
        {
            // A null item never matches. An empty or whitespace query matches everything, which is
            // the same as having no search.
            if (item == null)
                return false;
            if (string.IsNullOrWhiteSpace(query))
                return true;

            string haystack = GetSearchText(item.GetType());
            // Terms are split on spaces and all of them must appear as substrings. For example,
            // "red pin" matches only text containing both "red" and "pin", in any order.
            foreach (string term in query.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The haystack is already lowercase, so this is a case-insensitive substring test.
                if (!haystack.Contains(term))
                    return false;
            }
            return true;
        }

        private static string GetSearchText(Type itemType)
        {
            EnsureIndex();
            // Types outside the index fall back to their lowercase type name, so searching still
            // works for them.
            return _index.TryGetValue(itemType, out string cached) ? cached : itemType.Name.ToLowerInvariant();
        }

        /// <summary>
        /// Null until first searched; after that it is never cleared, so the text it holds is
        /// computed once per session.
        /// </summary>
        private static Dictionary<Type, string> _index;

        /// <summary>
        /// Builds one lowercase search string per concrete Item subclass from its name, both
        /// descriptions, its unlock text and any achievement or bulk unlock text.
        /// </summary>
        private static void EnsureIndex()
        {
            if (_index != null)
                return;
            // Assigned before the loop, so a second call during the build would return early and
            // see a partly filled index.
            _index = new Dictionary<Type, string>();
            EnsureData();

            foreach (var type in Assembly.GetAssembly(typeof(Item)).GetTypes()
                         .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Item))))
            {
                List<string> parts = new List<string>();
                Item item = null;
                // Types that cannot be constructed still get an entry, built from the lookups and
                // the type name alone.
                try { item = (Item)Activator.CreateInstance(type); } catch { }

                if (item != null)
                {
                    parts.Add(item.Name ?? "");
                    parts.Add(SafeGet(() => item.GetDescription()));
                    parts.Add(SafeGet(() => item.GetDescription(true)));

                    // Unlock text is taken at build time, so a hidden achievement description
                    // indexed as ??? stays that way in search results.
                    string howTo = GetUnlockInfo(item);
                    if (howTo != null)
                        parts.Add(howTo);
                }

                if (_achievementByItem.TryGetValue(type, out Achievement achievement))
                {
                    parts.Add(achievement.Name ?? "");
                    parts.Add(SafeGet(() => achievement.GetDescription()));
                    if (achievement.CrownRewardCharacter != null)
                        parts.Add(SafeGet(() => achievement.CrownRewardCharacter.GetName()));
                }

                if (_bulkByItem.TryGetValue(type, out BulkUnlock bulkUnlock))
                {
                    parts.Add(bulkUnlock.CollectionItemUnlockTitle ?? "");
                    parts.Add(bulkUnlock.CollectionItemUnlockText ?? "");
                }

                // Always include the type name, so identical display names can still be told apart.
                parts.Add(type.Name);
                // Parts are joined with spaces. A single term that spans a join point could match
                // across two parts, such as the end of the name and the start of the description.
                _index[type] = string.Join(" ", parts).ToLowerInvariant();
            }
        }
    }

    /// <summary>
    /// Runs after the game builds its item list and rewrites that list in place, so paging and
    /// drawing use the filtered result.
    /// </summary>
    [HarmonyPatch(typeof(CollectionCanvasController), "PopulateItemsToDisplay")]
    internal static class PopulateItemsPatch
    {
        /// <summary>
        /// Harmony field references read and write the controller's private list, page count and
        /// current page by field name.
        /// </summary>
        private static readonly AccessTools.FieldRef<CollectionCanvasController, List<Item>> ItemsRef =
            AccessTools.FieldRefAccess<CollectionCanvasController, List<Item>>("_itemsToDisplay");
        private static readonly AccessTools.FieldRef<CollectionCanvasController, int> TotalPagesRef =
            AccessTools.FieldRefAccess<CollectionCanvasController, int>("_totalPages");
        private static readonly AccessTools.FieldRef<CollectionCanvasController, int> PageNumberRef =
            AccessTools.FieldRefAccess<CollectionCanvasController, int>("_pageNumber");

        [HarmonyPostfix]
        private static void Postfix(CollectionCanvasController __instance)
        {
            // With no query, the filter set to All and the sort set to A-Z, the game's list and
            // page count are left as they are.
            bool filtering = !string.IsNullOrWhiteSpace(CollectionQualityOfLifeMod.CurrentQuery)
                || CollectionQualityOfLifeMod.StatusFilter != 0
                || CollectionQualityOfLifeMod.SortMode != 0;
            if (!filtering)
                return;

            List<Item> items = ItemsRef(__instance);
            if (items == null)
                return;

            // Filtering by status runs before the text search, so the search only scans items that
            // passed the status filter.
            if (CollectionQualityOfLifeMod.StatusFilter == 1)
                items = items.Where(i => CollectionQualityOfLifeMod.IsUnlocked(i)).ToList();
            else if (CollectionQualityOfLifeMod.StatusFilter == 2)
                items = items.Where(i => !CollectionQualityOfLifeMod.IsUnlocked(i)).ToList();

            if (!string.IsNullOrWhiteSpace(CollectionQualityOfLifeMod.CurrentQuery))
                items = items.Where(i => CollectionQualityOfLifeMod.Matches(i, CollectionQualityOfLifeMod.CurrentQuery)).ToList();

            if (CollectionQualityOfLifeMod.SortMode == 1)
            {
                Dictionary<Type, DateTime> dates = CollectionQualityOfLifeMod.GetUnlockDates();
                // Unlocked items come first, because true sorts after false and this order is
                // descending. Among them the newest date comes first. Items with no date use
                // DateTime.MinValue and go last, and names break ties.
                items = items
                    .OrderByDescending(i => CollectionQualityOfLifeMod.IsUnlocked(i))
                    .ThenByDescending(i => dates.TryGetValue(i.GetType(), out DateTime dt) ? dt : DateTime.MinValue)
                    .ThenBy(i => i.Name)
                    .ToList();
            }

            ItemsRef(__instance) = items;
            // Pages are counted in groups of 8 items: 17 items give 3 pages, and 0 items give 0
            // pages.
            TotalPagesRef(__instance) = Mathf.CeilToInt(items.Count / 8f);
            // Math.Max keeps page 1 valid when the list is empty. Any page past the end is reset
            // to 1, both on the controller and in the saved last-viewed page.
            if (PageNumberRef(__instance) > Math.Max(1, TotalPagesRef(__instance)))
            {
                PageNumberRef(__instance) = 1;
                GameStatics.LastCollectionPageViewed = 1;
            }
        }
    }

    /// <summary>
    /// Builds the bar as soon as the controller starts.
    /// </summary>
    [HarmonyPatch(typeof(CollectionCanvasController), "Start")]
    internal static class ControllerStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(CollectionCanvasController __instance)
        {
            SearchBar.EnsureBuilt(__instance);
        }
    }

    [HarmonyPatch(typeof(CollectionCanvasController), "OpenMenu")]
    internal static class ControllerOpenPatch
    {
        // Safety net in case the object is rebuilt or the bar was removed between openings.
        [HarmonyPostfix]
        private static void Postfix(CollectionCanvasController __instance)
        {
            SearchBar.EnsureBuilt(__instance);
        }
    }

    // Search input plus filter and sort buttons along the bottom of the collection panel.
    // Rebuilt (destroy + recreate) when any of them is missing.
    internal static class SearchBar
    {
        /// <summary>
        /// The bar and buttons use NormalBg at rest; the search field changes to FocusBg while it
        /// is selected.
        /// </summary>
        private static readonly Color NormalBg = new Color(0f, 0f, 0f, 0.55f);
        private static readonly Color FocusBg = new Color(0.16f, 0.13f, 0.05f, 0.92f);
        private static readonly Color Accent = new Color(1f, 0.8f, 0.35f, 1f);

        /// <summary>
        /// These references point at the most recently built bar; Refresh and the button callbacks
        /// use them.
        /// </summary>
        private static TMP_InputField _input;
        private static TextMeshProUGUI _statusLabel;
        private static TextMeshProUGUI _sortLabel;
        private static CollectionCanvasController _controller;
        private static bool _built;

        /// <summary>
        /// Remembers the controller for Refresh, then builds only if any of the three named
        /// children is missing under the panel.
        /// </summary>
        public static void EnsureBuilt(CollectionCanvasController controller)
        {
            if (controller == null)
                return;
            _controller = controller;

            try
            {
                // The outer panel is read from a private field; if it is null, the controller's
                // own transform is the parent.
                RectTransform panel = Traverse.Create(controller).Field("_outerPanelRT").GetValue<RectTransform>();
                Transform root = panel != null ? panel : controller.transform;
                if (root != null && root.Find("CollectionQualityOfLifeBar") != null
                    && root.Find("ShowButton") != null && root.Find("SortButton") != null)
                {
                    _built = true;
                    return;
                }
                // Any error while building is logged in full rather than thrown into the game's
                // Start, OpenMenu or Populate.
                Build(controller);
            }
            catch (Exception ex)
            {
                MelonLogger.Error("CollectionQualityOfLife: failed to build search bar: " + ex);
            }
        }

        /// <summary>
        /// Builds the search field and two buttons under the panel and passes the panel and font on
        /// to InfoPanel.
        /// </summary>
        private static void Build(CollectionCanvasController controller)
        {
            Traverse controllerTraverse = Traverse.Create(controller);
            RectTransform panel = controllerTraverse.Field("_outerPanelRT").GetValue<RectTransform>();
            TextMeshProUGUI pagesNumber = controllerTraverse.Field("_pagesNumberTMP").GetValue<TextMeshProUGUI>();

            Transform parent = panel != null ? panel : controller.transform;
            // Uses the page counter's font so the new text matches the screen, falling back to the
            // TextMeshPro default.
            TMP_FontAsset font = pagesNumber != null ? pagesNumber.font : TMP_Settings.defaultFontAsset;

            InfoPanel.ParentTransform = parent;
            InfoPanel.Font = font;

            // If an old bar somehow remained (e.g. the object was rebuilt), replace it.
            foreach (string stale in new[] { "CollectionQualityOfLifeBar", "ShowButton", "SortButton" })
            {
                // Removes any partial leftovers first, so a rebuild never leaves duplicate
                // children with the same name.
                Transform existing = parent.Find(stale);
                if (existing != null)
                    UnityEngine.Object.DestroyImmediate(existing.gameObject);
            }

            // ----- the search field, centred at the bottom of the panel -----
            GameObject bar = new GameObject("CollectionQualityOfLifeBar", typeof(RectTransform));
            bar.transform.SetParent(parent, false);
            RectTransform barRT = bar.GetComponent<RectTransform>();
            barRT.anchorMin = new Vector2(0.5f, 0f);
            barRT.anchorMax = new Vector2(0.5f, 0f);
            barRT.pivot = new Vector2(0.5f, 0f);
            // A 460×46 field, bottom-centred and raised 14 units from the bottom edge of the
            // panel.
            barRT.sizeDelta = new Vector2(460f, 46f);
            barRT.anchoredPosition = new Vector2(0f, 14f);

            Image background = bar.AddComponent<Image>();
            background.color = NormalBg;
            background.raycastTarget = true;

            Outline outline = bar.AddComponent<Outline>();
            outline.effectColor = new Color(Accent.r, Accent.g, Accent.b, 0.9f);
            outline.effectDistance = new Vector2(2f, -2f);
            outline.enabled = false;

            GameObject textArea = new GameObject("Text Area", typeof(RectTransform));
            textArea.transform.SetParent(bar.transform, false);
            RectTransform textAreaRT = textArea.GetComponent<RectTransform>();
            textAreaRT.anchorMin = Vector2.zero;
            textAreaRT.anchorMax = Vector2.one;
            textAreaRT.offsetMin = new Vector2(12f, 4f);
            textAreaRT.offsetMax = new Vector2(-12f, -4f);
            textArea.AddComponent<RectMask2D>();

            TextMeshProUGUI placeholder = MakeLabel(textArea.transform, "Placeholder", font, "Search name or unlock...")
                .GetComponent<TextMeshProUGUI>();
            placeholder.fontStyle = FontStyles.Italic;
            placeholder.color = new Color(1f, 1f, 1f, 0.45f);

            TextMeshProUGUI inputText = MakeLabel(textArea.transform, "Text", font, "")
                .GetComponent<TextMeshProUGUI>();
            inputText.color = Color.white;

            // The input field is wired to a viewport masked by RectMask2D, so long queries scroll
            // instead of spilling out.
            _input = bar.AddComponent<TMP_InputField>();
            _input.textViewport = textAreaRT;
            _input.textComponent = inputText;
            _input.placeholder = placeholder;
            _input.customCaretColor = true;
            _input.caretColor = Accent;
            _input.caretWidth = 3;
            _input.caretBlinkRate = 0.85f;
            _input.selectionColor = new Color(Accent.r, Accent.g, Accent.b, 0.35f);
            // The current query is restored before the listener is added, so a rebuilt bar keeps
            // the search without starting an extra refresh.
            _input.text = CollectionQualityOfLifeMod.CurrentQuery ?? "";
            _input.onValueChanged.AddListener(OnQueryChanged);
            // Selecting the field shows the focus colour and outline; deselecting restores the
            // resting look.
            _input.onSelect.AddListener(_ => { background.color = FocusBg; outline.enabled = true; });
            _input.onDeselect.AddListener(_ => { background.color = NormalBg; outline.enabled = false; });

            // ----- filter + sort buttons, either side of the search field -----
            _statusLabel = BuildButton(parent, font, "ShowButton", -345f, StatusText(), () =>
            {
                // Each click moves the filter from All to Unlocked to Locked and back to All,
                // updates the label and refreshes from page one.
                CollectionQualityOfLifeMod.StatusFilter = (CollectionQualityOfLifeMod.StatusFilter + 1) % 3;
                _statusLabel.text = StatusText();
                Refresh();
            });

            _sortLabel = BuildButton(parent, font, "SortButton", 345f, SortText(), () =>
            {
                // Toggles between the game's order and recent-first.
                CollectionQualityOfLifeMod.SortMode = (CollectionQualityOfLifeMod.SortMode + 1) % 2;
                _sortLabel.text = SortText();
                Refresh();
            });

            _built = true;
            MelonLogger.Msg("Collection Quality of Life bar built.");
        }

        /// <summary>
        /// Any value other than 1 or 2 shows as All, matching how the filter postfix treats it.
        /// </summary>
        private static string StatusText()
        {
            switch (CollectionQualityOfLifeMod.StatusFilter)
            {
                case 1: return "Show: Unlocked";
                case 2: return "Show: Locked";
                default: return "Show: All";
            }
        }

        private static string SortText()
        {
            return CollectionQualityOfLifeMod.SortMode == 1 ? "Sort: Recent" : "Sort: A-Z";
        }

        /// <summary>
        /// Creates a labelled 210×46 button on the bottom edge, offset sideways from the centre. At
        /// ±345 it spans 240 to 450, leaving a 10-unit gap beside the field's 230-unit half-width.
        /// </summary>
        private static TextMeshProUGUI BuildButton(Transform parent, TMP_FontAsset font, string name, float xOffset, string label, Action onClick)
        {
            GameObject button = new GameObject(name, typeof(RectTransform));
            button.transform.SetParent(parent, false);
            RectTransform rt = button.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0f);
            rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.sizeDelta = new Vector2(210f, 46f);
            rt.anchoredPosition = new Vector2(xOffset, 14f);

            Image background = button.AddComponent<Image>();
            background.color = NormalBg;
            background.raycastTarget = true;

            Button btn = button.AddComponent<Button>();
            btn.targetGraphic = background;
            ColorBlock colors = btn.colors;
            // ColorBlock is a struct, so it is copied, changed and assigned back. A tint above 1
            // brightens the graphic on hover.
            colors.highlightedColor = new Color(1.4f, 1.4f, 1.4f, 1f);
            colors.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
            btn.colors = colors;
            btn.onClick.AddListener(() => onClick());

            TextMeshProUGUI text = MakeLabel(button.transform, "Label", font, label).GetComponent<TextMeshProUGUI>();
            text.alignment = TextAlignmentOptions.Center;
            text.fontSize = 21f;
            text.color = Color.white;
            return text;
        }

        /// <summary>
        /// Sends the controller back to page one, then rebuilds and redraws its list.
        /// </summary>
        private static void Refresh()
        {
            if (_controller == null)
                return;
            // Resetting the page first means the new list is never shown past its last page.
            GameStatics.LastCollectionPageViewed = 1;
            Traverse t = Traverse.Create(_controller);
            t.Field("_pageNumber").SetValue(1);
            // Calling the private method through reflection runs the filter postfix, so the list
            // is filtered before Populate draws it.
            t.Method("PopulateItemsToDisplay").GetValue();
            // Populate's postfix also hides the detail panel and re-checks the bar.
            _controller.Populate();
        }

        /// <summary>
        /// Creates a text object that fills its parent.
        /// </summary>
        private static GameObject MakeLabel(Transform parent, string name, TMP_FontAsset font, string text)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            if (font != null)
                tmp.font = font;
            tmp.text = text;
            tmp.fontSize = 24f;
            tmp.alignment = TextAlignmentOptions.MidlineLeft;
            // Labels ignore raycasts, so clicks reach the input field or button underneath.
            tmp.raycastTarget = false;
            return go;
        }

        /// <summary>
        /// Fires on every keystroke, so each edit re-filters and returns to page one.
        /// </summary>
        private static void OnQueryChanged(string value)
        {
            CollectionQualityOfLifeMod.CurrentQuery = value ?? "";
            Refresh();
        }
    }

    // Card click -> detail panel.
    public class CardClickHandler : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Set each time the card is filled, so a reused card opens the item it currently shows.
        /// </summary>
        public Item MyItem;

        /// <summary>
        /// Cards without an item ignore clicks.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (MyItem != null)
                InfoPanel.Show(MyItem);
        }
    }

    // Attaches the click handler to each card on CollectionCard.Populate(Item, bool, bool).
    [HarmonyPatch(typeof(CollectionCard), "Populate", new Type[] { typeof(Item), typeof(bool), typeof(bool) })]
    internal static class CardPopulatePatch
    {
        // Adds the handler only once per card, so repeated Populate calls do not stack handlers,
        // and refreshes its item each time.
        [HarmonyPostfix]
        private static void Postfix(CollectionCard __instance, Item item)
        {
            if (__instance == null || item == null)
                return;

            CardClickHandler handler = __instance.GetComponent<CardClickHandler>();
            if (handler == null)
                handler = __instance.gameObject.AddComponent<CardClickHandler>();
            handler.MyItem = item;
        }
    }

    [HarmonyPatch(typeof(CollectionCanvasController), "CloseMenu")]
    internal static class ControllerClosePatch
    {
        /// <summary>
        /// Closing the collection also closes any open detail panel.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix()
        {
            InfoPanel.Hide();
        }
    }
}
