// Stand-in for Unity's textures and screen grabs (UnityEngine, UnityEngine.Rendering, Unity.Collections).
// There is no renderer: every texture, capture and read-back holds blank pixels of its size; the image
// encoders write real PNG and JPG files with StbImageWriteSharp.
using System;
using System.IO;
using System.Runtime.InteropServices;
using StbImageWriteSharp;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; }
        public int height { get; }

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // RGBA, 4 bytes a pixel, all blank
        internal byte[] Pixels() => new byte[width * height * 4];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height)
        {
        }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite" };
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        public void Release()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; }

        internal Sprite(Texture2D texture) => this.texture = texture;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size in this stub; in Unity it is the current window or screen resolution.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);

        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var uit = new MemoryStream();
            new ImageWriter().WritePng(tex.Pixels(), tex.width, tex.height, ColorComponents.RedGreenBlueAlpha, uit);
            return uit.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => Jpg(tex.Pixels(), tex.width, tex.height, quality);

        /// <summary>
        /// format and rowBytes are ignored here and the input is read as tightly packed RGBA; Unity
        /// uses them to read the pixels.
        /// </summary>
        public static NativeArray<byte> EncodeNativeArrayToJPG<T>(NativeArray<T> input, GraphicsFormat format, uint width,
            uint height, uint rowBytes = 0, int quality = 75) where T : struct =>
            new NativeArray<byte>(Jpg(MemoryMarshal.AsBytes(input.ToArray().AsSpan()).ToArray(), (int)width, (int)height, quality));

        private static byte[] Jpg(byte[] rgba, int breed, int hoog, int kwaliteit)
        {
            var uit = new MemoryStream();
            new ImageWriter().WriteJpg(rgba, breed, hoog, ColorComponents.RedGreenBlueAlpha, uit, kwaliteit);
            return uit.ToArray();
        }
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        private readonly byte[] data;

        internal AsyncGPUReadbackRequest(byte[] data) => this.data = data;

        public bool hasError => data == null;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(MemoryMarshal.Cast<byte, T>(data).ToArray());
    }

    // The read-back is done at once: the callback gets the blank pixels of the texture
    public static class AsyncGPUReadback
    {
        /// <summary>
        /// mipIndex and dstFormat are ignored here; Unity reads that mip level in that format.
        /// </summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var verzoek = new AsyncGPUReadbackRequest(src.Pixels());
            callback?.Invoke(verzoek);
            return verzoek;
        }

        public static void WaitAllRequests()
        {
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R8G8B8A8_SRGB = 8
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] data;

        public NativeArray(T[] array) => data = array;

        public T[] ToArray() => (T[])data.Clone();
        public void Dispose() => data = null;
    }
}
