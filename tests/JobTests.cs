/*
 * Checks each job of the plug-in end to end through the Run base class. Each test starts a shop or
 * level scene with a given charge and crystal count, steps frames, and reads the bar's fill, the
 * overlay, the marks and the count as fractions of the bar length, together with the log.
 * Harmony's patch info confirms what loading installed.
 */
using System.Linq;
using HarmonyLib;
using TruckEnergyInShop;
using UnityEngine;
using Xunit;

// One test a job of the plug-in, each from the start as the example host runs it.
public class JobTests : Run
{
    [Fact]
    public void Load_PatchesStartAndItemDestroyWithoutWarning()
    {
        Assert.DoesNotContain("[Warning", LoadLog);
        // Start must carry exactly one prefix and one finalizer, so installing the patches twice
        // would fail this test.
        Patches start = Harmony.GetPatchInfo(AccessTools.Method(typeof(ChargingStation), "Start"));
        Assert.Single(start.Prefixes);
        Assert.Single(start.Finalizers);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemAttributes), "OnDestroy")).Prefixes);
    }

    [Fact]
    public void ShopBar_ShowsChargeCappedByTheCrystalLimit()
    {
        // 2 crystals at 10 energy and 3 at most: 2 * 10 / 3 = 6 in whole numbers, times 10
        Start(shop: true, charge: 100, crystals: 2);
        Assert.Contains("Truck energy in the shop: 60 % (2 crystals)", Log);
        Assert.True(Bar.gameObject.activeSelf);
        Assert.Equal(0.6f, Fill);
    }

    [Fact]
    public void Marks_StandAtEachCrystalLimitWithTheCount()
    {
        Start(shop: true, charge: 40, crystals: 1);
        // 0.3 and 0.6 are the caps for one and two crystals, by the rounding worked out above: 1 *
        // 10 / 3 = 3, times 10 gives 30 %. Two lines and four arrows mean each mark has one line
        // and two arrows.
        Assert.Equal(new[] { 0.3f, 0.6f }, Places);
        Assert.Equal(2, Shapes.Count(s => s == "Line"));
        Assert.Equal(4, Shapes.Count(s => s == "Arrow"));
        Assert.Equal("1/3 crystals", CountShown);
    }

    [Fact]
    public void HostPurchase_AnimatesTheBarToTheNewValue()
    {
        Start(shop: true, charge: 40, crystals: 1);
        // The host's stats move as after a purchase: the charge goes from 40 to 57 and a second
        // crystal is counted, so the fill should rise from 0.3 to 0.6.
        StatsManager.instance.runStats["chargingStationChargeTotal"] = 57;
        StatsManager.instance.itemsPurchased["Item Power Crystal"] = 2;
        Play(0.2f);
        // 0.2 s in, the bar must lie strictly between the old fill and the new one.
        Assert.InRange(Fill, 0.31f, 0.59f);
        Play(2);
        Assert.Equal(0.6f, Fill);
        Assert.False(Overlay.gameObject.activeSelf);
    }

    [Fact]
    public void ClientPurchase_AddsACrystalShownInTheOverlay()
    {
        Start(shop: true, charge: 40, crystals: 1, host: false);
        // A client learns of the purchase only through the crystal's destruction. The bar keeps
        // 0.3, and the overlay spans 0.3 to 0.6, which is the second crystal's share.
        Destroy(ItemType.power_crystal);
        Assert.Contains("Power Crystal bought: truck energy in the next level 57 %", Log);
        Assert.Equal(0.3f, Fill);
        Assert.True(Overlay.gameObject.activeSelf);
        Assert.Equal(0.3f, (Overlay.localPosition.x - Bar.localPosition.x) / 1.2f, 3);
        Assert.Equal(0.3f, Overlay.localScale.x / 1.2f, 3);
        Assert.Equal(Plugin.ColorOf(Plugin.NewColor.Value), Overlay.GetComponent<MeshRenderer>().sharedMaterial.color);
        Assert.Equal("2/3 crystals", CountShown);
    }

    [Fact]
    public void Level_MarksAndCountFromChargeTotal_HiddenByShowOutside()
    {
        Start(shop: false, charge: 40);
        // Outside the shop the fill is the charge of 40 % itself, not a crystal cap.
        Assert.Equal(0.4f, Fill);
        Assert.Equal(new[] { 0.3f, 0.6f }, Places);
        Assert.Equal("2/3 crystals", CountShown);
        Plugin.ShowOutside.Value = false;
        // One frame is enough for a change of the setting to hide or show the marks.
        Engine.Step();
        Assert.False(Marks.gameObject.activeSelf);
        Plugin.ShowOutside.Value = true;
        Engine.Step();
        Assert.True(Marks.gameObject.activeSelf);
    }

    [Fact]
    public void View_MarksRestBeyondTheGrille_CountTurnsToTheCamera()
    {
        Start(shop: true, charge: 40, crystals: 1);
        Assert.Contains("grill is 3.5 cm in front of the bar", Log);
        // 4.5 cm puts the marks 1 cm beyond the grille's 3.5 cm.
        Assert.Equal(0.045f, Front, 3);
        Assert.Equal(1f, Vector3.Dot(Count.transform.forward, Marks.forward), 3);

        // Once the camera has moved, the count turns round (a dot product of -1), while the marks
        // stay on the front side of the bar.
        Camera.main.transform.localPosition = new Vector3(0, 1.2f, 1.5f);
        Engine.Step();
        Assert.Equal(-1f, Vector3.Dot(Count.transform.forward, Marks.forward), 3);
        Assert.True(Vector3.Dot(Marks.position - Bar.position, Marks.forward) > 0);
    }

    [Fact]
    public void StartFailure_RestoresTheBarAndPassesTheExceptionOn()
    {
        // With no charge stat the station's Start throws, and the log carries the exception. The
        // bar must still exist afterwards, and no ShopChargeBar may be left on the station.
        Start(shop: true, charge: null);
        Assert.Contains("KeyNotFoundException: The given key 'chargingStationChargeTotal'", Log);
        Assert.NotNull(Bar);
        Assert.Empty(Station.GetComponentsInChildren<ShopChargeBar>(true));
    }
}
