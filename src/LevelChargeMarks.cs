/*
 * Attached to the charging station outside the shop. It reads the station's own bar, crystal
 * settings and current charge, and draws crystal limit marks plus an optional crystals label
 * through CrystalMarks. Nothing is built until the first Update with the outside setting on. Make
 * then creates the marks once, Update keeps visibility and label in step with the config, and
 * LateUpdate refreshes their view. After any error the component is marked failed and stays idle.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TruckEnergyInShop
{
    // Shows the crystal limit marks on the charging station bar outside the
    // shop, built lazily once the station's bar is known.

    internal class LevelChargeMarks : MonoBehaviour
    {
        private MonoBehaviour _station;
        private Transform _bar;
        private Vector3 _maxScale;
        private int _segments;
        private int _energyPerCrystal, _maxCrystals;
        private CrystalMarks _marks;
        private bool _failed;

        /// <summary>
        /// An existing component is reused, so running Start again on the same station only rebinds
        /// it instead of adding a second one.
        /// </summary>
        internal static void Attach(MonoBehaviour station)
        {
            var comp = station.gameObject.GetComponent<LevelChargeMarks>();
            if (comp == null) comp = station.gameObject.AddComponent<LevelChargeMarks>();
            comp._station = station;
        }

        private void Update()
        {
            if (_failed || _station == null) return;
            // Turning the setting off only hides marks already built; turning it back on shows
            // them again without rebuilding.
            if (!Plugin.ShowOutside.Value) { _marks?.SetVisible(false); return; }
            try
            {
                if (_marks == null && !Make()) return;
                _marks.SetVisible(true);
                int charge = ReadInt(Game.StationChargeTotal, -1);
                // The label is dropped when the count is off or chargeTotal could not be read
                // (-1).
                _marks.ApplyConfig(Plugin.ShowCount.Value && charge >= 0 ? Label(charge) : null);
            }
            catch (Exception ex)
            {
                Fail("Crystal marks outside the shop failed: " + ex.Message);
            }
        }

        private void LateUpdate()
        {
            // Skipped while the setting is off, so hidden marks are not refreshed.
            if (_failed || _marks == null || !Plugin.ShowOutside.Value) return;
            try { _marks.UpdateView(); }
            catch (Exception ex) { Fail("Crystal marks outside the shop failed: " + ex.Message); }
        }

        // The marks are laid out against the full bar, so it is scaled to its
        // maximum while they are built.
        private bool Make()
        {
            _bar = Game.StationBar?.GetValue(_station) as Transform;
            if (_bar == null || Game.StationChargeTotal == null)
            {
                Fail("Charge bar not found (game update?) - nothing is shown outside the shop.");
                return false;
            }

            // A zero or unreadable maximum scale falls back to the bar's current scale.
            _maxScale = Game.StationBarMaxScale?.GetValue(_station) is Vector3 max && max.sqrMagnitude > 0f ? max : _bar.localScale;
            _segments = ReadInt(Game.StationSegments, 0);
            _energyPerCrystal = ReadInt(Game.StationEnergyPerCrystal, 0);
            _maxCrystals = ReadInt(Game.StationMaxCrystals, 0);

            Vector3 current = _bar.localScale;
            _bar.localScale = _maxScale;
            // The finally restores the real scale even when Create throws.
            try { _marks = CrystalMarks.Create(_station.transform, _bar, _segments, Borders()); }
            finally { _bar.localScale = current; }

            // A null result from Create is final: _failed stops every later attempt, without a
            // warning.
            if (_marks == null) { _failed = true; return false; }
            Plugin.Log.LogInfo("Crystal marks shown outside the shop.");
            return true;
        }

        private void Fail(string message)
        {
            // Failure is permanent for this component: Update and LateUpdate return early from now
            // on.
            _failed = true;
            Plugin.Log.LogWarning(message);
            _marks?.Destroy();
            _marks = null;
        }

        private int ReadInt(FieldInfo field, int fallback)
        {
            try { return field != null && field.GetValue(_station) is int v ? v : fallback; }
            catch { return fallback; }
        }

        private bool HasLimit { get { return _energyPerCrystal > 0 && _maxCrystals > 0; } }

        /// <summary>
        /// The first division is integer division: with energyPerCrystal 10 and maxCrystals 4,
        /// Limit(1) is 10 / 4 = 2, then 2 * 10 = 20.
        /// </summary>
        private int Limit(int crystals) { return Mathf.RoundToInt(crystals * _energyPerCrystal / _maxCrystals * (float) _energyPerCrystal); }

        private float Fill(int value)
        {
            float fill = value / 100f;
            // Snaps to the bar's steps: with 10 segments, 37 gives 3.7, which rounds to 4, so the
            // fill is 0.4.
            if (_segments > 0) fill = Mathf.RoundToInt(fill * _segments) / (float) _segments;
            return Mathf.Clamp01(fill);
        }

        private int CrystalsFor(int energy)
        {
            if (!HasLimit) return -1;
            // Returns the first count whose limit reaches the energy, or -1 if no count up to 100
            // does.
            for (int n = 0; n <= 100; n++) if (Limit(n) >= energy) return n;
            return -1;
        }

        private List<float> Borders()
        {
            var fills = new List<float>();
            if (!HasLimit) return fills;
            for (int n = 1; n <= 100; n++)
            {
                int limit = Limit(n);
                // A limit at or above a full bar ends the list, and fills snapped to 0 or 1 are
                // skipped, so every mark lies strictly inside the bar.
                if (limit >= 100) break;
                float fill = Fill(limit);
                if (fill <= 0f || fill >= 1f) continue;

                // Neighbouring limits can snap to the same step; only the first of them is kept.
                if (fills.Count == 0 || !Mathf.Approximately(fills[fills.Count - 1], fill)) fills.Add(fill);
            }
            return fills;
        }

        private string Label(int energy)
        {
            int now = CrystalsFor(Mathf.Clamp(energy, 0, 100)), full = CrystalsFor(100);
            if (now < 0 || full <= 0) return null;

            // Below the full count it reads like 3/5 crystals; at or above it, the full count is
            // shown in orange.
            return now < full ? now + "/" + full + " crystals" : "<color=#FF8C00>" + full + "/" + full + " crystals</color>";
        }

        private void OnDestroy()
        {
            _marks?.Destroy();
            _marks = null;
        }
    }
}
