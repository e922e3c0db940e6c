// Stand-in for UnityEngine's rendering, audio and physics components (engine): plain holders of what is set.
// There is no world geometry, so raycasts hit nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum PrimitiveType { Sphere }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum AudioRolloffMode { Linear }
    public enum AudioDataLoadState { Unloaded, Loaded }
    public enum QueryTriggerInteraction { Ignore }

    public partial class GameObject
    {
        // A sphere: a MeshFilter, a MeshRenderer and a Collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var gameObject = new GameObject(type.ToString());
            // The collider added is the base Collider type, and the mesh has a name but no
            // vertices or triangles, whereas Unity adds a SphereCollider and a full sphere mesh.
            gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            gameObject.AddComponent<MeshRenderer>();
            gameObject.AddComponent<Collider>();
            return gameObject;
        }
    }

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader, made and cached on first request, unlike Unity, where Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader)) s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    // Every property name is taken (as if the shader declared it) and its value held.
    public partial class Material : Object
    {
        internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        internal readonly HashSet<string> m_keywords = new HashSet<string>();

        internal readonly Shader m_shader;

        public Material(Shader shader) { m_shader = shader; }
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color value) => m_values[name] = value;
        public void SetFloat(string name, float value) => m_values[name] = value;
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public void MarkDynamic() { }
        /// <summary>
        /// Both bodies are empty: Unity's RecalculateBounds computes the mesh bounds from its
        /// vertices, which this stub never does.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material[] materials { get; set; } = new Material[0];
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class LineRenderer : Renderer
    {
        internal Vector3[] m_positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public int positionCount
        {
            get => m_positions.Length;
            set => System.Array.Resize(ref m_positions, System.Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_positions.Length; i++) m_positions[i] = positions[i];
        }
    }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; }
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public partial class AudioClip : Object
    {
        // A blank clip: no samples.
        public float length => 0f;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public bool LoadAudioData()
        {
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float reverbZoneMix { get; set; } = 1f;
        public float time { get; set; }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public partial class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
    }

    public partial class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
    }

    public partial struct RaycastHit
    {
        public Collider collider => null;
    }

    public static partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) => 0;
    }
}
