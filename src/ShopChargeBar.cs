/*
 * Attached by the Start finalizer to the station in the shop, it takes over the bar hidden from
 * the game's Start. The bar's width shows the energy the next level would start with: the run's
 * charge stat plus charge from crystals bought here, capped by the limit the crystal count allows.
 * Each Update reads the game's counters, watches the shop extraction points, retargets and
 * animates the bar, then refreshes the CrystalMarks and NewCrystalBar helpers. Current lets the
 * ItemAttributes.OnDestroy prefix call CrystalBought, which it does only while CountsPurchases
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TruckEnergyInShop
{
    // Drives the charging station bar in the shop: shows the energy the next
    // level starts with, animates changes and keeps the crystal marks up to date.

    internal class ShopChargeBar : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of Setup and cleared only by the instance it points to, so destroying an
        /// older station does not unset a newer one.
        /// </summary>
        internal static ShopChargeBar Current;
        private const int PerCrystal = 17;
        /// <summary>
        /// Seconds after the last extracting frame during which destroyed crystals still count.
        /// </summary>
        private const float ExtractWindow = 3f;

        private Transform _bar;
        private Vector3 _maxScale;
        private int _segments;
        private int _energyPerCrystal, _maxCrystals;
        private AnimationCurve _curve;
        private float _scale, _target, _curveTime;
        private int _shown;
        /// <summary>
        /// Compared in UpdateMarks to spot changes; the label can never be "-", so the first pass
        /// always calls SetLabel, which in turn forces SetTextSize.
        /// </summary>
        private int _usedSize = -1, _usedTextSize = -1;
        private MarkStyle _usedStyle;
        private string _shownLabel = "-";
        private readonly List<MonoBehaviour> _extractionPoints = new List<MonoBehaviour>();  // shop extraction points, found lazily
        /// <summary>
        /// Far in the past, so CountsPurchases stays false until an extraction is seen.
        /// </summary>
        private float _lastExtracting = -100f;
        private float _nextSearch;
        /// <summary>
        /// Last values read from the game, kept to spot changes; -1 means unreadable.
        /// </summary>
        private int _stat;
        private int _owned;  // Power Crystals owned now
        private int _bonusCharge;  // Charge % already added during this shop
        private int _bonusCrystals;  // crystals bought during this shop
        private bool _host;
        private CrystalMarks _marks;
        private NewCrystalBar _fresh;
        /// <summary>
        /// Fill shown before the first extraction; it is handed to NewCrystalBar together with the
        /// current scale.
        /// </summary>
        private float _entryFill;
        private bool _extractionSeen;

        // True on a non-host client for a short time after a shop extraction
        // point was extracting.
        internal bool CountsPurchases
        {
            // The window closes 3 seconds after the last frame in which a point was extracting; a
            // host never counts this way.
            get { return !_host && Time.time - _lastExtracting <= ExtractWindow; }
        }

        /// <summary>
        /// Repeated Start calls reuse the component, and Setup then resets the counters and sets
        /// the bar without animation.
        /// </summary>
        internal static void Attach(MonoBehaviour station, Transform bar)
        {
            var comp = station.gameObject.GetComponent<ShopChargeBar>();
            if (comp == null) comp = station.gameObject.AddComponent<ShopChargeBar>();
            comp.Setup(station, bar);
        }

        private void Setup(MonoBehaviour station, Transform bar)
        {
            _bar = bar;
            // The bar's scale at this moment is taken as the full scale; Apply later changes only
            // x.
            _maxScale = bar.localScale;
            _segments = ReadInt(Game.StationSegments, station);
            _energyPerCrystal = ReadInt(Game.StationEnergyPerCrystal, station);
            _maxCrystals = ReadInt(Game.StationMaxCrystals, station);
            try { _curve = Game.StationCurve?.GetValue(station) as AnimationCurve; }
            catch { _curve = null; }
            try
            {
                // Writes the bar and its full scale into the station's fields; errors here are
                // ignored and Setup goes on.
                Game.StationBar?.SetValue(station, bar);
                Game.StationBarMaxScale?.SetValue(station, _maxScale);
            }
            catch {}
            
            _host = Game.IsHost();
            _stat = Game.RunCharge();
            _owned = Game.PowerCrystals();
            _bonusCharge = 0; _bonusCrystals = 0;
            _shown = Value();
            // Marks and the new crystal overlay are created only once, so a reused component keeps
            // them and the boundaries computed on its first Setup.
            if (_marks == null) _marks = CrystalMarks.Create(station.transform, bar, _segments, Boundaries());
            if (_fresh == null) _fresh = NewCrystalBar.Create(bar);
            // Scale starts at the target fill, so entering the shop shows no animation.
            _scale = _target = Fill(_shown);
            _entryFill = _target;
            Apply();
            Current = this;
            Plugin.Log.LogInfo("Truck energy in the shop: " + _shown + " % (" + _owned + " crystals)");
        }

        private static int ReadInt(FieldInfo field, object obj)
        {
            try { return field != null && field.GetValue(obj) is int v ? v : 0; }
            catch { return 0; }
        }

        private void Update()
        {
            if (_bar == null) return;
            
            _host = Game.IsHost();
            // The shop's own additions start over whenever the game's counts change.
            int stat = Game.RunCharge(), owned = Game.PowerCrystals();
            if (stat != _stat || owned != _owned) { _stat = stat; _owned = owned; _bonusCharge = 0; _bonusCrystals = 0; }
            WatchExtraction();
            int value = Value();
            if (value != _shown)
            {
                _shown = value;
                float target = Fill(value);
                // Different values can snap to the same step; the curve restarts only when the
                // step really changes.
                if (!Mathf.Approximately(target, _target)) { _target = target; _curveTime = 0f; }
            }
            if (!Mathf.Approximately(_scale, _target)) Animate();
            // Until an extraction is seen the entry fill follows the target; after that it stays
            // at the last such fill.
            if (!_extractionSeen) _entryFill = _target;
            Apply();
            UpdateMarks();
        }
        
        private void LateUpdate()
        {
            try { _marks?.UpdateView(); }
            catch (Exception ex) { Plugin.Log.LogWarning("Crystal marks failed: " + ex.Message); _marks?.Destroy(); _marks = null; }
        }

        // Rebuild on a style or size change and refresh the label and its size.
        private void UpdateMarks()
        {
            if (_marks == null) return;
            try
            {
                var style = Plugin.Style.Value;
                var size = Plugin.Size.Value;
                if (style != _usedStyle || size != _usedSize) { _usedStyle = style; _usedSize = size; _marks.Build(_usedStyle, _usedSize); }
                string label = Plugin.ShowCount.Value ? Label() : null;
                // A new label resets _usedTextSize, so the next line reapplies the text size.
                if (label != _shownLabel) { _shownLabel = label; _marks.SetLabel(label); _usedTextSize = -1; }
                if (Plugin.TextSize.Value != _usedTextSize) { _usedTextSize = Plugin.TextSize.Value; _marks.SetTextSize(_usedTextSize); }
            }
            catch (Exception ex)
            {
                // Errors remove only the marks; the bar itself keeps working.
                Plugin.Log.LogWarning("Crystal marks failed: " + ex.Message);
                _marks.Destroy();
                _marks = null;
            }
        }

        // --- new crystal at the current energy count ------------------------

        // A power crystal was bought - adds one crystal's charge and one
        // crystal to this shop's totals.
        internal void CrystalBought()
        {
            _bonusCharge += PerCrystal;
            _bonusCrystals++;
            Plugin.Log.LogInfo("Power Crystal bought: truck energy in the next level " + Value() + " %");
        }

        // --- Truck Energy Limits ---------------

        private bool HasLimit { get { return _owned >= 0 && _energyPerCrystal > 0 && _maxCrystals > 0; } }

        // the energy cap with this many crystals
        private int Limit(int crystals) { return Mathf.RoundToInt(crystals * _energyPerCrystal / _maxCrystals * (float) _energyPerCrystal); }

        // the run's charge plus this shop's additions, capped by the limit of
        // the crystal count; without limit knowledge only clamped to 0..100
        private int Value(int extra = 0)
        {
            // Example: stat 40 and one crystal bought here gives 40 + 17 = 57; if Limit of owned
            // plus bought crystals is 50, the result is 50. A stat of -1 counts as 0.
            int charge = Mathf.Max(_stat, 0) + _bonusCharge + extra * PerCrystal;
            // The cap is skipped when the crystal count or the station's crystal settings are
            // unknown.
            if (HasLimit) charge = Mathf.Min(charge, Limit(_owned + _bonusCrystals + extra));
            return Mathf.Clamp(charge, 0, 100);
        }

        // the fewest crystals whose limit reaches the energy, -1 if unknown
        private int CrystalsFor(int energy)
        {
            if (!HasLimit) return -1;
            for (int n = 0; n <= 100; n++) if (Limit(n) >= energy) return n;
            return -1;
        }

        // crystals for the current value against crystals for a full bar
        private string Label()
        {
            int now = CrystalsFor(Value()), full = CrystalsFor(100);
            if (now < 0 || full <= 0) return null;

            return now < full ? now + "/" + full + " crystals" : "<color=#FF8C00>" + full + "/" + full + " crystals</color>";
        }

        // the fills of the crystal limits below a full bar, without duplicates
        private List<float> Boundaries()
        {
            var fills = new List<float>();
            if (!HasLimit) return fills;
            for (int n = 1; n <= 100; n++)
            {
                int limit = Limit(n);
                if (limit >= 100) break;
                float fill = Fill(limit);
                if (fill <= 0f || fill >= 1f) continue;

                if (fills.Count == 0 || !Mathf.Approximately(fills[fills.Count - 1], fill)) fills.Add(fill);
            }
            return fills;
        }

        // --- animation ------------------------------------------------------

        private float Fill(int value)
        {
            float fill = value / 100f;
            if (_segments > 0) fill = Mathf.RoundToInt(fill * _segments) / (float) _segments;
            return Mathf.Clamp01(fill);
        }

        private void Animate()
        {
            _curveTime += Time.deltaTime;
            // Without a curve t grows linearly and reaches 1 after half a second; after 2 seconds
            // it is 1 either way. The lerp starts from the current scale each frame, so each step
            // covers a share of the distance still left.
            float t = _curve != null ? _curve.Evaluate(_curveTime) : _curveTime * 2f;
            if (_curveTime >= 2f) t = 1f;
            _scale = Mathf.Lerp(_scale, _target, Mathf.Clamp01(t));
            // Snapping the last thousandth makes Update stop calling Animate.
            if (Mathf.Abs(_scale - _target) < 0.001f) _scale = _target;
        }
        
        private void Apply()
        {
            float scale = _scale;
            // NewCrystalBar returns the scale to use, from the entry fill, the current scale and
            // the configured colour.
            if (_fresh != null) scale = _fresh.Show(_entryFill, _scale, Plugin.ColorOf(Plugin.NewColor.Value));
            // Only the width follows the fill; height and depth keep the full scale.
            if (_bar != null) _bar.localScale = new Vector3(scale * _maxScale.x, _maxScale.y, _maxScale.z);
        }

        // --- extraction detection -------------------------------------------

        private void WatchExtraction()
        {
            if (!Game.CanCountPurchases || Game.ExtractionPointType == null) return;
            
            // Searches only while no shop point is known, at most once a second, and waits 10
            // seconds after a failed search.
            if (_extractionPoints.Count == 0 && Time.time >= _nextSearch)
            {
                _nextSearch = Time.time + 1f;
                try
                {
                    foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsByType(Game.ExtractionPointType, FindObjectsSortMode.None))
                    {
                        var ep = o as MonoBehaviour;
                        if (ep != null && Game.IsShopExtractionPoint(ep)) _extractionPoints.Add(ep);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Finding the shop extraction point failed: " + ex.Message);
                    _nextSearch = Time.time + 10f;
                }
            }
            // While any point is extracting, _lastExtracting is renewed every frame.
            foreach (var ep in _extractionPoints)
                if (ep != null && Game.IsExtracting(ep))
                {
                    _lastExtracting = Time.time;
                    _extractionSeen = true;
                    return;
                }
        }

        private void OnDestroy()
        {
            if (Current == this) Current = null;
            // The helper objects this component created are destroyed with it.
            _marks?.Destroy();
            _marks = null;
            _fresh?.Destroy();
            _fresh = null;
        }
    }
}
