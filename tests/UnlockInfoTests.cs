/*
 * These tests check the unlock text GetUnlockInfo builds for each way an item can be unlocked.
 * Expected values include an achievement's name and task, a pack, a challenge run, a pin's name
 * with its hint, another item, and hidden characters or crowns. There is also a start item and a
 * general fallback. The text depends on the shared sample save as well as the item. A hidden
 * achievement task shows as "???" until the item is unlocked.
 */
using System;
using Xunit;

namespace CollectionQualityOfLife.Tests
{
    public class UnlockInfoTests
    {
        [Theory]
        [InlineData(typeof(GoldenTicket), "Ticket Collector\nCollect ten tickets")]
        [InlineData(typeof(CrownJewel), "Ada's Crown\nWin a crown with Ada")]
        [InlineData(typeof(RedGem), "Comes with the Gem Pack")]
        [InlineData(typeof(ChallengeMedal), "Complete the Speed challenge run to unlock")]
        [InlineData(typeof(DennisPin), "Wet Dennis's Pin — Join a secret society")]
        [InlineData(typeof(BorisPin), "Boris's Pin — Win a run with Ada to unlock")]
        [InlineData(typeof(AdaPin), "Ada's Pin")]
        [InlineData(typeof(Frankenstein), "Created by another item")]
        [InlineData(typeof(StickerPadlock), "Exists in an undiscovered Crown")]
        [InlineData(typeof(StampPadlock), "Exists in an undiscovered Crown")]
        [InlineData(typeof(LeftHumanHand), "Belongs to an undiscovered character")]
        [InlineData(typeof(RightHumanHand), "Belongs to an undiscovered character")]
        [InlineData(typeof(Pebble), "Available from the start")]
        [InlineData(typeof(OldCoin), "Unlocked through gameplay")]
        public void EachSourceHasItsOwnText(Type itemType, string expected)
        {
            // Each row makes a new item of the given type through its parameterless constructor
            // and compares the whole string, newline and dash included.
            Assert.Equal(expected, CollectionQualityOfLifeMod.GetUnlockInfo((Item)Activator.CreateInstance(itemType)));
        }

        [Fact]
        public void AHiddenDescriptionShowsOnlyOnceUnlocked()
        {
            Item box = new MysteryBox();
            Assert.Equal("Secret Keeper\n???", CollectionQualityOfLifeMod.GetUnlockInfo(box));

            // This adds to the shared static save, so the finally block must remove it again.
            // Otherwise later tests would count Mystery Box as unlocked and their filter lists
            // would change.
            SaveManager.UnlockedItems.Add(typeof(MysteryBox));
            try
            {
                Assert.Equal("Secret Keeper\nOpen the box that should stay shut", CollectionQualityOfLifeMod.GetUnlockInfo(box));
            }
            finally
            {
                SaveManager.UnlockedItems.Remove(typeof(MysteryBox));
            }
        }
    }
}
