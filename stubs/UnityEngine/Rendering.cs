// Stand-in for UnityEngine's rendering types (meshes, renderers, materials, shaders, textures, Graphics, GL): they keep the values they are given and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Mesh : Object
    {
        Vector3[] mVertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;

        // Setting the vertices recalculates the bounds, as the engine does.
        public Vector3[] vertices
        {
            // This returns the stored array itself, so editing its elements changes the mesh;
            // Unity's getter returns a copy.
            get { return mVertices; }
            set
            {
                mVertices = value;
                if (value.Length == 0)
                {
                    bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
                    return;
                }
                Vector3 min = value[0], max = value[0];
                foreach (Vector3 v in value)
                {
                    min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                    max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
                }
                bounds = new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal void CopyTo(Mesh mesh)
        {
            mesh.vertices = (Vector3[])mVertices.Clone();
            mesh.triangles = (int[])triangles.Clone();
            mesh.uv = (Vector2[])uv.Clone();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        bool mOwned;

        // The filter's own copy of its mesh, made on first use as the engine does.
        public Mesh mesh
        {
            get
            {
                if (!mOwned || sharedMesh == null)
                {
                    Mesh own = new Mesh();
                    if (sharedMesh != null)
                        sharedMesh.CopyTo(own);
                    sharedMesh = own;
                    mOwned = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                mOwned = true;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        public bool useLightProbes = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        /// <summary>
        /// Unity's sharedMaterials and materials getters hand back copies of the array, while this
        /// field and the materials getter below give the array itself.
        /// </summary>
        public Material[] sharedMaterials = new Material[0];
        bool mOwned;

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new Material[] { value }; }
        }

        // The renderer's own copies of its materials, made on first use as the engine does.
        public Material[] materials
        {
            get
            {
                if (!mOwned)
                {
                    sharedMaterials = System.Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m));
                    mOwned = true;
                }
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                mOwned = true;
            }
        }

        public Material material
        {
            get
            {
                if (sharedMaterials.Length == 0)
                    materials = new Material[] { new Material() };
                return materials[0];
            }
            set { materials = new Material[] { value }; }
        }

        // Built from the transform's mapping of the axes, so scale and the whole hierarchy are included.
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Transform t = transform;
                Vector3 o = t.TransformPoint(new Vector3(0, 0, 0));
                Matrix4x4 m = new Matrix4x4();
                m.SetColumn(0, t.TransformPoint(new Vector3(1, 0, 0)) - o);
                m.SetColumn(1, t.TransformPoint(new Vector3(0, 1, 0)) - o);
                m.SetColumn(2, t.TransformPoint(new Vector3(0, 0, 1)) - o);
                m.SetColumn(3, new Vector4(o.x, o.y, o.z, 1));
                return m;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone;
        public Mesh sharedMesh;

        // Bakes the current pose; with no skinning, the pose is the shared mesh itself.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null)
                sharedMesh.CopyTo(mesh);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Shader : Object
    {
        static Dictionary<string, int> sIds = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!sIds.TryGetValue(name, out id))
            {
                id = sIds.Count + 1;
                sIds[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> mProperties = new Dictionary<int, object>();
        HashSet<string> mKeywords = new HashSet<string>();
        public int renderQueue = 2000;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            mProperties = new Dictionary<int, object>(source.mProperties);
            mKeywords = new HashSet<string>(source.mKeywords);
        }

        T Get<T>(int nameID)
        {
            object value;
            return mProperties.TryGetValue(nameID, out value) ? (T)value : default(T);
        }

        public Texture mainTexture
        {
            get { return GetTexture(Shader.PropertyToID("_MainTex")); }
            set { SetTexture(Shader.PropertyToID("_MainTex"), value); }
        }

        /// <summary>
        /// This is true only for properties set on this material; Unity's HasProperty asks whether
        /// the material's shader declares the property.
        /// </summary>
        public bool HasProperty(int nameID) { return mProperties.ContainsKey(nameID); }
        public void EnableKeyword(string keyword) { mKeywords.Add(keyword); }
        public void DisableKeyword(string keyword) { mKeywords.Remove(keyword); }
        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
        public void SetColor(int nameID, Color color) { mProperties[nameID] = color; }
        public void SetFloat(int nameID, float value) { mProperties[nameID] = value; }
        public void SetMatrix(int nameID, Matrix4x4 matrix) { mProperties[nameID] = matrix; }
        public void SetTexture(int nameID, Texture texture) { mProperties[nameID] = texture; }
        public void SetTexture(string name, Texture texture) { SetTexture(Shader.PropertyToID(name), texture); }
        public void SetVector(int nameID, Vector4 vector) { mProperties[nameID] = vector; }
        public void SetVector(string name, Vector4 vector) { SetVector(Shader.PropertyToID(name), vector); }
    }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        Color32[] mPixels = new Color32[0];

        public Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            // The format and mipmap arguments are ignored, and pixels are always kept as Color32,
            // while Unity stores the texture in the format asked for.
            mPixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() { return (Color32[])mPixels.Clone(); }
        public void SetPixels32(Color32[] colors) { mPixels = (Color32[])colors.Clone(); }

        public void SetPixel(int x, int y, Color color)
        {
            mPixels[y * width + x] = new Color32((byte)(color.r * 255 + 0.5f), (byte)(color.g * 255 + 0.5f), (byte)(color.b * 255 + 0.5f), (byte)(color.a * 255 + 0.5f));
        }

        // Uploads the pixels to the graphics card; nothing to upload.
        public void Apply()
        {
        }

        // Reads from the render target; nothing is drawn, so the pixels come out black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    mPixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create()
        {
            // This always reports success and allocates nothing, while Unity's Create makes the
            // texture on the graphics card and can fail.
            return true;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Every call here builds a new texture, and ReleaseTemporary keeps nothing, while
            // Unity hands back a pooled texture when a matching one was released.
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void DiscardContents()
        {
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
        }
    }

    // Draws nothing.
    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) { }
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Viewport(Rect pixelRect) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }

    // Records nothing; executing it draws nothing.
    public class CommandBuffer : System.IDisposable
    {
        public void Clear() { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { }
        public void Dispose() { }
    }
}
