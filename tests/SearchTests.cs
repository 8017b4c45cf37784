/*
 * These tests type into the search bar and check which items stay. A query is split into words,
 * and an item stays only if every word is found in its name, description or unlock text, ignoring
 * case. A query of spaces or the clear button brings back all 18 items.
 */
using Xunit;

namespace CollectionQualityOfLife.Tests
{
    public class SearchTests
    {
        [Fact]
        public void TypingNarrowsTheGridToItemsWithEveryWord()
        {
            CollectionCanvasController controller = Screen.Open();

            controller.Type("pin");

            Assert.Equal(new[] { "Ada Pin", "Boris Pin", "Dennis Pin" }, controller.Cards());
            // Three matches fit on one page, so the counter shows one page in all.
            Assert.Equal("1/1", controller.Text("PagesNumber"));

            // Dennis Pin drops out because neither its name nor its texts contain "ada". Ada Pin
            // matches both words by its name.
            controller.Type("pin ada");

            // Boris's pin is found by its unlock text, "Win a run with Ada to unlock".
            Assert.Equal(new[] { "Ada Pin", "Boris Pin" }, controller.Items());
        }

        [Fact]
        public void WordsAreFoundInTheNameTheDescriptionAndTheUnlockText()
        {
            CollectionCanvasController controller = Screen.Open();

            controller.Type("teacup");
            Assert.Equal(new[] { "Teacup" }, controller.Items());

            // "rattles" is not in the name Mystery Box, so this match must come from the
            // description.
            controller.Type("rattles");
            Assert.Equal(new[] { "Mystery Box" }, controller.Items());

            controller.Type("society");
            Assert.Equal(new[] { "Dennis Pin" }, controller.Items());
        }

        [Fact]
        public void ABlankQueryShowsEverything()
        {
            CollectionCanvasController controller = Screen.Open();

            // Only spaces counts as no query, not as a word that nothing matches.
            controller.Type("   ");

            Assert.Equal(18, controller.Items().Length);
            Assert.Equal("1/3", controller.Text("PagesNumber"));
        }

        [Fact]
        public void TheClearButtonShowsWhileThereIsTextAndClearsTheQuery()
        {
            CollectionCanvasController controller = Screen.Open();
            Assert.False(controller.Shown("CollectionQualityOfLifeBar/ClearButton"));

            controller.Type("gem");
            Assert.True(controller.Shown("CollectionQualityOfLifeBar/ClearButton"));

            // Clearing empties the static query on the mod, not just the bar's text, and hides the
            // button again.
            controller.Click("CollectionQualityOfLifeBar/ClearButton");

            Assert.Equal("", CollectionQualityOfLifeMod.CurrentQuery);
            Assert.Equal(18, controller.Items().Length);
            Assert.False(controller.Shown("CollectionQualityOfLifeBar/ClearButton"));
        }
    }
}
