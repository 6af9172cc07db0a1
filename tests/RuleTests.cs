using System.Linq;
using System.Reflection;
using TruckEnergyInShop;
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests : Run
{
    // Limits snapped to 2 segments fall on 0.5 twice; snapped to 1 onto the ends of the bar.
    [Theory]
    [InlineData(2, new[] { 0.5f })]
    [InlineData(1, new float[0])]
    public void Marks_OnlyInsideTheBarAndWithoutRepeats(int segments, float[] places)
    {
        Start(shop: false, charge: 40, setup: s => s.chargeSegments = segments);
        Assert.Equal(places, Places);
    }

    // The count needs the fewest crystals whose limit reaches the charge; orange at full; none
    // without a limit.
    [Theory]
    [InlineData(false, 30, 3, "1/3 crystals")]
    [InlineData(false, 100, 3, "<color=#FF8C00>3/3 crystals</color>")]
    [InlineData(true, 100, 3, "<color=#FF8C00>3/3 crystals</color>")]
    [InlineData(false, 40, 0, null)]
    public void Count_BelowFullAtFullAndWithoutLimit(bool shop, int charge, int maxCrystals, string count)
    {
        Start(shop, charge, crystals: 3, setup: s => s.maxCrystals = maxCrystals);
        Assert.Equal(count, CountShown);
    }

    // Counted only on a client, only for power crystals, only within 3 s of the extraction.
    [Theory]
    [InlineData(true, ItemType.power_crystal, 0f)]
    [InlineData(false, ItemType.other, 0f)]
    [InlineData(false, ItemType.power_crystal, 3.5f)]
    public void Purchase_NotCounted(bool host, ItemType type, float afterExtraction)
    {
        Start(shop: true, charge: 40, crystals: 1, host: host);
        Destroy(type, afterExtraction);
        Assert.DoesNotContain("Power Crystal bought", Log);
        Assert.Equal(0.3f, Fill);
    }

    // 90 + 17 is capped by the limit of the crystal owned and the one bought: 60.
    [Fact]
    public void Purchase_CappedByTheLimitOfOwnedAndBoughtCrystals()
    {
        Start(shop: true, charge: 90, crystals: 1, host: false);
        Destroy(ItemType.power_crystal);
        Assert.Contains("truck energy in the next level 60 %", Log);
        Assert.Equal(0.3f, Overlay.localScale.x / 1.2f, 3);
    }

    // A full bar does not rise: the overlay stays hidden and the bar keeps its fill.
    [Fact]
    public void Overlay_HiddenWhenTheFillDoesNotRiseAboveTheEntry()
    {
        Start(shop: true, charge: 100, crystals: 3, host: false);
        Destroy(ItemType.power_crystal);
        Assert.False(Overlay.gameObject.activeSelf);
        Assert.Equal(1f, Fill);
    }

    [Fact]
    public void SecondStart_ReusesTheShopBar()
    {
        Start(shop: true, charge: 40, crystals: 1);
        typeof(ChargingStation).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Station, null);
        Assert.Single(Station.GetComponentsInChildren<ShopChargeBar>(true));
    }

    [Fact]
    public void Settings_RebuildTheMarksWithoutStacking()
    {
        Start(shop: true, charge: 40, crystals: 1);
        float textScale = Count.transform.localScale.x;
        Plugin.Style.Value = MarkStyle.Arrows;
        Plugin.Size.Value = 200;
        Plugin.TextSize.Value = 200;
        Engine.Step();
        Assert.Equal(new[] { "Arrow", "Arrow", "Arrow", "Arrow" }, Shapes);
        Assert.Equal(2f * textScale, Count.transform.localScale.x, 5);
        Plugin.ShowCount.Value = false;
        Engine.Step();
        Assert.Null(CountShown);
    }

    // Without a grille the marks rest at half the bar's depth plus 0.6 of its height.
    [Fact]
    public void View_WithoutGrille_MarksKeepTheDefaultDistance()
    {
        Start(shop: true, charge: 40, crystals: 1, setup: s => Object.Destroy(s.transform.Find("Grille").gameObject));
        Assert.DoesNotContain("grill is", Log);
        Assert.Equal(0.058f, Front, 3);
    }

    // A bar with no renderer gets neither marks nor overlay, with warnings, and still fills.
    [Fact]
    public void BarWithoutRenderer_WarnsAndStillFills()
    {
        Start(shop: true, charge: 40, crystals: 1, setup: s => Object.Destroy(s.transform.Find("Charge").GetComponent<MeshRenderer>()));
        Assert.Contains("Charge bar has no renderer", Log);
        Assert.Contains("Charge bar has no mesh", Log);
        Assert.Null(Marks);
        Assert.Equal(0.3f, Fill);
    }
}
