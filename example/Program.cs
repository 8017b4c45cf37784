// Does the host's part for the mod: MelonLoader's (load it) and the game's (a sample save, the
// collection screen opened, input events read as lines from standard input, half a second of frames after each).
//   type TEXT    types TEXT into the search field, a key at a time
//   click NAME   clicks the active object of that name or path, e.g. ShowDropdownPopup/Option2
// After each line it prints what the screen shows.
using System;
using System.Linq;
using CollectionQualityOfLife;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

internal static class Program
{
    private static void Main()
    {
        // Runs before the screen exists, so whatever the mod sets up when it initialises is
        // already in place when Start and OpenMenu run below.
        new CollectionQualityOfLifeMod().OnInitializeMelon();

        // The sample save has four unlocked items. Pebble and Teacup also count as unlocked,
        // because the stub does not require them to be unlocked. Every other item in the catalogue
        // prints as "(locked)".
        SaveManager.UnlockedItems.UnionWith(new[] { typeof(GoldenTicket), typeof(SilverSpoon), typeof(AdaPin), typeof(RedGem) });
        SaveManager.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(TicketCollector), DateUnlocked = new DateTime(2026, 3, 1) });
        SaveManager.Achievements.Add(new UnlockedAchievement { AchievementType = typeof(FineDining), DateUnlocked = new DateTime(2026, 5, 9) });
        // A type in UnobservedItems makes Populate pass isNew as true, so the Silver Spoon card
        // prints with "(new)".
        SaveManager.UnobservedItems.Add(typeof(SilverSpoon));

        CollectionCanvasController controller = new GameObject("CollectionCanvas").AddComponent<CollectionCanvasController>();
        // Start is called by hand because this AddComponent runs only Awake. Start hides
        // OuterPanel and sets the page from LastCollectionPageViewed. OpenMenu then shows the
        // panel and fills the cards.
        controller.Start();
        controller.OpenMenu();
        Print(controller.transform);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // The limit of 2 keeps the argument's spaces. For example, "type red gem" gives "type"
            // and "red gem". An empty line gives a single "" and falls through to the frames and
            // the reprint.
            string[] parts = line.Trim().Split(' ', 2);
            string argument = parts.Length > 1 ? parts[1] : "";
            if (parts[0] == "type")
            {
                // Passing false skips inactive objects, so a hidden field is not typed into.
                TMP_InputField input = controller.GetComponentsInChildren<TMP_InputField>(false).FirstOrDefault();
                if (input == null)
                {
                    Console.WriteLine("No search field is shown.");
                    continue;
                }
                // The field is clicked first so it is selected and receives its pointer events
                // before any text arrives. Each character is then appended on its own, so "red"
                // arrives as the texts "r", "re" and "red".
                EventSystem.current.Click(input.gameObject);
                foreach (char key in argument)
                {
                    input.text += key;
                }
            }
            else if (parts[0] == "click")
            {
                GameObject target = FindActive(controller.transform, argument);
                if (target == null)
                {
                    Console.WriteLine("Nothing named " + argument + " is shown.");
                    continue;
                }
                EventSystem.current.Click(target);
            }
            else if (parts[0] != "")
            {
                // The continue skips the frames and the reprint, so an unknown command leaves the
                // screen untouched.
                Console.WriteLine("Unknown command: " + parts[0] + " (use type TEXT or click NAME)");
                continue;
            }
            // With the fixed frame time of 1/60, 30 frames is half a second. Each frame steps
            // every running coroutine once.
            MonoBehaviour.RunFrames(30);
            Print(controller.transform);
        }
    }

    /// <summary>The first active object whose path ends with the given name or path.</summary>
    private static GameObject FindActive(Transform root, string path)
    {
        // Objects are visited parent first and then children in order, starting at the root. The
        // first match in that order wins.
        foreach (Transform t in root.GetComponentsInChildren<Transform>(false))
        {
            string full = PathOf(t);
            // Paths start at the root, as in
            // "CollectionCanvas/OuterPanel/ShowDropdownPopup/Option2". Requiring a "/" before the
            // suffix stops "Option2" from matching a name like "MyOption2". An empty path never
            // matches.
            if (path != "" && (full == path || full.EndsWith("/" + path)))
            {
                return t.gameObject;
            }
        }
        return null;
    }

    private static string PathOf(Transform t) => t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;

    private static void Print(Transform root)
    {
        Transform panel = root.Find("OuterPanel");
        if (!panel.gameObject.activeSelf)
        {
            Console.WriteLine("(the collection screen is closed)");
            return;
        }
        // The page label is "page/total". For example, 18 items at eight a page show "1/3".
        Console.WriteLine("Page " + panel.Find("PagesNumber").GetComponent<TextMeshProUGUI>().text);
        foreach (CollectionCard card in panel.GetComponentsInChildren<CollectionCard>(false))
        {
            Console.WriteLine("  " + card.gameObject.name + ": " + card.Item.Name + (card.Unlocked ? "" : " (locked)") + (card.IsNew ? " (new)" : ""));
        }
        Console.WriteLine("Search: \"" + panel.Find("CollectionQualityOfLifeBar").GetComponent<TMP_InputField>().text + "\"");
        Console.WriteLine(string.Join(" | ", new[] { "ShowDropdown", "AzDropdown", "RecentDropdown" }.Select(n => Label(panel.Find(n)))));
        foreach (string popup in new[] { "ShowDropdownPopup", "AzDropdownPopup", "RecentDropdownPopup" })
        {
            Transform open = panel.Find(popup);
            // A popup is listed only while it is active. An option is ticked when its "Check"
            // child holds any text.
            if (open.gameObject.activeSelf)
            {
                Console.WriteLine(popup + ":");
                for (int i = 0; i < open.childCount; i++)
                {
                    Transform option = open.GetChild(i);
                    Transform check = option.Find("Check");
                    Console.WriteLine("  " + option.gameObject.name + ": " + Label(option) + (check != null && check.GetComponent<TextMeshProUGUI>().text != "" ? " ✓" : ""));
                }
            }
        }
        Transform info = panel.Find("InfoPanel");
        // The info panel is only built by its first Show, so it can be missing here.
        if (info != null && info.gameObject.activeSelf)
        {
            Console.WriteLine("InfoPanel: " + info.Find("Title").GetComponent<TextMeshProUGUI>().text);
            // Indents each later line of the body so it lines up under the first.
            Console.WriteLine("  " + info.Find("Body").GetComponent<TextMeshProUGUI>().text.Replace("\n", "\n  "));
        }
        Console.WriteLine();
    }

    private static string Label(Transform t) => t.Find("Label").GetComponent<TextMeshProUGUI>().text;
}
