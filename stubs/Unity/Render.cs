// Stand-in for what UnityEngine draws: renderers, materials (keeping their properties), meshes (keeping their
// arrays), blank textures and sprites, cameras that render nothing, lights and the animator's parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Material, Mesh and Animator store what is set on them and return it. Renderer.bounds moves
    /// the mesh's or skinned renderer's local box into world space and scales its size by the
    /// absolute lossy scale.
    /// </summary>
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum LightType { Spot, Directional, Point }
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for a shader name it cannot find; this stub always returns a new
        /// Shader with that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }
        internal override Object CloneObject() => new Material(this);

        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetColor(string property, Color value) => properties[property] = value;
        public Color GetColor(string property) => properties.TryGetValue(property, out object v) && v is Color c ? c : Color.black;
        public void SetFloat(string property, float value) => properties[property] = value;
        public float GetFloat(string property) => properties.TryGetValue(property, out object v) && v is float f ? f : 0f;
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public Texture GetTexture(string property) => properties.TryGetValue(property, out object v) ? v as Texture : null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool forceRenderingOff;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material sharedMaterial;
        bool ownsMaterial;

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownsMaterial = true; }
        }

        internal override Component CloneFor(GameObject go)
        {
            var r = (Renderer)base.CloneFor(go);
            r.ownsMaterial = false;
            return r;
        }

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        internal virtual Transform BoundsSpace => transform;
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Vector3 s = BoundsSpace.lossyScale;
                return new Bounds(BoundsSpace.TransformPoint(local.center),
                    Vector3.Scale(local.size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds { get { Mesh m = GetComponent<MeshFilter>()?.sharedMesh; return m ? m.bounds : base.LocalBounds; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public Bounds localBounds;
        public SkinQuality quality;
        public bool updateWhenOffscreen;
        internal override Bounds LocalBounds => localBounds;
        internal override Transform BoundsSpace => rootBone ? rootBone : transform;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth, endWidth;
        public bool useWorldSpace;
        public Color startColor, endColor;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class ParticleSystemRenderer : Renderer { }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        public IndexFormat indexFormat;
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetTangents(List<Vector4> v) => tangents = v.ToArray();
        /// <summary>
        /// The channel argument is ignored and every call overwrites uv, whereas Unity writes the
        /// UV channel it is given.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) => uv = v.ToArray();
        /// <summary>
        /// The submesh argument is ignored and triangles is replaced whole, whereas Unity sets only
        /// that submesh's indices.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh)
        {
            if (t.Any(i => i < 0 || i >= vertices.Length)) throw new ArgumentException("Mesh.SetTriangles: an index is out of the vertex range.");
            triangles = t.ToArray();
        }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (Vector3 v in vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// Unity computes tangents from the normals and UVs; here every tangent is zero.
        /// </summary>
        public void RecalculateTangents() => tangents = new Vector4[vertices.Length];
        /// <summary>
        /// Empty: unlike Unity, the mesh stays readable even when markNoLongerReadable is true.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        /// <summary>
        /// The format and mipChain arguments are ignored; there are no mip levels, only
        /// width*height pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void Apply() { }
        /// <summary>Reads from RenderTexture.active, which is blank here.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>Takes a PNG's size from its header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity also decodes JPG data; this stub returns false for it and leaves the texture's
            // size unchanged.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static class Graphics
    {
        /// <summary>
        /// Empty, unlike Unity's Blit, which copies source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public float pixelsPerUnit = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture ? texture.name : "" };
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public bool orthographic;
        public float orthographicSize, nearClipPlane, farClipPlane;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public RenderTexture targetTexture;
        public bool CompareTag(string tag) => gameObject.tag == tag;
        /// <summary>Renders nothing: there is no renderer here.</summary>
        public void Render() { }
    }

    public class Light : Behaviour
    {
        public LightType type;
        public float intensity;
    }

    public class AnimationClip : Object { }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();
        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            animationClips = controller.animationClips;
            name = controller.name;
        }
        public AnimationClip this[AnimationClip original]
        {
            get => overrides.TryGetValue(original, out AnimationClip c) ? c : original;
            set => overrides[original] = value;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    /// <summary>Keeps its parameters, layer weights and the state each layer was told to play; it animates nothing.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, string> layerStates = new Dictionary<int, string>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorCullingMode cullingMode;
        public bool applyRootMotion;
        public string[] layerNames = new string[0];

        /// <summary>
        /// Unity hashes names with its own function; string.GetHashCode gives ids that differ from
        /// Unity's.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
        public int GetLayerIndex(string layerName) => Array.IndexOf(layerNames, layerName);
        /// <summary>
        /// Always false, whereas Unity reports whether the layer is mid-transition.
        /// </summary>
        public bool IsInTransition(int layer) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = layerStates.TryGetValue(layer, out string s) ? s : "" };
        public void Play(string stateName, int layer) => layerStates[layer] = stateName;
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) => layerStates[layer] = stateName;
        public void CrossFadeInFixedTime(string stateName, float duration) => layerStates[0] = stateName;
        public void CrossFadeInFixedTime(string stateName, float duration, int layer) => layerStates[layer] = stateName;
        public void Rebind() { }
        public void Update(float deltaTime) { }
    }
}
