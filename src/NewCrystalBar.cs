using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TruckEnergyInShop
{
    // A copy of the charge bar in the NewColor colour that shows the energy
    // bought since the shop's extraction, from the entry fill to the current
    // fill. It stands beside the bar, not below it, so the bar's own renderers
    // and scale stay as the game made them.
    internal class NewCrystalBar
    {
        private readonly GameObject _copy;
        private readonly Material _material;
        private readonly Vector3 _start;     // the bar's origin in its parent's space
        private readonly Vector3 _length;    // from the origin to the end of the full bar, in the parent's space
        private readonly Vector3 _maxScale;  // the bar's full scale

        // called while the bar is at its full scale
        internal static NewCrystalBar Create(Transform bar)
        {
            try
            {
                MeshFilter filter = bar.GetComponent<MeshFilter>();
                MeshRenderer renderer = bar.GetComponent<MeshRenderer>();
                if (filter == null || filter.sharedMesh == null || renderer == null || renderer.sharedMaterial == null)
                {
                    Plugin.Log.LogWarning("Charge bar has no mesh (game update?) - crystals bought since the extraction are not shown apart.");
                    return null;
                }

                // the bar runs from its origin to its farthest end along X
                Bounds b = renderer.localBounds;
                float end = Mathf.Abs(b.max.x) >= Mathf.Abs(b.min.x) ? b.max.x : b.min.x;

                GameObject copy = new GameObject("TruckEnergyInShop New Crystals") { layer = bar.gameObject.layer };
                copy.transform.SetParent(bar.parent, false);
                copy.transform.localRotation = bar.localRotation;
                copy.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                Material material = new Material(renderer.sharedMaterial.shader);
                copy.AddComponent<MeshRenderer>().sharedMaterial = material;
                copy.SetActive(false);
                return new NewCrystalBar(copy, material, bar.localPosition,
                    bar.localRotation * new Vector3(end * bar.localScale.x, 0, 0), bar.localScale);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("New crystal bar could not be made: " + ex.Message);
                return null;
            }
        }

        private NewCrystalBar(GameObject copy, Material material, Vector3 start, Vector3 length, Vector3 maxScale)
        {
            _copy = copy;
            _material = material;
            _start = start;
            _length = length;
            _maxScale = maxScale;
        }

        // Spans entryFill..fill and returns entryFill, where the bar itself
        // then ends; at or below entryFill it is hidden and fill is returned.
        internal float Show(float entryFill, float fill, Color color)
        {
            if (fill <= entryFill)
            {
                _copy.SetActive(false);
                return fill;
            }
            _copy.transform.localPosition = _start + _length * entryFill;
            _copy.transform.localScale = new Vector3((fill - entryFill) * _maxScale.x, _maxScale.y, _maxScale.z);
            _material.color = color;
            _copy.SetActive(true);
            return entryFill;
        }

        internal void Destroy()
        {
            Object.Destroy(_copy);
            Object.Destroy(_material);
        }
    }
}
