// Stand-in for the game's own types (assembly Assembly-CSharp): only the members the mod and the
// example call. The save is kept in memory and filled by the host (the example or the tests).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Item
{
    private readonly string _description;

    protected Item(string name, string description, params string[] upgradeableComponents)
    {
        Name = name;
        _description = description;
        UpgradeableComponents = upgradeableComponents.ToList();
    }

    public string Name { get; }

    public List<string> UpgradeableComponents { get; }

    public string GetDescription(bool upgraded = false) => _description;
}

public abstract class Achievement
{
    public string Name { get; protected set; }
    public string Description { get; protected set; }
    public Type TypeOfItemUnlocked { get; protected set; }
    public bool IsDescriptionHidden { get; protected set; }
    public bool IsCrownReward { get; protected set; }
    public Character CrownRewardCharacter { get; protected set; }

    public string GetDescription() => IsCrownReward ? "Win a crown with " + CrownRewardCharacter.GetName() : Description;
}

public class UnlockedAchievement
{
    public Type AchievementType;
    public DateTime DateUnlocked;
}

public class BulkUnlock
{
    public static readonly List<BulkUnlock> AllBulkUnlocks = new List<BulkUnlock>
    {
        new BulkUnlock("Gem Pack", "Comes with the Gem Pack", typeof(RedGem), typeof(BlueGem))
    };

    private BulkUnlock(string title, string text, params Type[] items)
    {
        CollectionItemUnlockTitle = title;
        CollectionItemUnlockText = text;
        ItemsToUnlock = items.ToList();
    }

    public string CollectionItemUnlockTitle { get; }
    public string CollectionItemUnlockText { get; }
    public List<Type> ItemsToUnlock { get; }

    public static List<Type> ItemsLockedInBulkUnlocks() =>
        AllBulkUnlocks.SelectMany(b => b.ItemsToUnlock).Where(t => !SaveManager.IsItemUnlocked(t)).ToList();
}

public abstract class Character
{
    public static readonly List<Type> CharacterUnlockOrder = new List<Type> { typeof(Ada), typeof(Boris) };

    public abstract string GetName();

    public abstract Item GetCharacterItem();
}

public abstract class ChallengeRun
{
    public string ChallengeName { get; protected set; }
}

public static class ChallengeRuns
{
    /// <summary>Challenge run type to the item type it unlocks.</summary>
    public static readonly Dictionary<Type, Type> ItemUnlocks = new Dictionary<Type, Type> { { typeof(SpeedRun), typeof(ChallengeMedal) } };

    public static Type GetChallengeRunByUnlockItem(Item item) => ItemUnlocks.FirstOrDefault(p => p.Value == item.GetType()).Key;
}

public static class GameStatics
{
    private static readonly HashSet<Type> StartingItems = new HashSet<Type> { typeof(Pebble), typeof(Teacup) };

    public static int LastCollectionPageViewed = 1;

    public static bool IsUnlockRequired(Type itemType) => !StartingItems.Contains(itemType);
}

public static class SaveManager
{
    public static readonly HashSet<Type> UnlockedItems = new HashSet<Type>();
    public static readonly List<Type> UnobservedItems = new List<Type>();
    public static readonly List<UnlockedAchievement> Achievements = new List<UnlockedAchievement>();

    public static bool IsItemUnlocked(Type itemType) => UnlockedItems.Contains(itemType) || !GameStatics.IsUnlockRequired(itemType);

    public static List<Type> GetUnobservedItems() => UnobservedItems;

    public static List<UnlockedAchievement> GetAchievements() => Achievements;
}

/// <summary>Counts the button sounds instead of playing them.</summary>
public class PersistentSound
{
    public static PersistentSound SingletonSoundController = new PersistentSound();

    public int Presses;
    public int Releases;

    public void ButtonPress() => Presses++;

    public void ButtonRelease() => Releases++;
}

/// <summary>The game's own button animation; the mod leaves buttons that have it alone.</summary>
public class ButtonAnimations : MonoBehaviour
{
}
