using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace TruckEnergyInShop
{
    // Orange marks at the cell borders of the charge bar: vertical lines
    // and triangles above and below pointing at the bar.
    internal class CrystalMarks
    {
        private const float LineWidth = 0.228f;
        private const float LineHeight = 1.62f;
        private const float ArrowWidth = 1.08f;
        private const float ArrowHeight = 0.84f;
        private const float ArrowTip = 0.9f;                 // at which fraction of the display height the arrow tip stands
        private const float TextHeight = 1.35f;              // height of the count relative to the display height
        private const float TextGap = 0.35f;                 // gap to the upper arrow edge

        private readonly Transform _station;   // the station root - only its colliders count when measuring
        private readonly Transform _root;      // parent of all marks - axes along the display
        private readonly float _length;        // display length
        private readonly float _height;        // display height - marks scale with it
        private readonly float _segment;       // length of one cell
        private readonly List<float> _borders; // cell borders as fractions of the length
        private readonly Vector3 _basePos;     // the bar's start point in world space
        private readonly Vector3 _baseScale;   // the root's original scale
        private readonly Vector3 _dir;         // root +X as world direction
        private readonly Vector3 _forward;     // root +Z as world direction
        private float _offset;                 // distance in front of the bar at which the marks rest

        private static Mesh _quad;
        private static Mesh _triangle;
        private static Material _material;
        private static readonly Color Orange = new Color32(255, 140, 0, 255);
        private static readonly RaycastHit[] Hits = new RaycastHit[16];
        private readonly List<GameObject> _marks = new List<GameObject>();
        private MarkStyle _style = MarkStyle.Both;
        private int _markSize = 100;
        private int _textSize = 100;
        private bool _measured;
        private TextMeshPro _text;
        private float _textRawHeight;
        private const float ArialSize = 0.9f;
        private bool _textFailed;
        private bool _flipped;   // marks show towards the root's +Z
        private static TMP_FontAsset _arial;
        private static bool _arialTried;
        private static bool _arialIsBold;  // whether the Arial asset was made from the bold face
        private MarkStyle _cfgStyle;
        private int _cfgSize = -1;
        private int _cfgTextSize = -1;
        private string _cfgLabel = "-";

        internal static CrystalMarks Create(Transform station, Transform bar, int segments, List<float> borders)
        {
            try
            {
                // bounds of all the bar's renderers in the bar's local space
                Vector3 amin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 amax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                bool found = false;
                foreach (Renderer r in bar.GetComponentsInChildren<Renderer>(true))
                {
                    if (r == null)
                    {
                        continue;
                    }
                    Bounds lb = r.localBounds;
                    for (int i = 0; i < 8; i++)
                    {
                        Vector3 c = new Vector3(
                            (i & 1) == 0 ? lb.min.x : lb.max.x,
                            (i & 2) == 0 ? lb.min.y : lb.max.y,
                            (i & 4) == 0 ? lb.min.z : lb.max.z);
                        Vector3 p = bar.InverseTransformPoint(r.transform.TransformPoint(c));
                        amin = Vector3.Min(amin, p);
                        amax = Vector3.Max(amax, p);
                        found = true;
                    }
                }
                if (!found)
                {
                    Plugin.Log.LogWarning("Charge bar has no renderer (game update?) - no crystal marks.");
                    return null;
                }

                // the bar runs from its origin to its farthest end along X
                float e = Mathf.Abs(amax.x) >= Mathf.Abs(amin.x) ? amax.x : amin.x;
                float cy = (amin.y + amax.y) / 2;
                float cz = (amin.z + amax.z) / 2;

                Vector3 s = bar.TransformPoint(new Vector3(0, cy, cz));
                Vector3 p2 = bar.TransformPoint(new Vector3(e, cy, cz));
                float length = Vector3.Distance(s, p2);
                if (length < 0.001f)
                {
                    Plugin.Log.LogWarning("Charge bar size not found (game update?) - no crystal marks.");
                    return null;
                }

                Vector3 mainDir = (p2 - s) / length;
                // This removes the bar-direction part of world up so that up is perpendicular to
                // the bar. For a level bar it stays world up.
                Vector3 up = Vector3.up - mainDir * Vector3.Dot(Vector3.up, mainDir);
                if (up.sqrMagnitude < 0.0001f)
                {
                    // bar points straight up or down - use the bar's own up
                    up = bar.up;
                }
                up.Normalize();

                // the two non-length axes; the one closer to up is the display height,
                // the other the depth
                Vector3 ext1 = bar.TransformVector(new Vector3(0, amax.y - amin.y, 0));
                Vector3 ext2 = bar.TransformVector(new Vector3(0, 0, amax.z - amin.z));
                // The local Y and Z extents are compared by how closely they follow up. A zero
                // extent normalizes to zero and so never counts as tall.
                bool yTall = Mathf.Abs(Vector3.Dot(ext1.normalized, up)) >= Mathf.Abs(Vector3.Dot(ext2.normalized, up));
                float height = yTall ? ext1.magnitude : ext2.magnitude;
                float depth = yTall ? ext2.magnitude : ext1.magnitude;
                if (height < 0.0001f)
                {
                    // A flat bar still gets marks sized from its length.
                    height = length / 16;
                }

                Transform root = new GameObject("TruckEnergyInShop Marks") { layer = bar.gameObject.layer }.transform;
                root.SetParent(station, false);
                // Root +Z is Cross(mainDir, up), which makes root +X equal to mainDir. Local X
                // therefore runs along the bar from its start, and Y is the display height.
                root.SetPositionAndRotation(s, Quaternion.LookRotation(Vector3.Cross(mainDir, up), up));

                Vector3 parentScale = station.lossyScale;
                // Cancels the station's scale so one root unit is about one world unit. A station
                // scale of 2 gives 0.5, and a scale near zero is left at 1 by Inverse.
                root.localScale = new Vector3(Inverse(parentScale.x), Inverse(parentScale.y), Inverse(parentScale.z));

                // With no cell count, 40 cells are assumed: a 2 m bar gives 5 cm cells.
                float segment = length / (segments > 0 ? segments : 40);

                // The caller's borders list is kept, not copied, so later changes to it appear on
                // the next Build.
                return new CrystalMarks(station, root, length, height, depth, segment, borders);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Crystal marks could not be made: " + ex.Message);
                return null;
            }
        }

        private CrystalMarks(Transform station, Transform root, float length, float height, float depth,
            float segment, List<float> borders)
        {
            _station = station;
            _root = root;
            _length = length;
            _height = height;
            _segment = segment;
            _borders = borders;
            _basePos = root.position;
            _baseScale = root.localScale;
            _dir = root.right;
            _forward = root.forward;
            // default distance in front of the bar until MeasureGrill finds the real one
            _offset = depth / 2 + Mathf.Clamp(0.6f * height, 0.02f, 0.06f);
        }

        private static float Inverse(float v)
        {
            return Mathf.Abs(v) > 0.0001f ? 1 / v : 1;
        }

        internal void Build(MarkStyle style, int markSize)
        {
            _style = style;
            _markSize = markSize;
            // Old marks are destroyed before new ones are built, so repeated Builds never stack
            // marks.
            foreach (GameObject m in _marks)
            {
                if (m != null)
                {
                    Object.Destroy(m);
                }
            }
            _marks.Clear();

            Material mat = GetMaterial();
            if (mat != null && _root != null)
            {
                float s = MarkScale;

                foreach (float f in _borders)
                {
                    float z = f * _length;

                    if (HasLines)
                    {
                        // With 5 cm cells and scale 1, a line is 0.0114 wide and 1.62 display
                        // heights tall.
                        Add(Quad(), mat, new Vector3(z, 0, 0),
                            new Vector3(LineWidth * _segment * s, LineHeight * _height * s, 1));
                    }

                    if (HasArrows)
                    {
                        float aw = ArrowWidth * _segment * s;
                        float ah = ArrowHeight * _segment * s;
                        // the triangles sit just above and below the bar, pointing at it
                        float tip = ArrowTip * _height + ah / 2;
                        Add(Triangle(), mat, new Vector3(z, tip, 0), new Vector3(aw, ah, 1));
                        // The negative Y scale mirrors the triangle so its tip points up at the
                        // bar from below.
                        Add(Triangle(), mat, new Vector3(z, -tip, 0), new Vector3(aw, -ah, 1));
                    }
                }
            }

            // the count follows the arrows' position, so it is placed after them
            PlaceText();
        }

        private float MarkScale
        {
            // Settings outside 50 to 200 are clamped: 300 gives 2.0, and 20 gives 0.5.
            get { return Mathf.Clamp(_markSize, 50, 200) / 100f; }
        }

        private bool HasLines
        {
            get { return _style == MarkStyle.Lines || _style == MarkStyle.Both; }
        }

        private bool HasArrows
        {
            get { return _style == MarkStyle.Arrows || _style == MarkStyle.Both; }
        }

        private void Add(Mesh mesh, Material material, Vector3 position, Vector3 scale)
        {
            GameObject go = new GameObject("Mark");
            go.layer = _root.gameObject.layer;
            go.transform.SetParent(_root, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;

            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            NoShadows(renderer);

            _marks.Add(go);
        }

        private static void NoShadows(Renderer r)
        {
            r.shadowCastingMode = ShadowCastingMode.Off;  // flat marks casting a shadow look like dirt
            r.receiveShadows = false;
            r.lightProbeUsage = LightProbeUsage.Off;
            r.reflectionProbeUsage = ReflectionProbeUsage.Off;
        }

        private static Material GetMaterial()
        {
            if (_material != null)
            {
                return _material;
            }
            Shader shader = Shader.Find("UI/Default");
            if (shader == null)
            {
                shader = Shader.Find("Sprites/Default");
            }
            if (shader == null)
            {
                Plugin.Log.LogWarning("No shader for the crystal marks found (game update?).");
                return null;
            }
            _material = new Material(shader);
            _material.name = "TruckEnergyInShop Marks";
            // The material is static and shared by all instances, so destroying an instance's root
            // leaves it in place.
            _material.hideFlags = HideFlags.HideAndDontSave;
            _material.color = Orange;
            // 3000 is the start of the transparent queue, so these draw after ordinary transparent
            // objects.
            _material.renderQueue = 3100; // after the background
            NormalDepth(_material);
            return _material;
        }

        // the UI shaders test depth with LessEqual from here on
        private static void NormalDepth(Material m)
        {
            if (m != null)
            {
                // UI shaders take their depth test from this value. It keeps the marks behind
                // geometry in front of them, such as the grille.
                m.SetFloat("unity_GUIZTestMode", (float)CompareFunction.LessEqual);
            }
        }

        private static Mesh Quad()
        {
            if (_quad != null)
            {
                return _quad;
            }
            _quad = NewMesh("TruckEnergyInShop Line",
                new[]
                {
                    new Vector3(-0.5f, -0.5f, 0),
                    new Vector3(-0.5f, 0.5f, 0),
                    new Vector3(0.5f, 0.5f, 0),
                    new Vector3(0.5f, -0.5f, 0)
                },
                new[] { 0, 1, 2, 0, 2, 3 });
            return _quad;
        }

        private static Mesh Triangle()
        {
            if (_triangle != null)
            {
                return _triangle;
            }
            _triangle = NewMesh("TruckEnergyInShop Arrow",
                new[]
                {
                    new Vector3(-0.5f, 0.5f, 0),
                    new Vector3(0.5f, 0.5f, 0),
                    new Vector3(0, -0.5f, 0)
                },
                new[] { 0, 1, 2 });
            return _triangle;
        }

        private static Mesh NewMesh(string name, Vector3[] vertices, int[] triangles)
        {
            Color32[] colors = new Color32[vertices.Length];
            Vector2[] uv = new Vector2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                // The UI shaders multiply vertex colour with the material colour, so white keeps
                // the orange.
                colors[i] = new Color32(255, 255, 255, 255);
                // Maps the -0.5 to 0.5 mesh coordinates onto 0 to 1 texture coordinates.
                uv[i] = new Vector2(vertices[i].x + 0.5f, vertices[i].y + 0.5f);
            }

            Mesh m = new Mesh();
            m.name = name;
            m.hideFlags = HideFlags.HideAndDontSave;
            m.vertices = vertices;
            m.uv = uv;
            m.colors32 = colors;
            m.triangles = triangles;
            // Renderers cull by these bounds.
            m.RecalculateBounds();
            return m;
        }

        // shows the current count above the display (null hides it) - the digits are
        // real TextMeshPro text, one object per instance
        internal void SetLabel(string label)
        {
            if (label == null)
            {
                if (_text != null)
                {
                    _text.gameObject.SetActive(false);
                }
                return;
            }

            if (!EnsureText())
            {
                return;
            }

            _text.gameObject.SetActive(true);
            _text.text = label;
        }

        // always re-places the text, even for the current size
        internal void SetTextSize(int textSize)
        {
            _textSize = textSize;
            PlaceText();
        }

        private bool EnsureText()
        {
            if (_text != null)
            {
                return true;
            }
            if (_textFailed || _root == null)
            {
                return false;
            }
            // Set before trying, so every early return and exception leaves creation blocked for
            // good. Only full success clears it again.
            _textFailed = true; // a failure is not retried
            try
            {
                TMP_FontAsset arial = ArialFont(out bool bold);
                TMP_FontAsset font = arial ?? FindFont();
                if (font == null)
                {
                    Plugin.Log.LogWarning("No TextMeshPro font found - the crystal count is not shown.");
                    return false;
                }
                Plugin.Log.LogInfo("Crystal count font: " + font.name);

                GameObject go = new GameObject("TruckEnergyInShop Count");
                go.layer = _root.gameObject.layer;
                TextMeshPro text = go.AddComponent<TextMeshPro>();
                go.transform.SetParent(_root, false);
                text.font = font;
                // an Arial made from the regular face is drawn bold
                text.fontStyle = arial != null && !bold ? FontStyles.Bold : FontStyles.Normal;
                // the Arial asset is drawn a bit smaller than the game's font
                _fontScale = arial != null ? ArialSize : 1f;
                // any size works, the real size is set through the scale in PlaceText
                text.fontSize = 10;
                text.enableAutoSizing = false;
                text.richText = true;
                text.color = Color.white;
                text.overflowMode = TextOverflowModes.Overflow;
                text.alignment = TextAlignmentOptions.Bottom;
                // the count is centered, standing on its lower edge
                text.rectTransform.pivot = new Vector2(0.5f, 0);
                text.rectTransform.sizeDelta = new Vector2(200, 40);
                // same depth test as the marks
                NormalDepth(text.fontMaterial);
                // TextMeshPro brings its own MeshRenderer.
                MeshRenderer mr = go.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    NoShadows(mr);
                }

                // measured once with a sample count - the size stays fixed afterwards
                text.text = "10/10 crystals";
                text.ForceMeshUpdate();
                _textRawHeight = text.textBounds.size.y;
                if (_textRawHeight < 0.0001f)
                {
                    Object.Destroy(go);
                    Plugin.Log.LogWarning("Crystal count text has no size - it is not shown.");
                    return false;
                }

                _text = text;
                _textFailed = false;
                // The text can appear after Build and after UpdateView already set _flipped, so
                // both are applied now.
                PlaceText();
                SetFlipped(_flipped);
                return true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Crystal count could not be made: " + ex.Message);
                return false;
            }
        }

        private float _fontScale = 1;

        // centered above the upper arrows, or above the bar when there are no arrows
        private void PlaceText()
        {
            if (_text == null)
            {
                return;
            }
            // _textRawHeight was measured at font size 10, so this maps the sample text to
            // TextHeight display heights. With _height 0.05, size 100, font scale 1 and a raw
            // height of 12, t = 0.0675 / 12 = 0.005625.
            float t = TextHeight * _height * (Mathf.Clamp(_textSize, 50, 200) / 100f) * _fontScale / _textRawHeight;
            _text.transform.localScale = new Vector3(t, t, t);
            // Above the arrows, the base sits on their flat upper edge, ArrowTip * _height + ah.
            // Without arrows it sits at the arrow tip height.
            float tip = HasArrows ? ArrowTip * _height + ArrowHeight * _segment * MarkScale : ArrowTip * _height;
            _text.transform.localPosition = new Vector3(_length / 2, tip + TextGap * _height, 0);
        }

        // an Arial font asset made from the system's bold face, with the built-in
        // font as fallback; null when neither can be made
        private static TMP_FontAsset ArialFont(out bool isBold)
        {
            isBold = _arialIsBold;
            if (_arial != null)
            {
                return _arial;
            }
            // A destroyed Unity object compares equal to null while the reference is still set.
            // This case means the cached asset was destroyed, so it is rebuilt once.
            if (!ReferenceEquals(_arial, null))
            {
                // the game unloaded it (asset unload) - make another one
                _arial = null;
                _arialTried = false;
            }
            if (_arialTried)
            {
                return null;
            }
            _arialTried = true;
            TMP_FontAsset src = null;
            bool bold = false;
            try
            {
                src = TMP_FontAsset.CreateFontAsset("Arial", "Bold", 90);
                // Only the system's bold face counts as bold. The built-in font below is drawn
                // with the bold style instead.
                bold = src != null;
            }
            catch
            {
                src = null;
            }
            if (src == null)
            {
                try
                {
                    Font f = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                    if (f != null)
                    {
                        src = TMP_FontAsset.CreateFontAsset(f);
                    }
                }
                catch
                {
                    src = null;
                }
            }
            if (src == null)
            {
                return null;
            }
            src.name = "TruckEnergyInShop Arial";
            // Keeps the cached asset and its atlas from being destroyed when unused assets are
            // unloaded.
            Keep(src);
            Keep(src.atlasTexture);
            // a material whose shader is missing or unsupported gets the TextMeshPro one
            Material asMat = src.material;
            if (asMat != null && (asMat.shader == null || !asMat.shader.isSupported
                || asMat.shader.name.Contains("InternalError")))
            {
                // The found font is only used for its shader when the TextMeshPro shader cannot be
                // found by name.
                TMP_FontAsset found = FindFont();
                Shader tmp = Shader.Find("TextMeshPro/Distance Field");
                if (tmp == null && found != null && found.material != null)
                {
                    tmp = found.material.shader;
                }
                if (tmp != null)
                {
                    asMat.shader = tmp;
                }
            }
            Keep(asMat);
            _arial = src;
            _arialIsBold = bold;
            isBold = bold;
            return src;
        }

        // objects made here must survive the unloading of unused assets
        private static void Keep(Object o)
        {
            if (o != null)
            {
                o.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            }
        }

        // picks the font the game's texts mostly use, then TextMeshPro's default,
        // then any loaded font asset
        private static TMP_FontAsset FindFont()
        {
            try
            {
                Dictionary<TMP_FontAsset, int> counts = new Dictionary<TMP_FontAsset, int>();
                foreach (TextMeshPro tmp in Object.FindObjectsByType<TextMeshPro>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    // Skips this add-on's own count text so it does not vote for itself.
                    if (tmp == null || tmp.font == null || tmp.name.StartsWith("TruckEnergyInShop"))
                    {
                        continue;
                    }
                    counts.TryGetValue(tmp.font, out int n);
                    counts[tmp.font] = n + 1;
                }
                TMP_FontAsset best = null;
                int bestCount = 0;
                foreach (KeyValuePair<TMP_FontAsset, int> kv in counts)
                {
                    // ties broken by name - FindObjectsByType order is not stable
                    if (kv.Value > bestCount || (kv.Value == bestCount && best != null
                        && string.CompareOrdinal(kv.Key.name, best.name) < 0))
                    {
                        best = kv.Key;
                        bestCount = kv.Value;
                    }
                }
                if (best != null)
                {
                    return best;
                }
            }
            catch
            {
            }

            // then the project's default font asset
            try
            {
                TMP_FontAsset f = TMP_Settings.defaultFontAsset;
                if (f != null)
                {
                    return f;
                }
            }
            catch
            {
            }

            // any font asset alive
            try
            {
                TMP_FontAsset[] owned = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                if (owned != null && owned.Length > 0)
                {
                    // Any font asset at all: the first one returned.
                    return owned[0];
                }
            }
            catch
            {
            }
            return null;
        }

        // turns the count by 180° so it reads from the camera's side
        private void SetFlipped(bool flipped)
        {
            _flipped = flipped;
            if (_text != null)
            {
                _text.transform.localRotation = flipped
                    ? Quaternion.Euler(0, 180, 0)
                    : Quaternion.identity;
            }
        }

        // keeps the marks in front of the bar on the camera's side: the root is
        // pulled towards the eye by _offset and scaled down to match
        internal void UpdateView()
        {
            if (_root == null)
            {
                return;
            }
            Camera cam = Camera.main;
            if (cam == null)
            {
                // Without a camera the root goes back to its unmoved pose.
                _root.position = _basePos;
                _root.localScale = _baseScale;
                return;
            }
            Vector3 eye = cam.transform.position;
            Vector3 center = _basePos + _dir * (_length / 2);
            // the camera is on the root's +Z side
            bool flipped = Vector3.Dot(eye - center, _forward) > 0;
            if (flipped != _flipped)
            {
                SetFlipped(flipped);
            }
            if (!_measured)
            {
                // The measurement is taken from whichever side the camera is on the first time,
                // and is not repeated for the other side.
                MeasureGrill(flipped ? _forward : -_forward);
            }
            float dist = Vector3.Distance(eye, center);
            // Moving the root towards the eye by about _offset and scaling it by the same factor
            // keeps the marks' apparent size from the eye, since their distance from the eye
            // shrinks by f too. With dist 2 and _offset 0.05, f = 0.975. Closer than 2 * _offset,
            // the root goes halfway to the eye instead.
            float f = dist > 2 * _offset ? (dist - _offset) / dist : 0.5f;
            _root.position = eye + (_basePos - eye) * f;
            _root.localScale = _baseScale * f;
        }

        // measures once how far the grill is in front of the bar, using the
        // station's mesh colliders only
        private void MeasureGrill(Vector3 front)
        {
            // Set first, so a measurement that finds nothing is not repeated every frame.
            _measured = true;

            float deepest = -1;
            // sample each cell border and the middle of the bar
            List<float> samples = new List<float>(_borders) { 0.5f };
            foreach (float f in samples)
            {
                // cast back towards the bar from 25 cm in front of it
                Vector3 origin = _basePos + _dir * (f * _length) + front * 0.25f;
                // The ray tests all layers and ignores triggers. Hits beyond the 16 slots of the
                // shared buffer are dropped.
                int n = Physics.RaycastNonAlloc(origin, -front, Hits, 0.25f, ~0,
                    QueryTriggerInteraction.Ignore);

                float best = float.MaxValue;
                Collider hit = null;
                for (int i = 0; i < n; i++)
                {
                    Collider c = Hits[i].collider;
                    // Colliders with a rigidbody and anything outside the station are skipped.
                    // IsChildOf also accepts the station itself.
                    if (c == null || c.attachedRigidbody != null || !c.transform.IsChildOf(_station))
                    {
                        continue;
                    }
                    if (Hits[i].distance < best)
                    {
                        best = Hits[i].distance;
                        hit = c;
                    }
                }

                // only mesh colliders count
                if (hit is MeshCollider)
                {
                    deepest = Mathf.Max(deepest, 0.25f - best);
                }
            }

            // Results outside 0 to 10 cm are ignored and the default from the constructor stays.
            // The marks rest 1 cm beyond the grille.
            if (deepest > 0 && deepest < 0.1f)
            {
                _offset = deepest + 0.01f;
                Plugin.Log.LogInfo(string.Format("Crystal marks: grill is {0:0.0} cm in front of the bar.", deepest * 100));
            }
        }

        internal void SetVisible(bool visible)
        {
            if (_root != null && _root.gameObject.activeSelf != visible)
            {
                _root.gameObject.SetActive(visible);
            }
        }

        // re-reads the settings values and updates whatever changed since the last call
        internal void ApplyConfig(string label)
        {
            // The start values of -1 for sizes and "-" for the label make the first call apply
            // everything.
            if (Plugin.Style.Value != _cfgStyle || Plugin.Size.Value != _cfgSize)
            {
                _cfgStyle = Plugin.Style.Value;
                _cfgSize = Plugin.Size.Value;
                Build(_cfgStyle, _cfgSize);
            }
            if (label != _cfgLabel)
            {
                _cfgLabel = label;
                SetLabel(label);
                // Reset so the text size branch below always runs after a label change.
                _cfgTextSize = -1;   // the text may have just been made - place it again
            }
            if (Plugin.TextSize.Value != _cfgTextSize)
            {
                _cfgTextSize = Plugin.TextSize.Value;
                SetTextSize(_cfgTextSize);
            }
        }

        internal void Destroy()
        {
            if (_root != null)
            {
                // The marks and the count are children of the root and go with it. The shared
                // meshes and material stay.
                Object.Destroy(_root.gameObject);
            }
        }
    }
}
