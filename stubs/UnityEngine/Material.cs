// Stand-in for the Unity engine's Material and Shader (UnityEngine), for running the game's scripts off-engine: stored values only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [NonSerialized] Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] Dictionary<string, Color> colors = new Dictionary<string, Color>();
        [NonSerialized] Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get; set; }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        /// <summary>
        /// Any property name is accepted, and a name never set gives white without consulting the
        /// shader, unlike Unity, which reads the shader's properties and reports names the shader
        /// lacks.
        /// </summary>
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out var c) ? c : Color.white;
        public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out var t) ? t : null;
    }

    public sealed class Shader : Object { }
}
