// Stand-in for Unity's assets and scene parts (UnityEngine, UnityEngine.AddressableAssets): textures, sprites, renderers, colliders, lights, particles, the Animator, Addressables.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public TextureFormat format { get; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }
        public Color GetPixel(int x, int y)
            => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given normalized (0..1 of the rect) and kept in pixels, as the engine reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }
    public class BoxCollider : Collider { }

    public class Light : Behaviour { }
    public class ParticleSystem : Component { }

    public struct AnimatorStateInfo
    {
        internal string layerName, stateName;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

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

        public int layerCount => layers.Count;
        public int GetLayerIndex(string layerName) => layers.FindIndex(x => x.name == layerName);
        public string GetLayerName(int layerIndex) => layers[layerIndex].name;

        // Switches the layer (or, with -1, the first layer that has the state) to the state at once.
        // With no normalizedTime the state starts over, or continues if it is already playing.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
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
            if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = l.current == s ? l.normalizedTime : 0f;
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
            return new AnimatorStateInfo { layerName = l.name, stateName = l.current.name, normalizedTime = l.normalizedTime, length = l.current.length };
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
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject>
    {
        readonly TObject result;
        readonly bool succeeded;

        internal AsyncOperationHandle(TObject result, bool succeeded)
        {
            this.result = result;
            this.succeeded = succeeded;
        }

        public TObject Result => result;
        public bool IsDone => true;
        public AsyncOperationStatus Status => succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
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
                if (asset is TObject found) return new AsyncOperationHandle<TObject>(found, true);
                Debug.LogWarning("Addressables: the asset at '" + k + "' is a " + asset.GetType().Name + ", not a " + typeof(TObject).Name + ".");
                return new AsyncOperationHandle<TObject>(default, false);
            }
            Debug.LogWarning("Addressables: no asset registered under the key '" + k + "'.");
            return new AsyncOperationHandle<TObject>(default, false);
        }

        // Stand-in only: makes an asset loadable under the key.
        public static void Register(string key, Object asset) { registry[key] = asset; }
        public static void Clear() { registry.Clear(); }
    }
}
