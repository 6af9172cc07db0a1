// Stand-in for the Unity engine: meshes, renderers, materials, shaders, fonts, the camera,
// animation curves, resources and the physics raycast. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0 }
    public enum LightProbeUsage { Off = 0 }
    public enum ReflectionProbeUsage { Off = 0 }
    public enum CompareFunction { LessEqual = 4 }
}

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public Color32[] colors32 { get; set; }
        public int[] triangles { get; set; }
        /// <summary>
        /// Here the bounds change only when RecalculateBounds is called. Unity also recalculates
        /// them when triangles are assigned.
        /// </summary>
        internal Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            Vector3 min = vertices.Aggregate(Vector3.Min), max = vertices.Aggregate(Vector3.Max);
            bounds = new Bounds((min + max) / 2, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public virtual Bounds localBounds => default;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
    }

    public class MeshRenderer : Renderer
    {
        public Material sharedMaterial { get; set; }

        public override Bounds localBounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : default;
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new[] { "UI/Default", "Sprites/Default", "TextMeshPro/Distance Field" }
            .ToDictionary(n => n, n => new Shader { name = n });

        /// <summary>
        /// Always true here.
        /// </summary>
        public bool isSupported => true;
        /// <summary>
        /// Only these three names are known here, and any other name gives null. Unity finds any
        /// shader included in the build.
        /// </summary>
        public static Shader Find(string name) => Shaders.TryGetValue(name, out Shader s) ? s : null;
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; }
        /// <summary>
        /// The value is ignored here.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Texture2D : Object
    {
    }

    public class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Here the first camera on an active object is taken, with no check of the MainCamera tag
        /// that Unity requires.
        /// </summary>
        public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
    }

    public class AnimationCurve
    {
        private readonly float[] _times, _values;

        private AnimationCurve(float[] times, float[] values) { _times = times; _values = values; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new[] { timeStart, timeEnd }, new[] { valueStart, valueEnd });

        // linear between the keys, held at the first and last key outside them
        public float Evaluate(float time)
        {
            if (time <= _times[0]) return _values[0];
            for (int i = 1; i < _times.Length; i++)
                if (time <= _times[i])
                    return _values[i - 1] + (_values[i] - _values[i - 1]) * (time - _times[i - 1]) / (_times[i] - _times[i - 1]);
            return _values[_values.Length - 1];
        }
    }

    public class Rigidbody : Component
    {
    }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum QueryTriggerInteraction { Ignore = 1 }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        // the ray against each live mesh collider's mesh bounds, in the collider's transform
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int n = 0;
            direction.Normalize();
            foreach (MeshCollider c in Object.Live.OfType<MeshCollider>().ToArray())
            {
                if (n >= results.Length) break;
                if (c.sharedMesh == null || !c.gameObject.activeInHierarchy) continue;
                // a point at world distance d along the ray is at o + d * dir in local space
                Vector3 o = c.transform.InverseTransformPoint(origin);
                Vector3 dir = c.transform.InverseTransformPoint(origin + direction) - o;
                Bounds b = c.sharedMesh.bounds;
                float enter = 0, exit = maxDistance;
                if (Slab(o.x, dir.x, b.min.x, b.max.x, ref enter, ref exit) && Slab(o.y, dir.y, b.min.y, b.max.y, ref enter, ref exit)
                    && Slab(o.z, dir.z, b.min.z, b.max.z, ref enter, ref exit) && enter > 0)
                    results[n++] = new RaycastHit { collider = c, distance = enter };
            }
            return n;
        }

        // narrows enter..exit to where the ray is between min and max on one axis
        private static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }
}
