/*
 * These tests check how the screen behaves as controls are clicked: only one dropdown popup is
 * open at a time, and each popup has a blocker that closes it. The mod's controls are built once
 * however often Start, OpenMenu and Populate run. A close button that already has ButtonAnimations
 * is left without ButtonFeel. Card clicks open a detail panel, and the close button hides the
 * panel and any open popup along with the screen. All clicks go through Screen's helpers, on the
 * sample save.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace CollectionQualityOfLife.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void OpeningOneDropdownClosesAnotherAndTheBlockerClosesIt()
        {
            CollectionCanvasController controller = Screen.Open();

            controller.Click("ShowDropdown");
            Assert.True(controller.Shown("ShowDropdownPopup"));

            controller.Click("AzDropdown");
            // Opening a second dropdown closes the first, so at most one popup is shown at a time.
            Assert.False(controller.Shown("ShowDropdownPopup"));
            Assert.True(controller.Shown("AzDropdownPopup"));

            controller.Click("AzDropdownBlocker");
            Assert.False(controller.Shown("AzDropdownPopup"));
            // The blocker that catches the click outside the popup hides itself too, so later
            // clicks on the screen are not swallowed.
            Assert.False(controller.Shown("AzDropdownBlocker"));
        }

        [Fact]
        public void TheBarIsBuiltOnceAcrossStartOpenAndPopulate()
        {
            CollectionCanvasController controller = Screen.Open();
            GameObject bar = controller.Get("CollectionQualityOfLifeBar");

            controller.OpenMenu();
            controller.Click("NextPageButton");

            Transform panel = controller.Panel();
            Assert.Same(bar, controller.Get("CollectionQualityOfLifeBar"));
            // Opening again and paging both run the patched methods again. A second ShowDropdown
            // child would mean the bar was built twice.
            Assert.Single(Enumerable.Range(0, panel.childCount), i => panel.GetChild(i).gameObject.name == "ShowDropdown");
        }

        [Fact]
        public void AGameCloseButtonWithItsOwnAnimationGetsNoFeel()
        {
            // The component is added before Start, so the mod meets a close button that already
            // animates and must skip it.
            CollectionCanvasController controller = Screen.Create(
                scene => scene.transform.Find("OuterPanel").Find("CloseButton").gameObject.AddComponent<ButtonAnimations>());

            Assert.Null(controller.Get("CloseButton").GetComponent<ButtonFeel>());
        }

        [Fact]
        public void ACardClickOpensTheDetailPanelUntilItIsClickedOrThePageChanges()
        {
            CollectionCanvasController controller = Screen.Open();
            controller.Click("ShowDropdown");

            controller.Click("Card7");

            Assert.False(controller.Shown("ShowDropdownPopup"));
            Assert.True(controller.Shown("InfoPanel"));
            // With all 18 items A-Z on page one, Card7 is the eighth name, Golden Ticket. Card0 is
            // Ada Pin. The body is the description, a blank line, then the unlock text
            // GetUnlockInfo gives.
            Assert.Equal("Golden Ticket", controller.Text("InfoPanel/Title"));
            Assert.Equal("Admits one to anything\n\nTicket Collector\nCollect ten tickets", controller.Text("InfoPanel/Body"));

            // Clicking another card while the panel is open swaps its content without closing it.
            controller.Click("Card0");
            Assert.Equal("Ada Pin", controller.Text("InfoPanel/Title"));

            controller.Click("InfoPanel");
            Assert.False(controller.Shown("InfoPanel"));

            controller.Click("Card0");
            // Changing page must hide the panel, since the card it describes may no longer be
            // shown.
            controller.Click("NextPageButton");
            Assert.False(controller.Shown("InfoPanel"));
        }

        [Fact]
        public void ClosingTheScreenHidesTheDetailPanelAndAnOpenPopup()
        {
            CollectionCanvasController controller = Screen.Open();
            controller.Click("Card0");
            controller.Click("RecentDropdown");

            controller.Click("CloseButton");

            // All three use activeSelf, which checks each object's own flag. The panel and popup
            // must be switched off themselves, not just hidden because the outer panel is off.
            Assert.False(controller.Panel().gameObject.activeSelf);
            Assert.False(controller.Get("InfoPanel").activeSelf);
            Assert.False(controller.Get("RecentDropdownPopup").activeSelf);
        }
    }
}
