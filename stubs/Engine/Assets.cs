// Stand-in for Unity's assets and scene parts (UnityEngine, UnityEngine.AddressableAssets): textures, sprites, renderers, colliders, lights, particles, the Animator, Addressables.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    // Textures and sprites are only made, never read back: their pixels and data aren't kept.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite();
    }

    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }

    public class Collider : Component { }
    public class BoxCollider : Collider { }

    public class Light : Behaviour { }
    public class ParticleSystem : Component { }

    public struct AnimatorStateInfo
    {
        internal string layerName, stateName;
        public float normalizedTime { get; internal set; }

        // The state's own name, or "Layer.State".
        public bool IsName(string name)
            => stateName != null && (name == stateName || name == layerName + "." + stateName);
    }

    public class Animator : Behaviour
    {
        class State
        {
            public string name;
            public float length;
            public Dictionary<string, Func<float, float>> curves = new Dictionary<string, Func<float, float>>();
            public State Copy() => new State { name = name, length = length, curves = new Dictionary<string, Func<float, float>>(curves) };
        }

        class Layer
        {
            public string name;
            public List<State> states = new List<State>();
            public State current;
            public float normalizedTime;

            public Layer Copy()
            {
                var l = new Layer { name = name, normalizedTime = normalizedTime };
                foreach (State s in states) { State c = s.Copy(); l.states.Add(c); if (s == current) l.current = c; }
                return l;
            }
        }

        List<Layer> layers = new List<Layer>();
        Dictionary<string, float> floats = new Dictionary<string, float>();

        // Stand-in only: declares a state of a layer (layers are made in order of first mention; a layer's first
        // state is where it starts). A curve, named like a float parameter, gives its value over normalized time.
        // Declaring the same state again updates its length and adds the curve.
        public void DefineState(string layer, string state, float length, string curve = null, Func<float, float> curveOfNormalizedTime = null)
        {
            Layer l = layers.Find(x => x.name == layer);
            if (l == null) { l = new Layer { name = layer }; layers.Add(l); }
            State s = l.states.Find(x => x.name == state);
            if (s == null) { s = new State { name = state }; l.states.Add(s); }
            s.length = length;
            if (curve != null) s.curves[curve] = curveOfNormalizedTime ?? (_ => 0f);
            if (l.current == null) l.current = s;
        }

        public int GetLayerIndex(string layerName) => layers.FindIndex(x => x.name == layerName);

        // Switches the layer (or, with -1, the first layer that has the state) to the state at once.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            Layer l = null;
            State s = null;
            if (layer >= 0 && layer < layers.Count) { l = layers[layer]; s = l.states.Find(x => x.name == stateName); }
            else if (layer == -1)
                foreach (Layer each in layers)
                    if ((s = each.states.Find(x => x.name == stateName)) != null) { l = each; break; }
            if (s == null)
            {
                Debug.LogWarning("Animator.Play: state '" + stateName + "' could not be found (layer " + layer + ") on '" + name + "'.");
                return;
            }
            l.current = s;
            l.normalizedTime = Math.Clamp(normalizedTime, 0f, 1f);
        }

        public void SetFloat(string name, float value) { floats[name] = value; }

        // A curve carried by the current state of some layer wins over the parameter's set value.
        public float GetFloat(string name)
        {
            foreach (Layer l in layers)
                if (l.current != null && l.current.curves.TryGetValue(name, out Func<float, float> curve)) return curve(l.normalizedTime);
            return floats.TryGetValue(name, out float v) ? v : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= layers.Count || layers[layerIndex].current == null) return default;
            Layer l = layers[layerIndex];
            return new AnimatorStateInfo { layerName = l.name, stateName = l.current.name, normalizedTime = l.normalizedTime };
        }

        internal void Advance(float deltaTime)
        {
            foreach (Layer l in layers)
                if (l.current != null)
                    l.normalizedTime = l.current.length > 0f ? Math.Min(1f, l.normalizedTime + deltaTime / l.current.length) : 1f;
        }

        internal override void AfterClone()
        {
            layers = layers.ConvertAll(l => l.Copy());
            floats = new Dictionary<string, float>(floats);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        readonly TObject result;

        internal AsyncOperationHandle(TObject result) { this.result = result; }

        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        // Loading is immediate here: the handle is complete at once.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = key?.ToString();
            if (k != null && registry.TryGetValue(k, out Object asset))
            {
                if (asset is TObject found) return new AsyncOperationHandle<TObject>(found);
                Debug.LogWarning("Addressables: the asset at '" + k + "' is a " + asset.GetType().Name + ", not a " + typeof(TObject).Name + ".");
                return default;
            }
            Debug.LogWarning("Addressables: no asset registered under the key '" + k + "'.");
            return default;
        }

        // Stand-in only: makes an asset loadable under the key.
        public static void Register(string key, Object asset) { registry[key] = asset; }
        public static void Clear() { registry.Clear(); }
    }
}
