using System;
using HarmonyLib;
using UnityEngine;

namespace TruckEnergyInShop
{
    // Patches ChargingStation.Start. In the shop a prefix renames the "Charge"
    // child so the game's own code does not find it, and a finalizer restores
    // the name once Start has run, even when Start threw. If Start completed,
    // ShopChargeBar takes over the bar; outside the shop LevelChargeMarks is
    // attached instead. A prefix on ItemAttributes.OnDestroy counts power
    // crystals bought while the player is not the host.

    internal static class ChargeBar
    {
        private const string BarName = "Charge";
        private const string HiddenName = "Charge (TruckEnergyInShop)";
        /// <summary>
        /// Carries the renamed bar from the prefix to the finalizer of the same Start call. Both
        /// methods reset it, so a value never outlives that call.
        /// </summary>
        private static Transform _hidden;
        
        internal static void Install(Harmony harmony)
        {
            var start = AccessTools.Method(Game.StationType, "Start");
            if (start == null)
            {
                Plugin.Log.LogWarning("ChargingStation.Start not found (game update?) - the mod does nothing.");
                return;
            }

            try
            {
                // The two nulls skip postfix and transpiler. A finalizer runs even when Start
                // throws, so the bar's name is restored either way.
                harmony.Patch(start, new HarmonyMethod(typeof(ChargeBar), "StartPrefix"), null, null, new HarmonyMethod(typeof(ChargeBar), "StartFinalizer"));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Could not patch ChargingStation.Start: " + ex.Message);
                return;
            }
            
            // Without the fields behind CanCountPurchases this prefix could never count anything,
            // so it is not installed.
            if (!Game.CanCountPurchases) return;
            var destroy = Game.ItemAttributesType != null ? AccessTools.Method(Game.ItemAttributesType, "OnDestroy") : null;
            if (destroy == null)
            {
                Plugin.Log.LogWarning("ItemAttributes.OnDestroy not found (game update?) - crystals bought as non-host are not counted.");
                return;
            }

            try
            {
                harmony.Patch(destroy, new HarmonyMethod(typeof(ChargeBar), "ItemDestroyPrefix"), null);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Could not patch ItemAttributes.OnDestroy: " + ex.Message);
            }
        }
        
        // Fires before the game's Start; in the shop the bar is renamed here
        // so that Start does not find it.

        private static void StartPrefix(MonoBehaviour __instance) 
        {
            // Cleared first, so this call's finalizer never restores a bar hidden for an earlier
            // station.
            _hidden = null;
            try
            {
                if (__instance == null || !Game.InShop()) return;
                Transform bar = __instance.transform.Find(BarName);
                if (bar == null) { Plugin.Log.LogWarning("Charge bar not found (game update?)."); return; }
            
                bar.name = HiddenName;
                _hidden = bar;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Keeping the charge bar failed: " + ex.Message);
            }
        } 

        private static Exception StartFinalizer(MonoBehaviour __instance, Exception __exception) 
        {
            Transform bar = _hidden;
            // Cleared before the try, so a failure below cannot leave it set.
            _hidden = null;
            try
            {
                if (bar != null)
                {
                    bar.name = BarName;
                    // Only a Start that completed gets the shop bar. After an exception only the
                    // name is restored.
                    if (__exception == null && __instance != null) ShopChargeBar.Attach(__instance, bar);
                }
                else if (__exception == null && __instance != null && !Game.InShop()) LevelChargeMarks.Attach(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Showing the charge bar failed: " + ex.Message);
            }
            // Returning the exception passes Start's failure on unchanged. Returning null would
            // swallow it.
            return __exception;
        } 
        
        // Fires before the game destroys an item's ItemAttributes object.
        // Shortly after a shop extraction on a non-host client, a destroyed
        // power crystal is counted as bought.

        private static void ItemDestroyPrefix(MonoBehaviour __instance) 
        {
            ShopChargeBar bar = ShopChargeBar.Current;
            // This runs for every destroyed item, so the cheap checks come before any reflection.
            if (bar == null || !bar.CountsPurchases) return; 
            // Exceptions are swallowed here because one thrown from a prefix would keep the game's
            // OnDestroy from running.
            try
            {
                if (Game.IsPowerCrystal(__instance)) bar.CrystalBought();
            }
            catch {}
        } 
    }
}
