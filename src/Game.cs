/*
 * Resolves the game's types, fields and static methods by name through reflection in Init, then
 * wraps each use in a small accessor that returns a neutral value instead of throwing. The
 * accessors only work after Init has run. Members Init cannot do without make it return false. Any
 * other missing member only switches a feature off, and Init logs a warning for it. The patches
 * and both bar components read station fields through the public FieldInfo values. Run stats,
 * purchase counts, host and shop state, and the extraction and crystal checks go through the
 * accessors below.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace TruckEnergyInShop
{
    // --- game access ---------------------------------------------------------

    internal static class Game
    {
        /// <summary>
        /// Public and non-public members are both searched, so the game's fields are found whatever
        /// their visibility.
        /// </summary>
        private const BindingFlags AllInst = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        private const BindingFlags AllStatic = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        /// <summary>
        /// Key looked up in the run stats dictionary by RunCharge.
        /// </summary>
        private const string ChargeStat = "chargingStationChargeTotal";
        /// <summary>
        /// Item name handed to the game's purchase counter by PowerCrystals.
        /// </summary>
        private const string CrystalItem = "Item Power Crystal";

        /// <summary>
        /// Null when the game has no such type; the patch code and WatchExtraction check
        /// ItemAttributesType and ExtractionPointType before use.
        /// </summary>
        internal static Type StationType, ExtractionPointType, ItemAttributesType;
        /// <summary>
        /// Each may stay null after Init; readers check for null or read inside try blocks and fall
        /// back to defaults.
        /// </summary>
        internal static FieldInfo StationBar, StationBarMaxScale, StationSegments, StationCurve;
        internal static FieldInfo StationEnergyPerCrystal, StationMaxCrystals, StationChargeTotal;
        /// <summary>
        /// Null when the purchase counter has a different signature, which makes PowerCrystals
        /// return -1.
        /// </summary>
        private static Func<string, int> _itemsPurchased;
        private static FieldInfo _epState, _epIsShop, _itemField, _itemTypeField;
        /// <summary>
        /// True only when all four fields needed to watch shop extraction and recognise crystals
        /// were found; it gates both the OnDestroy patch and extraction watching.
        /// </summary>
        internal static bool CanCountPurchases;

        private static FieldInfo _statsInstance, _runStats;
        private static Func<bool> _runIsShop, _isHost;  // compiled delegates: called every frame

        /// <summary>
        /// Returns false only when ChargingStation, SemiFunc, StatsManager, the stats instance and
        /// runStats fields, or the shop and host methods are missing; every later gap only logs a
        /// warning and Init still returns true.
        /// </summary>
        internal static bool Init()
        {
            StationType = 
                AccessTools.TypeByName("ChargingStation");

            ExtractionPointType = 
                AccessTools.TypeByName("ExtractionPoint");    

            ItemAttributesType =
                AccessTools.TypeByName("ItemAttributes");

            Type semifunc = AccessTools.TypeByName("SemiFunc");
            Type statsmanager = AccessTools.TypeByName("StatsManager");

            Type itemType = 
                AccessTools.TypeByName("Item");

            if (StationType == null || semifunc == null || statsmanager == null)
            { Plugin.Log.LogWarning("ChargingStation / SemiFunc / StatsManager not found (game update?)."); return false; }

            StationBar = StationType.GetField("chargeBar", AllInst);

            StationBarMaxScale = StationType.GetField("chargeBarMaxScale", AllInst);

            StationSegments = StationType.GetField("chargeSegments", AllInst);

            StationCurve = StationType.GetField("chargeCurve", AllInst);
            
            _statsInstance = statsmanager.GetField("instance", AllStatic);
       
            _runStats = statsmanager.GetField("runStats", AllInst);

            _runIsShop = StaticBool(semifunc, "RunIsShop");
       
            _isHost = StaticBool(semifunc, "IsMasterClientOrSingleplayer");

            if (_statsInstance == null || _runStats == null || _runIsShop == null || _isHost == null)
            { Plugin.Log.LogWarning("StatsManager.runStats / SemiFunc.RunIsShop / SemiFunc.IsMasterClientOrSingleplayer not found (game update?)."); return false; }

            if (StationSegments == null || StationCurve == null)
                Plugin.Log.LogWarning("ChargingStation.chargeSegments / chargeCurve not found (game update?) - the bar is shown without steps and animation.");
            
            StationEnergyPerCrystal = StationType.GetField("energyPerCrystal", AllInst);

            StationMaxCrystals = StationType.GetField("maxCrystals", AllInst);

            StationChargeTotal = StationType.GetField("chargeTotal", AllInst);

            if (StationChargeTotal == null)
                Plugin.Log.LogWarning("ChargingStation.chargeTotal not found (game update?) - nothing is shown outside the shop.");
            
            // The counter is bound only if it is static, takes a string and returns int, so the
            // delegate cast matches; a binding failure leaves it null.
            MethodInfo statGetItemsPurchased = AccessTools.Method(semifunc, "StatGetItemsPurchased", new[] { typeof(string) });
            if (statGetItemsPurchased != null && statGetItemsPurchased.IsStatic && statGetItemsPurchased.ReturnType == typeof(int))
                try { _itemsPurchased = (Func<string, int>) Delegate.CreateDelegate(typeof(Func<string, int>), statGetItemsPurchased); }
                catch { _itemsPurchased = null; }
            
            if (StationEnergyPerCrystal == null || StationMaxCrystals == null || _itemsPurchased == null)
                Plugin.Log.LogWarning("Crystal limit not found (game update?) - the energy is shown without the crystal limit.");

            _epState = ExtractionPointType?.GetField("currentState", AllInst);

            _epIsShop = ExtractionPointType?.GetField("isShop", AllInst);

            _itemField = ItemAttributesType?.GetField("item", AllInst);

            _itemTypeField = itemType?.GetField("itemType", AllInst);
            
            CanCountPurchases = _epState != null && _epIsShop != null && _itemField != null && _itemTypeField != null;
            if (!CanCountPurchases) Plugin.Log.LogWarning("ExtractionPoint / ItemAttributes fields not found (game update?) - crystals bought as non-host are not counted.");
            return true;
        }

        /// <summary>
        /// Binds a parameterless static bool method to a Func&lt;bool&gt;. It returns null if the
        /// method is absent, is an instance method, returns another type or cannot be bound. Direct
        /// delegates avoid reflection cost on these per-frame calls.
        /// </summary>
        private static Func<bool> StaticBool(Type type, string name)
        {
            var m = AccessTools.Method(type, name, Type.EmptyTypes);
            if (m == null || !m.IsStatic || m.ReturnType != typeof(bool)) return null;

            try { return (Func<bool>) Delegate.CreateDelegate(typeof(Func<bool>), m); }
            catch { return null; }
        }
       
        /// <summary>
        /// Any exception reads as not in the shop, so the Start prefix leaves the bar alone and the
        /// finalizer attaches LevelChargeMarks.
        /// </summary>
        internal static bool InShop()
        {
            try { return _runIsShop.Invoke(); }
            catch { return false; }
        }

        /// <summary>
        /// Failure counts as host, which keeps CountsPurchases false, so destroyed crystals are
        /// then not counted.
        /// </summary>
        internal static bool IsHost()
        {
            try { return _isHost.Invoke(); }
            catch { return true; }
        }

        // -1 while the current run's stats are absent
        internal static int RunCharge()
        {
            try
            {
                // StatsManager.instance is static, hence the null target; a null instance falls
                // through to -1.
                object stats = _statsInstance.GetValue(null);
                // The charge is returned only if runStats is a Dictionary<string, int> holding the
                // key; any other shape gives -1.
                if (stats != null && _runStats.GetValue(stats) is Dictionary<string, int> s && s.TryGetValue(ChargeStat, out int v)) return v;
            }
            catch {}
            return -1;
        }

        // -1 while the purchase counters are absent
        internal static int PowerCrystals()
        {
            if (_itemsPurchased == null) return -1;
            try { return _itemsPurchased(CrystalItem); }
            catch { return -1; }
        }

        internal static bool IsShopExtractionPoint(UnityEngine.Object ep)
        {
            // Only a boxed true counts; a missing field or a non-bool value gives false.
            try { return _epIsShop.GetValue(ep) is bool b && b; }
            catch { return false; }
        }

        internal static bool IsExtracting(UnityEngine.Object ep)
        {
            // The state is compared by its name, so the game's enum type is not needed.
            try { return _epState.GetValue(ep)?.ToString() == "Extracting"; }
            catch { return false; }
        }

        // The ItemAttributes of an item being destroyed.
        internal static bool IsPowerCrystal(UnityEngine.Object itemAttributes)
        {
            // Follows ItemAttributes.item to the item object and compares its itemType by name; a
            // null item, a missing field or any other type gives false.
            try { return _itemField.GetValue(itemAttributes) is UnityEngine.Object item && _itemTypeField.GetValue(item)?.ToString() == "power_crystal"; }
            catch { return false; }
        }
    }
}
