// Stand-in for TextMeshPro, the engine's text package: world-space text with a font asset.
// Nothing is drawn; ForceMeshUpdate measures the text from its length and font size.
using UnityEngine;

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextOverflowModes { Overflow = 0 }
    public enum TextAlignmentOptions { Bottom = 1026 }

    public class TMP_FontAsset : Object
    {
        public Material material { get; private set; }
        public Texture2D atlasTexture { get; private set; }

        public static TMP_FontAsset CreateFontAsset(string familyName, string styleName, int pointSize) =>
            New(familyName + " " + styleName);

        public static TMP_FontAsset CreateFontAsset(Font font) => New(font.name);

        private static TMP_FontAsset New(string name) => new TMP_FontAsset
        {
            name = name,
            material = new Material(Shader.Find("TextMeshPro/Distance Field")),
            atlasTexture = new Texture2D()
        };
    }

    public static class TMP_Settings
    {
        private static TMP_FontAsset _default;
        public static TMP_FontAsset defaultFontAsset => _default != null ? _default : _default = TMP_FontAsset.CreateFontAsset(new Font { name = "Default" });
    }

    public class TextMeshPro : MonoBehaviour
    {
        private Material _fontMaterial;

        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public float fontSize { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; }
        public Color color { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public string text { get; set; } = "";
        public Bounds textBounds { get; private set; }
        public RectTransform rectTransform => (RectTransform) transform;
        public Material fontMaterial => _fontMaterial ??= new Material(font?.material?.shader);

        // as in Unity, the text's object gets a RectTransform and a MeshRenderer
        private void Awake()
        {
            Live.Remove(transform);
            gameObject.Components[0] = gameObject.transform = new RectTransform { gameObject = gameObject };
            gameObject.AddComponent<MeshRenderer>();
        }

        // about half an em wide a character and one em high a line
        public void ForceMeshUpdate()
        {
            textBounds = new Bounds(Vector3.zero, new Vector3(text.Length * fontSize / 2, text.Length > 0 ? fontSize : 0, 0));
        }
    }
}
