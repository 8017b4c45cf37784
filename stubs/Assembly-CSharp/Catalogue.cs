// Stand-in for the game's catalogue: a small sample, only as big as the mod's branches need.
// Eighteen items, so the collection screen has three pages of eight.

public class GoldenTicket : Item { public GoldenTicket() : base("Golden Ticket", "Admits one to anything") { } }
public class MysteryBox : Item { public MysteryBox() : base("Mystery Box", "Rattles when shaken") { } }
public class CrownJewel : Item { public CrownJewel() : base("Crown Jewel", "Fit for a monarch") { } }
public class SilverSpoon : Item { public SilverSpoon() : base("Silver Spoon", "Born with it") { } }
public class RedGem : Item { public RedGem() : base("Red Gem", "Glows faintly red") { } }
public class BlueGem : Item { public BlueGem() : base("Blue Gem", "Cold to the touch") { } }
public class ChallengeMedal : Item { public ChallengeMedal() : base("Challenge Medal", "Proof of speed") { } }
public class AdaPin : Item { public AdaPin() : base("Ada Pin", "Worn by Ada", "Clasp", "Face") { } }
public class BorisPin : Item { public BorisPin() : base("Boris Pin", "Worn by Boris", "Clasp", "Face") { } }
public class DennisPin : Item { public DennisPin() : base("Dennis Pin", "Always damp", "Clasp", "Face") { } }
public class Frankenstein : Item { public Frankenstein() : base("Frankenstein", "Stitched together") { } }
public class StickerPadlock : Item { public StickerPadlock() : base("Sticker Padlock", "Locks a sticker") { } }
public class StampPadlock : Item { public StampPadlock() : base("Stamp Padlock", "Locks a stamp") { } }
public class LeftHumanHand : Item { public LeftHumanHand() : base("Left Human Hand", "The left one") { } }
public class RightHumanHand : Item { public RightHumanHand() : base("Right Human Hand", "The right one") { } }
public class Pebble : Item { public Pebble() : base("Pebble", "Smooth and grey") { } }
public class Teacup : Item { public Teacup() : base("Teacup", "Chipped at the rim") { } }
public class OldCoin : Item { public OldCoin() : base("Old Coin", "Worn flat") { } }

public class TicketCollector : Achievement
{
    public TicketCollector()
    {
        Name = "Ticket Collector";
        Description = "Collect ten tickets";
        TypeOfItemUnlocked = typeof(GoldenTicket);
    }
}

public class SecretKeeper : Achievement
{
    public SecretKeeper()
    {
        Name = "Secret Keeper";
        Description = "Open the box that should stay shut";
        IsDescriptionHidden = true;
        TypeOfItemUnlocked = typeof(MysteryBox);
    }
}

public class AdaCrown : Achievement
{
    public AdaCrown()
    {
        Name = "Ada's Crown";
        IsCrownReward = true;
        CrownRewardCharacter = new Ada();
        TypeOfItemUnlocked = typeof(CrownJewel);
    }
}

public class FineDining : Achievement
{
    public FineDining()
    {
        Name = "Fine Dining";
        Description = "Eat a meal with a spoon";
        TypeOfItemUnlocked = typeof(SilverSpoon);
    }
}

public class Ada : Character
{
    public override string GetName() => "Ada";
    public override Item GetCharacterItem() => new AdaPin();
}

public class Boris : Character
{
    public override string GetName() => "Boris";
    public override Item GetCharacterItem() => new BorisPin();
}

public class WetDennis : Character
{
    public override string GetName() => "Wet Dennis";
    public override Item GetCharacterItem() => new DennisPin();
}

public class SpeedRun : ChallengeRun
{
    public SpeedRun()
    {
        ChallengeName = "Speed";
    }
}
