// Stand-in of the Unity engine's Camera, textures, compute shaders and GPU readback, for building and running the
// project outside Unity. Nothing is drawn: camera maths are real, textures and buffers hold their data, and a compute
// shader's dispatch runs whatever kernel the host has given it (the GPU side is the host's).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>Counts Render calls; nothing is drawn.</summary>
        public int renderCount { get; private set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        public float aspect { get => aspectOverride ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); set => aspectOverride = value; }
        float? aspectOverride;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public void Render() => renderCount++;

        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var clip = projectionMatrix * worldToCameraMatrix * new Vector4(p.x, p.y, p.z, 1f);
            var eye = worldToCameraMatrix.MultiplyPoint3x4(p);
            float w = Mathf.Abs(clip.w) < 1e-12f ? 1e-12f : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -eye.z);
        }
        /// <summary>
        /// Scales viewport coordinates by the pixel size only and ignores rect.x and rect.y,
        /// whereas Unity adds the camera's pixel offset on screen.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            var ndc = new Vector4(v.x * 2f - 1f, v.y * 2f - 1f, 0f, 1f);
            // Find the point at eye depth v.z along the viewport ray.
            var near = inv * new Vector4(ndc.x, ndc.y, -1f, 1f);
            var far = inv * new Vector4(ndc.x, ndc.y, 1f, 1f);
            Vector3 a = (Vector3)near / near.w, b = (Vector3)far / far.w;
            var dir = (b - a);
            float da = -worldToCameraMatrix.MultiplyPoint3x4(a).z, db = -worldToCameraMatrix.MultiplyPoint3x4(b).z;
            float t = Mathf.Abs(db - da) < 1e-12f ? 0f : (v.z - da) / (db - da);
            return a + dir * t;
        }
        public Ray ViewportPointToRay(Vector3 v)
        {
            var a = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            var b = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
            return new Ray(a, (b - a).normalized);
        }
        /// <summary>
        /// Likewise ignores rect.x and rect.y, where Unity first subtracts the camera's pixel
        /// offset.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(new Vector3(s.x / pixelWidth, s.y / pixelHeight, 0));
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, unlike Unity's read-only Screen.width and Screen.height, which report the
        /// actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public partial struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Holds one uint a texel, which is what the project's readbacks ask for.</summary>
    public partial class RenderTexture : Texture
    {
        public uint[] data;
        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
            data = new uint[width * height];
        }
    }

    public enum ComputeBufferType { Structured = 16 }

    /// <summary>A buffer that keeps its elements as bytes, so SetData and GetData work for any struct type.</summary>
    public partial class ComputeBuffer : IDisposable
    {
        internal byte[] bytes;
        public int count { get; }
        public int stride { get; }
        public bool released { get; private set; }
        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count; this.stride = stride;
            bytes = new byte[count * stride];
        }
        /// <summary>
        /// Only sets the flag and keeps the bytes, whereas Unity frees the buffer's GPU memory.
        /// </summary>
        public void Release() { released = true; }
        public void Dispose() => Release();

        public void SetData(Array data) => SetData(data, 0, 0, data.Length);
        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            int size = Buffer.ByteLength(data) / Math.Max(1, data.Length);
            Buffer.BlockCopy(data, managedBufferStartIndex * size, bytes, computeBufferStartIndex * size, count * size);
        }
    }

    /// <summary>A compute shader asset. Its kernels are whatever the host registers under their names (none by
    /// default: a blank shader); Dispatch calls the kernel with this shader's bound buffers, textures and values.</summary>
    public partial class ComputeShader : Object
    {
        public delegate void Kernel(ComputeShader shader, int groupsX, int groupsY, int groupsZ);
        readonly List<string> kernelNames = new List<string>();
        public readonly Dictionary<string, Kernel> Kernels = new Dictionary<string, Kernel>();
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly Dictionary<(int, string), object> Bindings = new Dictionary<(int, string), object>();
        /// <summary>Kernels dispatched, in order, by name.</summary>
        public readonly List<string> Dispatches = new List<string>();

        /// <summary>
        /// Gives an index to any name and adds unknown names, unlike Unity, which throws when the
        /// shader has no kernel of that name.
        /// </summary>
        public int FindKernel(string name)
        {
            int i = kernelNames.IndexOf(name);
            if (i >= 0) return i;
            kernelNames.Add(name);
            return kernelNames.Count - 1;
        }
        public void SetInt(string name, int value) => Values[name] = value;
        public void SetBuffer(int kernel, string name, ComputeBuffer buffer) => Bindings[(kernel, name)] = buffer;
        public void SetTexture(int kernel, string name, Texture texture) => Bindings[(kernel, name)] = texture;
        public T Get<T>(string kernel, string name) where T : class => Bindings.TryGetValue((FindKernel(kernel), name), out var v) ? v as T : null;
        public void Dispatch(int kernel, int groupsX, int groupsY, int groupsZ)
        {
            var name = kernelNames[kernel];
            Dispatches.Add(name);
            if (Kernels.TryGetValue(name, out var k)) k(this, groupsX, groupsY, groupsZ);
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>The readback is served at once, with the data the buffer or texture holds now.</summary>
    public struct AsyncGPUReadbackRequest
    {
        internal byte[] bytes;
        public bool hasError { get; internal set; }
        /// <summary>
        /// On a request with an error this returns an empty array, unlike Unity, which throws when
        /// the data is not available.
        /// </summary>
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf<T>();
            var result = new T[bytes == null ? 0 : bytes.Length / size];
            if (bytes != null) Buffer.BlockCopy(bytes, 0, result, 0, result.Length * size);
            return new NativeArray<T>(result, Allocator.Temp);
        }
    }

    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var r = new AsyncGPUReadbackRequest { bytes = src == null || src.released ? null : (byte[])src.bytes.Clone(), hasError = src == null || src.released };
            callback?.Invoke(r);
            return r;
        }
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            // mipIndex is ignored and only a RenderTexture's data is read, so any other texture
            // reports an error here, while Unity reads back the requested mip of other GPU
            // textures too.
            var data = (src as RenderTexture)?.data;
            var r = new AsyncGPUReadbackRequest { hasError = data == null };
            if (data != null) { r.bytes = new byte[data.Length * 4]; Buffer.BlockCopy(data, 0, r.bytes, 0, r.bytes.Length); }
            callback?.Invoke(r);
            return r;
        }
    }
}
