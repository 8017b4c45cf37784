/*
 * These tests check the press feel the mod gives buttons on the collection screen. They call
 * ButtonFeel's pointer handlers directly with null event data, read the RectTransform and the
 * shared PersistentSound counters, and run frames to let the release bounce settle. The expected
 * positions show the feel: a button at rest sits at y 14, pressing drops it to y 8, and releasing
 * or leaving puts it back. It also plays one press and one release sound.
 */
using UnityEngine;
using Xunit;

namespace CollectionQualityOfLife.Tests
{
    public class ButtonFeelTests
    {
        [Fact]
        public void PressingSinksTheButtonAndReleasingPopsItBack()
        {
            CollectionCanvasController controller = Screen.Open();
            GameObject button = controller.Get("ShowDropdown");
            ButtonFeel feel = button.GetComponent<ButtonFeel>();
            RectTransform rt = button.GetComponent<RectTransform>();
            PersistentSound sound = PersistentSound.SingletonSoundController;
            // The sound controller is a singleton shared by every test, so the counts are read
            // first and checked as one more, not as absolute values.
            int presses = sound.Presses;
            int releases = sound.Releases;

            feel.OnPointerEnter(null);
            feel.OnPointerDown(null);
            Assert.Equal(new Vector2(-350f, 8f), rt.anchoredPosition);
            Assert.Equal(presses + 1, sound.Presses);

            feel.OnPointerUp(null);
            Assert.Equal(new Vector2(-350f, 14f), rt.anchoredPosition);
            Assert.Equal(releases + 1, sound.Releases);
            // Just after release the button is briefly scaled past 1, and 30 frames are enough for
            // it to settle back to exactly Vector3.one.
            Assert.True(rt.localScale.x > 1f);
            MonoBehaviour.RunFrames(30);
            Assert.Equal(Vector3.one, rt.localScale);
        }

        [Fact]
        public void AnOptionHiddenByItsOwnClickIsBackToSizeWhenShownAgain()
        {
            CollectionCanvasController controller = Screen.Open();
            // Clicking Option1 closes the popup while the option's own click feel is still
            // running, so this checks that hiding mid-animation leaves no stretched scale behind.
            controller.Click("ShowDropdown");
            controller.Click("ShowDropdownPopup/Option1");
            MonoBehaviour.RunFrames(30);
            controller.Click("ShowDropdown");

            Assert.Equal(Vector3.one, controller.Get("ShowDropdownPopup/Option1").transform.localScale);
        }

        [Fact]
        public void LeavingWhilePressedPutsTheButtonBack()
        {
            CollectionCanvasController controller = Screen.Open();
            GameObject button = controller.Get("AzDropdown");
            ButtonFeel feel = button.GetComponent<ButtonFeel>();
            int releases = PersistentSound.SingletonSoundController.Releases;

            feel.OnPointerEnter(null);
            feel.OnPointerDown(null);
            // Leaving while still pressed counts as a release: the button returns from y 8 to its
            // rest height of 14 and plays the release sound.
            feel.OnPointerExit(null);

            Assert.Equal(new Vector2(322f, 14f), button.GetComponent<RectTransform>().anchoredPosition);
            Assert.Equal(releases + 1, PersistentSound.SingletonSoundController.Releases);
        }
    }
}
