/*
 * Screen holds the shared test setup for loading the mod and seeding a sample save. The static
 * constructor runs once per test run: it initialises the mod, which applies its patches, and fills
 * the static SaveManager with four unlocked items, three dated achievements and one unobserved
 * item. Create builds a fresh controller object, optionally edits it before Start, then runs
 * Start; Open also runs OpenMenu. The extension helpers reach controls by slash-separated child
 * paths under OuterPanel, click them through EventSystem.current, type into the search bar and
 * read results. Because the save, the mod's settings and the event system are static and shared,
 * the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CollectionQualityOfLife.Tests
{
    /// <summary>Loads the mod once, as MelonLoader would, and opens a new collection screen with a sample save.</summary>
    internal static class Screen
    {
        public static readonly CollectionQualityOfLifeMod Mod = new CollectionQualityOfLifeMod();

        static Screen()
        {
            Mod.OnInitializeMelon();
            SaveManager.UnlockedItems.UnionWith(new[] { typeof(GoldenTicket), typeof(SilverSpoon), typeof(CrownJewel), typeof(RedGem) });
            SaveManager.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(TicketCollector), DateUnlocked = new DateTime(2026, 3, 1) });
            SaveManager.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(AdaCrown), DateUnlocked = new DateTime(2026, 4, 1) });
            SaveManager.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(FineDining), DateUnlocked = new DateTime(2026, 5, 1) });
            SaveManager.UnobservedItems.Add(typeof(SilverSpoon));
        }

        /// <summary>A new screen after the game's Start, with the mod's settings back at rest.</summary>
        public static CollectionCanvasController Create(Action<GameObject> editScene = null)
        {
            // The mod's query, filter, sort and the game's last page are static, so they are reset
            // here. Otherwise one test's choices would carry into the next screen.
            CollectionQualityOfLifeMod.CurrentQuery = "";
            CollectionQualityOfLifeMod.StatusFilter = 0;
            CollectionQualityOfLifeMod.SortMode = 0;
            GameStatics.LastCollectionPageViewed = 1;
            CollectionCanvasController controller = new GameObject("CollectionCanvas").AddComponent<CollectionCanvasController>();
            // The edit runs after the page reset and before Start, so a test can set up scene
            // objects or saved state that Start must react to, such as a preset page or an extra
            // component.
            editScene?.Invoke(controller.gameObject);
            controller.Start();
            return controller;
        }

        public static CollectionCanvasController Open()
        {
            CollectionCanvasController controller = Create();
            controller.OpenMenu();
            return controller;
        }

        public static Transform Panel(this CollectionCanvasController controller) => controller.transform.Find("OuterPanel");

        public static GameObject Get(this CollectionCanvasController controller, string path)
        {
            Transform t = controller.Panel();
            foreach (string name in path.Split('/'))
            {
                // Each segment is looked up under the previous one, so "ShowDropdownPopup/Option1"
                // finds Option1 under ShowDropdownPopup under the panel. A missing name leaves t
                // null and the next call throws.
                t = t.Find(name);
            }
            return t.gameObject;
        }

        public static string Text(this CollectionCanvasController controller, string path) => controller.Get(path).GetComponent<TextMeshProUGUI>().text;

        /// <summary>
        /// Clicks go through the event system, so they reach the target's click handlers the way a
        /// pointer click would, and don't call the handlers directly.
        /// </summary>
        public static void Click(this CollectionCanvasController controller, string path) => EventSystem.current.Click(controller.Get(path));

        /// <summary>
        /// Setting the bar's text fires its onValueChanged only when the text differs, so typing
        /// the current query again does nothing.
        /// </summary>
        public static void Type(this CollectionCanvasController controller, string text) => controller.Get("CollectionQualityOfLifeBar").GetComponent<TMP_InputField>().text = text;

        /// <summary>The names in the controller's item list, over all pages.</summary>
        public static string[] Items(this CollectionCanvasController controller) =>
            Traverse.Create(controller).Field("_itemsToDisplay").GetValue<List<Item>>().Select(i => i.Name).ToArray();

        /// <summary>The names on the shown cards.</summary>
        public static string[] Cards(this CollectionCanvasController controller) =>
            controller.Panel().GetComponentsInChildren<CollectionCard>(false).Select(c => c.Item.Name).ToArray();

        /// <summary>
        /// activeInHierarchy is false when the object or any parent is off, so a popup inside a
        /// hidden panel counts as not shown.
        /// </summary>
        public static bool Shown(this CollectionCanvasController controller, string path) => controller.Get(path).activeInHierarchy;
    }
}
