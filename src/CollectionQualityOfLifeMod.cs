/*
 * Hooks the game's collection screen through Harmony to add search, a status filter and sorting
 * over the item grid. The public static fields hold the active query and mode codes. After the
 * game fills its item list, PopulateItemsPatch reads them to rebuild the list and its page count.
 * Lookup data is built lazily: EnsureData makes per-item maps of achievements and bulk unlocks
 * plus one instance of each character. EnsureIndex then builds a lowercase search string per item
 * type that includes the GetUnlockInfo text. Start and OpenMenu postfixes hand the controller to
 * SearchBar.EnsureBuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using MelonLoader;

namespace CollectionQualityOfLife
{
    public class CollectionQualityOfLifeMod : MelonMod
    {
        /// <summary>
        /// Codes read by the postfix. StatusFilter: 0 none, 1 unlocked, 2 locked, 3 unlockable, 4
        /// new. SortMode: 0 game order, 1 name descending, 2 unlocked newest first, 3 unlocked
        /// oldest first. With every field at its default, the grid is left as the game built it.
        /// </summary>
        public static string CurrentQuery = "";
        public static int StatusFilter = 0;
        public static int SortMode = 0;

        /// <summary>
        /// Set to true before any scan runs, so EnsureData works at most once per session even if a
        /// scan throws partway.
        /// </summary>
        private static bool _dataReady;
        /// <summary>
        /// Keyed by the item type an achievement unlocks. When two achievements unlock the same
        /// type, the first one found is kept.
        /// </summary>
        private static readonly Dictionary<Type, Achievement> _achievementByItem = new Dictionary<Type, Achievement>();
        private static readonly Dictionary<Type, BulkUnlock> _bulkByItem = new Dictionary<Type, BulkUnlock>();
        /// <summary>
        /// Memoises GameStatics.IsUnlockRequired per item type for GetUnlockInfo's fallback.
        /// </summary>
        private static readonly Dictionary<Type, bool> _unlockRequiredCache = new Dictionary<Type, bool>();
        private static readonly List<Character> _characters = new List<Character>();
        /// <summary>
        /// Null until EnsureIndex runs. Afterwards it maps each concrete Item subclass to its
        /// joined, lowercased search text.
        /// </summary>
        private static Dictionary<Type, string> _index = null;

        public override void OnInitializeMelon()
        {
            // Applies every [HarmonyPatch] class in this assembly, including the grid, Start and
            // OpenMenu postfixes below.
            HarmonyInstance.PatchAll(typeof(CollectionQualityOfLifeMod).Assembly);
            MelonLogger.Msg("Collection Quality of Life loaded.");
        }

        // ---------------- background data (built once, lazily) ----------------

        private static void EnsureData()
        {
            if (_dataReady)
            {
                return;
            }
            _dataReady = true;

            try
            {
                // Creates one instance of each concrete Achievement subclass to read
                // TypeOfItemUnlocked. A type whose constructor throws is skipped alone, without
                // ending the scan.
                foreach (Type achievementType in Assembly.GetAssembly(typeof(Achievement)).GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Achievement))))
                {
                    try
                    {
                        Achievement a = (Achievement)Activator.CreateInstance(achievementType);
                        if (a.TypeOfItemUnlocked != null && !_achievementByItem.ContainsKey(a.TypeOfItemUnlocked))
                        {
                            _achievementByItem[a.TypeOfItemUnlocked] = a;
                        }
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
                // Inverts BulkUnlock.AllBulkUnlocks into an item-to-bulk map; the first bulk
                // unlock listing an item wins.
                foreach (BulkUnlock bu in BulkUnlock.AllBulkUnlocks)
                {
                    foreach (Type item in bu.ItemsToUnlock)
                    {
                        if (!_bulkByItem.ContainsKey(item))
                        {
                            _bulkByItem[item] = bu;
                        }
                    }
                }
            }
            catch { }

            try
            {
                foreach (Type characterType in Assembly.GetAssembly(typeof(Character)).GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Character))))
                {
                    try
                    {
                        _characters.Add((Character)Activator.CreateInstance(characterType));
                    }
                    catch { }
                }
            }
            catch { }
        }

        private static Character GetPinOwner(Type itemType)
        {
            EnsureData();
            // Returns the first character whose GetCharacterItem has exactly itemType, or null. A
            // character whose call throws is treated as a non-match.
            return _characters.Find(c =>
            {
                try { return c.GetCharacterItem() != null && c.GetCharacterItem().GetType() == itemType; }
                catch { return false; }
            });
        }

        // ---------------- unlock details ----------------

        public static string GetUnlockInfo(Item item)
        {
            if (item == null)
            {
                return null;
            }
            // Returns null only for a null item. Otherwise the checks below run in order and the
            // first match supplies the text. If none matches or one throws, the result falls to
            // the start/gameplay fallback.
            EnsureData();
            Type itemType = item.GetType();
            try
            {
                // 1) Achievements that unlock a single item.
                if (_achievementByItem.TryGetValue(itemType, out Achievement ach))
                {
                    string body;
                    if (ach.IsCrownReward)
                    {
                        // Crown-reward achievements always show GetDescription, even before the
                        // item is unlocked.
                        body = SafeGet(() => ach.GetDescription());
                    }
                    else if (ach.IsDescriptionHidden && !SafeUnlocked(itemType))
                    {
                        // A hidden description stays masked as "???" until the save marks the item
                        // unlocked.
                        body = "???";
                    }
                    else
                    {
                        body = ach.Description ?? SafeGet(() => ach.GetDescription());
                    }

                    // Gives the achievement name, with its description on a second line when there
                    // is one.
                    return string.IsNullOrEmpty(body) ? ach.Name : ach.Name + "\n" + body;
                }

                // 2) Bulk unlock — uses the game's own wording.
                if (_bulkByItem.TryGetValue(itemType, out BulkUnlock bu))
                {
                    return bu.CollectionItemUnlockText;
                }

                // 3) Challenge run unlock items.
                if (ChallengeRuns.ItemUnlocks.ContainsValue(itemType))
                {
                    // ContainsValue only tells whether some run unlocks this type. The run type is
                    // then resolved and instantiated to read its ChallengeName.
                    Type run = ChallengeRuns.GetChallengeRunByUnlockItem(item);
                    if (run != null)
                    {
                        ChallengeRun instance = Activator.CreateInstance(run) as ChallengeRun;
                        if (instance != null)
                        {
                            return "Complete the " + instance.ChallengeName + " challenge run to unlock";
                        }
                    }
                }

                // 4) Character pins.
                if (item.UpgradeableComponents != null && item.UpgradeableComponents.Count == 2)
                {
                    Character owner = GetPinOwner(itemType);
                    if (owner != null)
                    {
                        string requirement = null;
                        if (owner is WetDennis)
                        {
                            requirement = "Join a secret society";
                        }
                        else if (Character.CharacterUnlockOrder != null && Character.CharacterUnlockOrder.Contains(owner.GetType()))
                        {
                            // A character at index 0 of CharacterUnlockOrder has no predecessor
                            // and gets no requirement, so only "Name's Pin" is shown. At index 3,
                            // the text names the character at index 2.
                            int idx = Character.CharacterUnlockOrder.IndexOf(owner.GetType());
                            if (idx > 0)
                            {
                                Character previous = Activator.CreateInstance(Character.CharacterUnlockOrder[idx - 1]) as Character;
                                if (previous != null)
                                {
                                    requirement = "Win a run with " + previous.GetName() + " to unlock";
                                }
                            }
                        }

                        return requirement == null ? owner.GetName() + "'s Pin" : owner.GetName() + "'s Pin — " + requirement;
                    }
                }

                // 5) Special cases.
                if (item is Frankenstein)
                {
                    return "Created by another item";
                }
                if (item is StickerPadlock || item is StampPadlock)
                {
                    return "Exists in an undiscovered Crown";
                }
                if (item is LeftHumanHand || item is RightHumanHand)
                {
                    return "Belongs to an undiscovered character";
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("CollectionQualityOfLife: unlock info failed for " + itemType.Name + ": " + ex.Message);
            }

            // Reached when no rule above returned. A non-required type reads "Available from the
            // start"; a required one, or a failing lookup, reads "Unlocked through gameplay".
            try
            {
                if (!_unlockRequiredCache.TryGetValue(itemType, out bool required))
                {
                    required = GameStatics.IsUnlockRequired(itemType);
                    _unlockRequiredCache[itemType] = required;
                }

                if (!required)
                {
                    return "Available from the start";
                }
            }
            catch { }

            return "Unlocked through gameplay";
        }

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
        /// True only for a locked item that no bulk unlock holds locked. Any exception counts as
        /// not unlockable.
        /// </summary>
        public static bool IsUnlockable(Item item)
        {
            if (item == null || IsUnlocked(item))
            {
                return false;
            }
            try { return !BulkUnlock.ItemsLockedInBulkUnlocks().Contains(item.GetType()); }
            catch { return false; }
        }

        public static bool IsNew(Item item)
        {
            if (item == null)
            {
                return false;
            }
            try
            {
                // The game's own "unobserved" list.
                return SaveManager.GetUnobservedItems().Contains(item.GetType());
            }
            catch { return false; }
        }

        /// <summary>
        /// Turns a getter that throws or returns null into "", so callers can concatenate the
        /// result directly.
        /// </summary>
        internal static string SafeGet(Func<string> getter)
        {
            try { return getter() ?? ""; }
            catch { return ""; }
        }

        /// <summary>
        /// Rebuilt from the save on each call. Only items unlocked by an achievement get a date;
        /// the first saved record for an item type keeps its date.
        /// </summary>
        public static Dictionary<Type, DateTime> GetUnlockDates()
        {
            Dictionary<Type, DateTime> dates = new Dictionary<Type, DateTime>();
            try
            {
                foreach (UnlockedAchievement unlocked in SaveManager.GetAchievements())
                {
                    try
                    {
                        if (unlocked.AchievementType == null)
                        {
                            continue;
                        }
                        Achievement a = (Achievement)Activator.CreateInstance(unlocked.AchievementType);
                        if (a.TypeOfItemUnlocked != null && !dates.ContainsKey(a.TypeOfItemUnlocked))
                        {
                            dates[a.TypeOfItemUnlocked] = unlocked.DateUnlocked;
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return dates;
        }

        // ---------------- search ----------------

        public static bool Matches(Item item, string query)
        {
            if (item == null)
            {
                return false;
            }
            // An empty or whitespace query matches every item.
            if (string.IsNullOrWhiteSpace(query))
            {
                return true;
            }

            string haystack = GetSearchText(item.GetType());
            // Terms are lowercased and split on spaces. Each one must appear somewhere in the
            // item's text, in any order. For example, "left hand" matches any text that contains
            // both "left" and "hand".
            string[] terms = query.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string term in terms)
            {
                if (!haystack.Contains(term))
                {
                    return false;
                }
            }
            return true;
        }

        private static string GetSearchText(Type itemType)
        {
            EnsureIndex();
            if (_index.TryGetValue(itemType, out string text))
            {
                return text;
            }
            // Types missing from the index fall back to their lowercased class name.
            return itemType.Name.ToLowerInvariant();
        }

        private static void EnsureIndex()
        {
            if (_index != null)
            {
                return;
            }

            // The field is assigned before the loop, so later callers see a non-null index and
            // skip the rebuild. The GetUnlockInfo calls inside never come back here.
            _index = new Dictionary<Type, string>();
            EnsureData();

            Type[] itemTypes = Assembly.GetAssembly(typeof(Item)).GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Item)))
                .ToArray();

            // Each item's text is captured once. Texts that depend on save state, such as "???"
            // for hidden descriptions, stay as they were at build time.
            foreach (Type itemType in itemTypes)
            {
                List<string> parts = new List<string>();
                Item instance = null;
                try
                {
                    instance = (Item)Activator.CreateInstance(itemType);
                }
                catch { }

                if (instance != null)
                {
                    parts.Add(instance.Name ?? "");
                    parts.Add(SafeGet(() => instance.GetDescription()));
                    parts.Add(SafeGet(() => instance.GetDescription(true)));
                    // Adds the unlock wording, so a search for words like "challenge" or "start"
                    // finds items by how they are obtained.
                    string unlockInfo = GetUnlockInfo(instance);
                    if (unlockInfo != null)
                    {
                        parts.Add(unlockInfo);
                    }
                }

                if (_achievementByItem.TryGetValue(itemType, out Achievement ach))
                {
                    parts.Add(ach.Name ?? "");
                    parts.Add(SafeGet(() => ach.GetDescription()));
                    if (ach.CrownRewardCharacter != null)
                    {
                        parts.Add(SafeGet(() => ach.CrownRewardCharacter.GetName()));
                    }
                }

                if (_bulkByItem.TryGetValue(itemType, out BulkUnlock bu))
                {
                    parts.Add(bu.CollectionItemUnlockTitle ?? "");
                    parts.Add(bu.CollectionItemUnlockText ?? "");
                }

                // The class name is always added, so an item whose constructor failed can still be
                // found by its type name.
                parts.Add(itemType.Name);
                _index[itemType] = string.Join(" ", parts).ToLowerInvariant();
            }
        }
    }

    // ============================================================
    //  One pass over the grid: search, status filter, sort.
    // ============================================================

    [HarmonyPatch(typeof(CollectionCanvasController), "PopulateItemsToDisplay")]
    internal static class PopulateItemsPatch
    {
        /// <summary>
        /// Field references allow reading and assigning the controller's private list and page
        /// fields in place.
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
            // nothing active: leave the vanilla behaviour untouched
            if (string.IsNullOrWhiteSpace(CollectionQualityOfLifeMod.CurrentQuery)
                && CollectionQualityOfLifeMod.StatusFilter == 0
                && CollectionQualityOfLifeMod.SortMode == 0)
            {
                return;
            }

            // Filtering, search and sorting all work from the list the game just built, in that
            // order. Each step makes a new list, so the game's list object is replaced rather than
            // changed.
            List<Item> current = ItemsRef(__instance);
            if (current == null)
            {
                return;
            }

            // status filter
            if (CollectionQualityOfLifeMod.StatusFilter == 1)
            {
                current = current.Where(i => CollectionQualityOfLifeMod.IsUnlocked(i)).ToList();
            }
            else if (CollectionQualityOfLifeMod.StatusFilter == 2)
            {
                current = current.Where(i => !CollectionQualityOfLifeMod.IsUnlocked(i)).ToList();
            }
            else if (CollectionQualityOfLifeMod.StatusFilter == 3)
            {
                current = current.Where(i => CollectionQualityOfLifeMod.IsUnlockable(i)).ToList();
            }
            else if (CollectionQualityOfLifeMod.StatusFilter == 4)
            {
                current = current.Where(i => CollectionQualityOfLifeMod.IsNew(i)).ToList();
            }

            // search
            if (!string.IsNullOrWhiteSpace(CollectionQualityOfLifeMod.CurrentQuery))
            {
                current = current.Where(i => CollectionQualityOfLifeMod.Matches(i, CollectionQualityOfLifeMod.CurrentQuery)).ToList();
            }

            // sort
            if (CollectionQualityOfLifeMod.SortMode == 1)
            {
                // Mode 1 orders by Name descending, Z to A.
                current = current.OrderByDescending(i => i.Name).ToList();
            }
            else if (CollectionQualityOfLifeMod.SortMode == 2 || CollectionQualityOfLifeMod.SortMode == 3)
            {
                Dictionary<Type, DateTime> dates = CollectionQualityOfLifeMod.GetUnlockDates();
                if (CollectionQualityOfLifeMod.SortMode == 2)
                {
                    // Unlocked by date (newest first), then locked items A-Z
                    current = current.OrderByDescending(i => CollectionQualityOfLifeMod.IsUnlocked(i))
                                     .ThenByDescending(i => dates.TryGetValue(i.GetType(), out DateTime d) ? d : DateTime.MinValue)
                                     .ThenBy(i => i.Name)
                                     .ToList();
                }
                else
                {
                    // Unlocked by date (oldest first), then locked items A-Z
                    current = current.OrderByDescending(i => CollectionQualityOfLifeMod.IsUnlocked(i))
                                     .ThenBy(i => dates.TryGetValue(i.GetType(), out DateTime d) ? d : DateTime.MinValue)
                                     .ThenBy(i => i.Name)
                                     .ToList();
                }
            }

            ItemsRef(__instance) = current;
            // Eight items per page. For example, 17 items give ceil(2.125) = 3 pages, and an empty
            // result gives 0 pages.
            TotalPagesRef(__instance) = Mathf.CeilToInt(current.Count / 8f);

            // Reset to page 1 when the current page no longer exists.
            if (PageNumberRef(__instance) > Math.Max(1, TotalPagesRef(__instance)))
            {
                PageNumberRef(__instance) = 1;
                GameStatics.LastCollectionPageViewed = 1;
            }
        }
    }

    // ============================================================
    //  The toolbar (search box + sort/status dropdowns)
    // ============================================================

    [HarmonyPatch(typeof(CollectionCanvasController), "Start")]
    internal static class ControllerStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(CollectionCanvasController __instance)
        {
            // Together with the OpenMenu postfix, this passes the controller to
            // SearchBar.EnsureBuilt after Start and again after each menu open.
            SearchBar.EnsureBuilt(__instance);
        }
    }

    [HarmonyPatch(typeof(CollectionCanvasController), "OpenMenu")]
    internal static class ControllerOpenPatch
    {
        [HarmonyPostfix]
        private static void Postfix(CollectionCanvasController __instance)
        {
            SearchBar.EnsureBuilt(__instance);
        }
    }
}
