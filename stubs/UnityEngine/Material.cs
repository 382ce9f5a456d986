// Stand-in for the Unity engine: Material and Shader (named properties held as data).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// An unknown name creates and caches a new shader, whereas Unity returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();
        internal Object owner;

        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            m_colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
            m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
            m_scales = new Dictionary<string, Vector2>(source.m_scales);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } }

        private static T Get<T>(Dictionary<string, T> d, string name, T fallback)
        {
            T v;
            return d.TryGetValue(name, out v) ? v : fallback;
        }

        public void SetColor(string propertyName, Color color) { m_colors[propertyName] = color; }
        public Color GetColor(string propertyName) { return Get(m_colors, propertyName, Color.clear); }
        public void SetTexture(string propertyName, Texture texture) { m_textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return Get(m_textures, propertyName, null); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { m_offsets[propertyName] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(m_offsets, propertyName, Vector2.zero); }
        public void SetTextureScale(string propertyName, Vector2 scale) { m_scales[propertyName] = scale; }
        public Vector2 GetTextureScale(string propertyName) { return Get(m_scales, propertyName, Vector2.one); }
        /// <summary>
        /// This always returns true and sets up nothing for drawing. In Unity the pass is
        /// activated, and a false result means nothing should be rendered.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
