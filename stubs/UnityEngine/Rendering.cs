// Stand-in for the Unity engine: textures, sprites, the camera, renderers and the clipboard.
// Nothing is drawn to a screen; Camera.Render only samples UI images into its target texture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object
    {
        internal Color[] pixels;
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        protected void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    /// <summary>Pixels are stored bottom row first, as in Unity.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        public void Apply() { }

        /// <summary>Decodes PNG, JPEG, BMP or GIF bytes through System.Drawing and takes their size.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                using (Bitmap bitmap = new Bitmap(new MemoryStream(data)))
                {
                    Resize(bitmap.Width, bitmap.Height);
                    BitmapData locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    int[] argb = new int[width * height];
                    for (int row = 0; row < height; row++)
                    {
                        Marshal.Copy(locked.Scan0 + row * locked.Stride, argb, row * width, width);
                    }
                    bitmap.UnlockBits(locked);
                    for (int i = 0; i < argb.Length; i++)
                    {
                        int topRow = i / width;
                        int value = argb[i];
                        pixels[(height - 1 - topRow) * width + i % width] = new Color(
                            ((value >> 16) & 255) / 255f, ((value >> 8) & 255) / 255f, (value & 255) / 255f, ((value >> 24) & 255) / 255f);
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>Copies a block of RenderTexture.active into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    pixels[(destY + y) * width + destX + x] = active.pixels[((int)source.y + y) * active.width + (int)source.x + x];
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { Resize(width, height); }

        public bool Create() => true;

        /// <summary>Frees the pixels, as Unity frees the texture's memory.</summary>
        public void Release() => pixels = null;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60;

        /// <summary>A perspective ray through a point in pixels from the bottom left of the screen or the target.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float screenWidth = targetTexture != null ? targetTexture.width : Screen.width;
            float screenHeight = targetTexture != null ? targetTexture.height : Screen.height;
            float halfHeight = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 local = new Vector3(
                (position.x / screenWidth * 2 - 1) * halfHeight * screenWidth / screenHeight,
                (position.y / screenHeight * 2 - 1) * halfHeight,
                1);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>
        /// Clears the target, then draws each active UI image of a canvas that renders to this camera,
        /// its sprite stretched over the whole target and sampled at each pixel's centre.
        /// </summary>
        public void Render()
        {
            if (targetTexture == null) return;
            Color[] target = targetTexture.pixels;
            for (int i = 0; i < target.Length; i++) target[i] = Color.clear;
            IEnumerable<UI.Image> images = Component.all.OfType<UI.Image>().Where(image => image.isActiveAndEnabled && image.sprite != null);
            foreach (UI.Image image in images.Where(image => FindCanvas(image.transform)?.worldCamera == this))
            {
                Sprite sprite = image.sprite;
                for (int y = 0; y < targetTexture.height; y++)
                {
                    int sourceY = (int)sprite.rect.y + (int)((y + 0.5f) / targetTexture.height * sprite.rect.height);
                    for (int x = 0; x < targetTexture.width; x++)
                    {
                        int sourceX = (int)sprite.rect.x + (int)((x + 0.5f) / targetTexture.width * sprite.rect.width);
                        target[y * targetTexture.width + x] = sprite.texture.pixels[sourceY * sprite.texture.width + sourceX];
                    }
                }
            }
        }

        private static Canvas FindCanvas(Transform transform)
        {
            for (; transform != null; transform = transform.parent)
            {
                Canvas canvas = transform.gameObject.GetComponent<Canvas>();
                if (canvas != null) return canvas;
            }
            return null;
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : Color.clear;
    }

    public class Renderer : Component
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => colors = new Dictionary<string, Color>(properties.colors);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.colors = new Dictionary<string, Color>(colors);
    }

    public class MeshRenderer : Renderer { }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class TextEditor
    {
        public string text { get; set; } = "";

        /// <summary>Puts the system clipboard's text in, through Windows Forms.</summary>
        public void Paste()
        {
            text = System.Windows.Forms.Clipboard.GetText();
        }
    }
}
