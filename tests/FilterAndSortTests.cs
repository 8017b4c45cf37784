/*
 * These tests drive the Show, A-Z and Recent dropdowns by clicking a dropdown and then a popup
 * row. They check the controller's full item list across pages, the dropdown captions and check
 * marks, and the page counter. They also check that a saved page number past the end falls back to
 * page one. The expected lists come from the sample save built by Screen: 18 items, 6 of them
 * unlocked and 12 locked, listed A-Z when no sort is chosen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace CollectionQualityOfLife.Tests
{
    public class FilterAndSortTests
    {
        /// <summary>
        /// The six items the sample save counts as unlocked, A-Z; Locked holds the other twelve.
        /// Together they make the 18 that All shows.
        /// </summary>
        private static readonly string[] Unlocked = { "Crown Jewel", "Golden Ticket", "Pebble", "Red Gem", "Silver Spoon", "Teacup" };

        private static readonly string[] Locked =
        {
            "Ada Pin", "Blue Gem", "Boris Pin", "Challenge Medal", "Dennis Pin", "Frankenstein",
            "Left Human Hand", "Mystery Box", "Old Coin", "Right Human Hand", "Stamp Padlock", "Sticker Padlock"
        };

        [Fact]
        public void TheShowDropdownFiltersByStatusAndResetShowsAll()
        {
            CollectionCanvasController controller = Screen.Open();

            Choose(controller, "ShowDropdown", "Option1");
            Assert.Equal(Unlocked, controller.Items());
            Assert.Equal("Show: Unlocked", controller.Text("ShowDropdown/Label"));
            Assert.Equal("✓", controller.Text("ShowDropdownPopup/Option1/Check"));
            Assert.Equal("", controller.Text("ShowDropdownPopup/Option0/Check"));

            Choose(controller, "ShowDropdown", "Option2");
            Assert.Equal(Locked, controller.Items());
            // Twelve locked items fill two pages, while all 18 give three (see SearchTests). That
            // fits pages of six to eight cards.
            Assert.Equal("1/2", controller.Text("PagesNumber"));

            // Unlockable: locked and not waiting on a bulk unlock (the Blue Gem comes with the Gem Pack).
            Choose(controller, "ShowDropdown", "Option3");
            Assert.Equal(Locked.Where(n => n != "Blue Gem"), controller.Items());

            // Option4 keeps only Silver Spoon, the one item the sample save marks unobserved.
            Choose(controller, "ShowDropdown", "Option4");
            Assert.Equal(new[] { "Silver Spoon" }, controller.Items());

            Choose(controller, "ShowDropdown", "ResetRow");
            Assert.Equal(18, controller.Items().Length);
            Assert.Equal("Show: All", controller.Text("ShowDropdown/Label"));
        }

        [Fact]
        public void SortingByNameAndByUnlockDateAndResetBackToAToZ()
        {
            CollectionCanvasController controller = Screen.Open();
            Color white = Color.white;

            Choose(controller, "AzDropdown", "Option1");
            // Compares the list with its own descending sort, so it passes for any Z-A order
            // without spelling out the 18 names.
            Assert.Equal(controller.Items().OrderByDescending(n => n), controller.Items());
            Assert.Equal("Teacup", controller.Cards()[0]);
            Assert.Equal("Z-A", controller.Text("AzDropdown/Label"));

            // Achievement unlocks by date, then unlocked items with no date, then the locked ones A-Z.
            Choose(controller, "RecentDropdown", "Option0");
            // Golden Ticket and Crown Jewel have achievements in the sample save, and Silver Spoon
            // comes first, so it counts as the newest dated unlock. Pebble, Red Gem and Teacup
            // have no date and follow A-Z. The locked twelve always close the list A-Z.
            Assert.Equal(new[] { "Silver Spoon", "Crown Jewel", "Golden Ticket", "Pebble", "Red Gem", "Teacup" }.Concat(Locked), controller.Items());
            Assert.Equal("Recent: Newest", controller.Text("RecentDropdown/Label"));
            // Only the active sort's caption is tinted. Choosing Recent moves the tint off A-Z,
            // and Reset gives it back.
            Assert.NotEqual(white, Caption(controller, "RecentDropdown").color);
            Assert.Equal(white, Caption(controller, "AzDropdown").color);

            Choose(controller, "RecentDropdown", "Option1");
            // Oldest is not the Newest list reversed. The dateless unlocked items move to the
            // front but stay A-Z, the dated ones follow oldest first, and the locked ones still
            // end the list A-Z.
            Assert.Equal(new[] { "Pebble", "Red Gem", "Teacup", "Golden Ticket", "Crown Jewel", "Silver Spoon" }.Concat(Locked), controller.Items());
            Assert.Equal("Recent: Oldest", controller.Text("RecentDropdown/Label"));

            Choose(controller, "RecentDropdown", "ResetRow");
            Assert.Equal(controller.Items().OrderBy(n => n), controller.Items());
            Assert.Equal("Recent", controller.Text("RecentDropdown/Label"));
            Assert.Equal(white, Caption(controller, "RecentDropdown").color);
            Assert.NotEqual(white, Caption(controller, "AzDropdown").color);
        }

        [Fact]
        public void APageThatNoLongerExistsGoesBackToPageOne()
        {
            // Create first resets the page to 1, so the edit sets page 3 before Start. The query
            // is set straight on the mod rather than typed, so only OpenMenu has to handle the
            // out-of-range page.
            CollectionCanvasController controller = Screen.Create(_ => GameStatics.LastCollectionPageViewed = 3);
            CollectionQualityOfLifeMod.CurrentQuery = "gem";

            controller.OpenMenu();

            Assert.Equal("1/1", controller.Text("PagesNumber"));
            Assert.Equal(1, GameStatics.LastCollectionPageViewed);
            // Three matches for "gem" fit on one page. The saved page number itself is rewritten
            // to 1, not only the counter.
            Assert.Equal(new[] { "Blue Gem", "Challenge Medal", "Red Gem" }, controller.Cards());
        }

        private static void Choose(CollectionCanvasController controller, string dropdown, string option)
        {
            controller.Click(dropdown);
            controller.Click(dropdown + "Popup/" + option);
            // Each choice must also close its popup. Otherwise the next Choose would click a
            // dropdown whose popup is still open.
            Assert.False(controller.Shown(dropdown + "Popup"));
        }

        private static TMPro.TextMeshProUGUI Caption(CollectionCanvasController controller, string dropdown) =>
            controller.Get(dropdown + "/Label").GetComponent<TMPro.TextMeshProUGUI>();
    }
}
