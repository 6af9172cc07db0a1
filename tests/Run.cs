using System;
using System.IO;
using System.Linq;
using TMPro;
using TruckEnergyInShop;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The Harmony patches and the engine's objects are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A run of the game stand-in with the plug-in loaded as the example host loads it: once for
// all tests. Each test lays out its own station and leaves nothing behind.
public abstract class Run : IDisposable
{
    protected static readonly string LoadLog;
    private static readonly GameObject Loader;
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _log = new StringWriter();
    protected ChargingStation Station;
    protected ExtractionPoint Exit;

    static Run()
    {
        // BepInEx loads the plug-in once the game's assembly is loaded.
        GC.KeepAlive(typeof(ChargingStation).Assembly);
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Loader = new GameObject("BepInEx_Manager");
        Loader.AddComponent<Plugin>();
        Console.SetOut(console);
        LoadLog = log.ToString();
    }

    protected Run() { Console.SetOut(_log); }

    protected string Log => _log.ToString();

    // Lays out a station; without a charge the run has no charge stat. Plays three seconds.
    protected void Start(bool shop, int? charge, int crystals = 0, bool host = true, Action<ChargingStation> setup = null)
    {
        Station = StationScene.Build(shop, host, charge, crystals, out Exit);
        setup?.Invoke(Station);
        Play(3);
    }

    protected static void Play(float seconds)
    {
        for (float t = 0; t < seconds; t += Time.deltaTime) Engine.Step();
    }

    // The shop's extraction point extracts for a frame; an item is destroyed that many seconds later.
    protected void Destroy(ItemType type, float afterExtraction = 0)
    {
        Exit.currentState = ExtractionPoint.State.Extracting;
        Engine.Step();
        Exit.currentState = ExtractionPoint.State.Idle;
        Play(afterExtraction);
        ItemAttributes item = new GameObject("Item").AddComponent<ItemAttributes>();
        item.item = new Item { itemType = type };
        Object.Destroy(item.gameObject);
        Play(3);
    }

    protected Transform Bar => Station.transform.Find("Charge");
    protected float Fill => (float) Math.Round(Bar.localScale.x / 1.2f, 3);
    protected Transform Overlay => Station.transform.Find("TruckEnergyInShop New Crystals");
    protected Transform Marks => Station.transform.Find("TruckEnergyInShop Marks");
    protected TextMeshPro Count => Marks.GetComponentsInChildren<TextMeshPro>(true).SingleOrDefault();
    protected string CountShown => Count != null && Count.gameObject.activeSelf ? Count.text : null;

    // the mesh names of the marks and their places along the bar
    protected string[] Shapes => Marks.GetComponentsInChildren<MeshFilter>(true).Select(m => m.sharedMesh.name.Split(' ').Last()).ToArray();
    protected float[] Places => Marks.GetComponentsInChildren<MeshFilter>(true).Select(m => (float) Math.Round(m.transform.localPosition.x / 1.2f, 3)).Distinct().ToArray();

    // how far the marks' middle rests in front of the bar's middle
    protected float Front => Vector3.Distance(Bar.position + Bar.right * 0.6f, Marks.TransformPoint(new Vector3(0.6f, 0, 0)));

    public void Dispose()
    {
        foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            if (t.parent == null && t != Loader.transform) Object.Destroy(t.gameObject);
        Plugin.Style.Value = MarkStyle.Both;
        Plugin.Size.Value = Plugin.TextSize.Value = 100;
        Plugin.ShowCount.Value = Plugin.ShowOutside.Value = true;
        Console.SetOut(_console);
    }
}
