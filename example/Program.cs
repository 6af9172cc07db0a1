// The example host: loads the plug-in as BepInEx does, plays a shop or a level of the game
// stand-in, and prints what a player would see on the charging station.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using TruckEnergyInShop;
using UnityEngine;
using Object = UnityEngine.Object;

internal static class Program
{
    private const string Usage = "usage: shop|level [--charge N] [--crystals N] [--buy N] [--client] [--segments N] [--energy-per-crystal N] [--max-crystals N]";

    /// <summary>
    /// The first argument must be shop or level. Every later argument must be --client or a listed
    /// option followed by an integer. Anything else prints the usage and returns 2.
    /// </summary>
    private static int Main(string[] args)
    {
        var options = new Dictionary<string, int>();
        bool client = false;
        bool shop = args.Length > 0 && args[0] == "shop";
        if (args.Length == 0 || (!shop && args[0] != "level")) return Fail();
        // A value option stores the number that follows it and skips past it through the i++ in
        // the index. An option given twice keeps its last value.
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--client") client = true;
            else if (new[] { "--charge", "--crystals", "--buy", "--segments", "--energy-per-crystal", "--max-crystals" }.Contains(args[i])
                && i + 1 < args.Length && int.TryParse(args[i + 1], out int n)) options[args[i++]] = n;
            else return Fail();
        }

        // BepInEx loads the plug-in once the game's assembly is loaded.
        Console.WriteLine("game assembly: " + typeof(ChargingStation).Assembly.GetName().Name);
        // In the stub engine, AddComponent runs Awake at once, so the settings are bound and the
        // patches installed before the station is built.
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        // The run: without --charge it has no charge stat, and the game's Start throws.
        int? charge = options.TryGetValue("--charge", out int value) ? value : null;
        // Without --crystals the count is 0, because GetValueOrDefault supplies it.
        ChargingStation station = StationScene.Build(shop, !client, charge, options.GetValueOrDefault("--crystals"), out ExtractionPoint exit);
        // These overrides are set before Settle's frames run.
        if (options.TryGetValue("--segments", out int segments)) station.chargeSegments = segments;
        if (options.TryGetValue("--energy-per-crystal", out int energy)) station.energyPerCrystal = energy;
        if (options.TryGetValue("--max-crystals", out int max)) station.maxCrystals = max;

        Settle();
        Print(station);
        // Each --buy imitates one purchase, either as seen by a client or as recorded by the host.
        for (int i = 0; i < options.GetValueOrDefault("--buy"); i++)
        {
            if (client)
            {
                // The crystal item is destroyed while the extraction point is Extracting. The
                // stub's Destroy calls OnDestroy during the call, so the patched OnDestroy sees
                // that state before it is reset to Idle.
                exit.currentState = ExtractionPoint.State.Extracting;
                Engine.Step();
                ItemAttributes crystal = new GameObject("Item Power Crystal").AddComponent<ItemAttributes>();
                crystal.item = new Item { itemType = ItemType.power_crystal };
                Object.Destroy(crystal.gameObject);
                exit.currentState = ExtractionPoint.State.Idle;
            }
            else
            {
                // The host's stats change as a purchase changes them. A missing charge total
                // counts as 0, so the first buy makes it 17.
                StatsManager.instance.runStats["chargingStationChargeTotal"] = StatsManager.instance.runStats.GetValueOrDefault("chargingStationChargeTotal") + 17;
                StatsManager.instance.itemsPurchased["Item Power Crystal"]++;
            }
            Settle();
            Print(station);
        }
        return 0;
    }

    private static int Fail()
    {
        Console.WriteLine(Usage);
        return 2;
    }

    // three seconds of frames: every animation of the bar ends within two
    private static void Settle()
    {
        // 150 frames of 0.02 s make three seconds.
        for (int i = 0; i < 150; i++) Engine.Step();
    }

    // the bar's fill, the overlay, the count and the marks, as fractions of the bar's full length
    private static void Print(ChargingStation station)
    {
        Transform bar = station.transform.Find("Charge");
        float full = 1.2f;
        // Prints "hidden" when the bar object is inactive. Otherwise it prints the scale divided
        // by the full length, so a scale of 0.72 prints 0.60.
        string line = "bar " + (bar.gameObject.activeSelf ? (bar.localScale.x / full).ToString("0.00") : "hidden");

        Transform fresh = station.transform.Find("TruckEnergyInShop New Crystals");
        if (fresh != null && fresh.gameObject.activeSelf)
        {
            // The overlay's start is its x offset from the bar divided by the full length, and its
            // end adds its own scale. An offset of 0.36 and a scale of 0.36 print "new
            // 0.30..0.60".
            float from = (fresh.localPosition.x - bar.localPosition.x) / full;
            line += $" | new {from:0.00}..{from + fresh.localScale.x / full:0.00} {fresh.GetComponent<MeshRenderer>().sharedMaterial.color}";
        }

        Transform marks = station.transform.Find("TruckEnergyInShop Marks");
        // Only active texts are searched, and missing marks give null through the ?. operator, so
        // the line reads "count none".
        TextMeshPro count = marks?.GetComponentsInChildren<TextMeshPro>(false).FirstOrDefault();
        line += " | count " + (count != null ? "\"" + count.text + "\"" : "none");
        if (marks == null || !marks.gameObject.activeSelf)
        {
            Console.WriteLine(line + " | marks none");
            return;
        }
        MeshFilter[] shapes = marks.GetComponentsInChildren<MeshFilter>(false);
        // Shapes whose mesh name ends in "Line" count as lines, and all the rest count as arrows.
        int lines = shapes.Count(m => m.sharedMesh.name.EndsWith("Line")), arrows = shapes.Length - lines;
        // Distinct works on the formatted strings, so a line and two arrows at the same place
        // print 0.30 once.
        string at = string.Join(", ", shapes.Select(m => (m.transform.localPosition.x / full).ToString("0.00")).Distinct());
        // Measures from the bar's right end in world space to the marks' point at the same local
        // x, then prints the distance in centimetres by multiplying by 100.
        float front = Vector3.Distance(bar.position + bar.right * full / 2, marks.TransformPoint(new Vector3(full / 2, 0, 0)));
        Console.WriteLine(line + $" | marks {lines} lines, {arrows} arrows at [{at}], {front * 100:0.0} cm in front");
    }
}
