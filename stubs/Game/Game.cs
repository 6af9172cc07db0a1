// Stand-in for the game: the classes and members that the plug-in reaches by reflection, doing
// what the plug-in expects of them, and a helper that lays out a charging station as the game's
// scene would.
using System.Collections.Generic;
using UnityEngine;

public class ChargingStation : MonoBehaviour
{
    public Transform chargeBar;
    public Vector3 chargeBarMaxScale;
    public int chargeSegments = 10;
    public AnimationCurve chargeCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public int energyPerCrystal = 10;
    public int maxCrystals = 3;
    public int chargeTotal;

    // Finds the bar, takes the run's charge (throws when the run has none), and shows it on the
    // bar outside the shop; in the shop the bar is hidden.
    private void Start()
    {
        chargeBar = transform.Find("Charge");
        if (chargeBar != null) chargeBarMaxScale = chargeBar.localScale;
        chargeTotal = StatsManager.instance.runStats["chargingStationChargeTotal"];
        if (chargeBar == null) return;
        if (SemiFunc.RunIsShop())
        {
            chargeBar.gameObject.SetActive(false);
            return;
        }
        float fill = Mathf.Clamp01(chargeTotal / 100f);
        if (chargeSegments > 0) fill = Mathf.RoundToInt(fill * chargeSegments) / (float) chargeSegments;
        chargeBar.localScale = new Vector3(fill * chargeBarMaxScale.x, chargeBarMaxScale.y, chargeBarMaxScale.z);
    }
}

public static class SemiFunc
{
    // the stand-in's run: set by the host
    public static bool Shop;
    public static bool Host = true;

    public static bool RunIsShop() => Shop;
    public static bool IsMasterClientOrSingleplayer() => Host;

    public static int StatGetItemsPurchased(string itemName) =>
        StatsManager.instance.itemsPurchased.TryGetValue(itemName, out int n) ? n : 0;
}

public class StatsManager
{
    public static StatsManager instance;
    public Dictionary<string, int> runStats = new Dictionary<string, int>();
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
}

public class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Extracting }

    public State currentState;
    public bool isShop;
}

public enum ItemType { power_crystal, other }

public class Item : Object
{
    public ItemType itemType;
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;

    private void OnDestroy()
    {
    }
}

// Not the game's: the scene around a charging station.
public static class StationScene
{
    // The run, and in it a station with its "Charge" bar (a box running from its origin along +X,
    // 1.2 long), a grille with a mesh collider 3.5 cm in front of the bar, a camera 1.5 m in front
    // of that, and the extraction point. Without a charge the run has no charge stat.
    public static ChargingStation Build(bool shop, bool host, int? charge, int crystals, out ExtractionPoint exit)
    {
        SemiFunc.Shop = shop;
        SemiFunc.Host = host;
        StatsManager.instance = new StatsManager();
        if (charge.HasValue) StatsManager.instance.runStats["chargingStationChargeTotal"] = charge.Value;
        StatsManager.instance.itemsPurchased["Item Power Crystal"] = crystals;

        Mesh box = new Mesh { name = "Box", vertices = new[] { new Vector3(0, -0.5f, -0.5f), new Vector3(1, 0.5f, 0.5f) } };
        box.RecalculateBounds();
        ChargingStation station = new GameObject("Charging Station").AddComponent<ChargingStation>();
        station.transform.localPosition = new Vector3(0, 1, 0);

        Transform bar = Child(station, "Charge", new Vector3(-0.6f, 0, 0), new Vector3(1.2f, 0.08f, 0.02f));
        bar.gameObject.AddComponent<MeshFilter>().sharedMesh = box;
        bar.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        Child(station, "Grille", new Vector3(-0.7f, 0, -0.0325f), new Vector3(1.4f, 0.2f, 0.005f))
            .gameObject.AddComponent<MeshCollider>().sharedMesh = box;

        GameObject camera = new GameObject("Main Camera");
        camera.transform.localPosition = new Vector3(0, 1.2f, -1.5f);
        camera.AddComponent<Camera>();
        exit = new GameObject("Extraction Point").AddComponent<ExtractionPoint>();
        exit.isShop = shop;
        return station;
    }

    private static Transform Child(ChargingStation station, string name, Vector3 position, Vector3 scale)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(station.transform, false);
        t.localPosition = position;
        t.localScale = scale;
        return t;
    }
}
