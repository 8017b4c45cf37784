/*
 * This test checks what loading the mod and running the screen's Start must produce. Each listed
 * game method carries a Harmony postfix owned by the mod's Harmony instance. The search bar and
 * the three dropdowns sit directly under the panel, the game's own FilterDropdown is switched off,
 * and the game's close button gets ButtonFeel.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine.UI;
using Xunit;

namespace CollectionQualityOfLife.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingPatchesTheScreenAndStartBuildsTheBar()
        {
            CollectionCanvasController controller = Screen.Create();

            MethodBase[] patched =
            {
                AccessTools.Method(typeof(CollectionCanvasController), "Start"),
                AccessTools.Method(typeof(CollectionCanvasController), "OpenMenu"),
                AccessTools.Method(typeof(CollectionCanvasController), "CloseMenu"),
                AccessTools.Method(typeof(CollectionCanvasController), "Populate"),
                AccessTools.Method(typeof(CollectionCanvasController), "PopulateItemsToDisplay"),
                AccessTools.Method(typeof(CollectionCard), "Populate")
            };
            foreach (MethodBase method in patched)
            {
                // The owner is matched against the mod's Harmony id, so it is the mod's patch that
                // is found, not just any postfix on these methods.
                Assert.Contains(Harmony.GetPatchInfo(method).Postfixes, p => p.owner == Screen.Mod.HarmonyInstance.Id);
            }
            foreach (string name in new[] { "CollectionQualityOfLifeBar", "ShowDropdown", "AzDropdown", "RecentDropdown" })
            {
                // Panel().Find looks up the name directly under OuterPanel, so these controls must
                // be added as direct children of the panel.
                Assert.NotNull(controller.Panel().Find(name));
            }
            Assert.False(controller.Get("FilterDropdown").activeSelf);
            Assert.NotNull(controller.Get("CloseButton").GetComponent<ButtonFeel>());
        }
    }
}
