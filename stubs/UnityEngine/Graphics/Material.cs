// Stand-in for the engine's Material: a plain holder of named shader properties and keywords (no shader).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();
        private HashSet<string> m_Keywords = new HashSet<string>();

        public Material()
        {
        }

        public Material(Material source)
        {
            CopyFrom(source);
        }

        public int renderQueue { get; set; } = 2000;

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        public int GetInt(string name) => (int)GetFloat(name);

        public void SetInt(string name, int value) => SetFloat(name, value);

        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color value) ? value : default;

        public void SetColor(string name, Color value) => m_Colors[name] = value;

        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture value) ? value : null;

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;

        public Vector2 GetTextureOffset(string name) => m_TextureOffsets.TryGetValue(name, out Vector2 value) ? value : Vector2.zero;

        public void SetTextureOffset(string name, Vector2 value) => m_TextureOffsets[name] = value;

        public Vector2 GetTextureScale(string name) => m_TextureScales.TryGetValue(name, out Vector2 value) ? value : Vector2.one;

        public void SetTextureScale(string name, Vector2 value) => m_TextureScales[name] = value;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        private void CopyFrom(Material source)
        {
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_TextureOffsets = new Dictionary<string, Vector2>(source.m_TextureOffsets);
            m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        internal override void ResetAfterCloneStandIn()
        {
            CopyFrom(this);
        }
    }
}
