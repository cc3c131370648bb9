/*
 * Makes a low-resolution copy of a texture by showing it as a UI image sized to a small pixel
 * grid, rendering a camera into a RenderTexture of that size and reading the pixels back.
 * SetupDownscaleProcess sizes the image, render texture and canvas scaler, and CaptureImage must
 * follow it to render once and store the result in capturedImage and on imageUI. DownScaleImage
 * and GetScaledDownImageCached drive this pair from code, and the cached one keeps results per
 * resolution for the last source. Ticking triggerTest runs the same pair on the next Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ScaleDownImage : MonoBehaviour
{
    [SerializeField]
    private Camera captureCamera;

    [SerializeField]
    private Image imageUI;

    [SerializeField]
    private CanvasScaler canvasScaler;

    /// <summary>
    /// Pixel length of the longer output side; the shorter side follows the source aspect ratio.
    /// </summary>
    [SerializeField]
    private int maxImageRes = 20;

    [Space(10)]
    [SerializeField]
    private Sprite image;

    [Space(10)]
    [SerializeField]
    private bool triggerTest;

    private RenderTexture targetRenderTexture;

    private Texture2D inputImage;
    private Texture2D capturedImage;
    private Dictionary<int, Texture2D> cachedScaledVersions = new Dictionary<int, Texture2D>();

    private void Update()
    {
        // Cleared after one run so the test fires once per tick of the box.
        if (triggerTest)
        {
            SetupDownscaleProcess();

            CaptureImage();

            triggerTest = false;
        }
    }

    private void SetupDownscaleProcess()
    {
        // With no sprite assigned, the output stays 1x1.
        int width = 1;
        int height = 1;

        if (image != null)
        {
            float aspect = (float)image.texture.width / (float)image.texture.height;

            // Example with maxImageRes 20: a 400x200 source has aspect 2, giving 20x10; a 200x400
            // source has aspect 0.5, giving 10x20.
            if (aspect >= 1.0f)
            {
                width = maxImageRes;
                height = (int)Mathf.Floor(width / aspect);
            }
            else
            {
                height = maxImageRes;
                width = (int)Mathf.Floor(height * aspect);
            }

            // Very thin images can floor to 0, so both sides are kept at least 1 pixel.
            if (width < 1) { width = 1; }
            if (height < 1) { height = 1; }

            if (imageUI != null)
            {
                imageUI.sprite = image;

                imageUI.rectTransform.sizeDelta = new Vector2(width, height);

                imageUI.preserveAspect = false;
            }
        }

        if (targetRenderTexture != null)
        {
            // The previous texture is released before being replaced on each setup.
            targetRenderTexture.Release();
        }
        targetRenderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        targetRenderTexture.Create();

        if (canvasScaler != null)
        {
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // The reference resolution equals the output size, so the canvas lays out in output
            // pixels, matched along the wider side (height when square).
            canvasScaler.referenceResolution = new Vector2(width, height);

            if (width > height)
            {
                canvasScaler.matchWidthOrHeight = 0.0f;
            }
            else
            {
                canvasScaler.matchWidthOrHeight = 1.0f;
            }
        }

        if (captureCamera != null)
        {
            // Disabled so the camera draws only when Render is called in CaptureImage.
            captureCamera.enabled = false;

            captureCamera.targetTexture = targetRenderTexture;
        }

    }

    private void CaptureImage()
    {
        if (captureCamera != null)
        {
            captureCamera.Render();
        }

        //-- Capture from target RenderTexture
        RenderTexture renderTexture = captureCamera.targetTexture;
        // A new texture every call; cached entries keep references to earlier ones.
        capturedImage = new Texture2D(renderTexture.width, renderTexture.height);

        //-- Set the targetRenderTexture as the current active RenderTexture
        RenderTexture prevRenderTexture = RenderTexture.active;
        // ReadPixels reads from the active RenderTexture, so it is swapped in here and restored
        // after reading.
        RenderTexture.active = renderTexture;

        //-- Capture the pixel data from the targetRenderTexture
        capturedImage.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0);
        capturedImage.Apply();
        capturedImage.wrapMode = TextureWrapMode.Clamp;
        // Point filtering keeps each pixel sharp when the small image is shown enlarged.
        capturedImage.filterMode = FilterMode.Point;

        //-- Restore the RenderTexture that was active before
        RenderTexture.active = prevRenderTexture;

        //-- Create a sprite with the downscaled image and place it on the UI
        Sprite sprite = Sprite.Create(capturedImage, new Rect(0f, 0f, capturedImage.width, capturedImage.height), new Vector2(0.5f, 0.5f));
        sprite.texture.filterMode = FilterMode.Point;
        imageUI.sprite = sprite;
    }

    /// <summary>
    /// Always renders afresh without consulting the cache and returns the same texture it puts on
    /// imageUI.
    /// </summary>
    public Texture2D DownScaleImage(Texture2D sourceImage, int maxResolution)
    {
        //-- Convert this texture into a sprite
        image = Sprite.Create(sourceImage, new Rect(0f, 0f, sourceImage.width, sourceImage.height), new Vector2(0.5f, 0.5f));
        // The sprite no longer shows the cached source, so the next cached call starts afresh.
        inputImage = null;

        //-- Setup the resolution

        maxImageRes = maxResolution;

        SetupDownscaleProcess();

        CaptureImage();

        return capturedImage;
    }

    /// <summary>
    /// A stored result is reused only when sourceImage is the same object as last time and this
    /// maxResolution was rendered before.
    /// </summary>
    public Texture2D GetScaledDownImageCached(Texture2D sourceImage, int maxResolution)
    {
        Texture2D scaledImage = null;

        //-- Check for existing version

        if (inputImage == sourceImage)
        {
            //-- Input image already cached
            if (cachedScaledVersions != null)
            {
                cachedScaledVersions.TryGetValue(maxResolution, out scaledImage);
            }
        }
        else
        {
            //-- Clear cache
            inputImage = sourceImage;
            // A new source drops every size cached for the previous one.
            cachedScaledVersions.Clear();

            //-- Convert this texture into a sprite
            image = Sprite.Create(sourceImage, new Rect(0f, 0f, sourceImage.width, sourceImage.height), new Vector2(0.5f, 0.5f));
        }

        // Reached for a new source or for a resolution not yet cached.
        if (scaledImage == null)
        {
            maxImageRes = maxResolution;
            SetupDownscaleProcess();
            CaptureImage();

            if (capturedImage != null)
            {
                if (cachedScaledVersions == null)
                {
                    cachedScaledVersions = new Dictionary<int, Texture2D>();
                }

                // Later calls with the same source and resolution return this texture without
                // rendering.
                cachedScaledVersions.Add(maxResolution, capturedImage);
            }

            scaledImage = capturedImage;
        }

        return scaledImage;
    }


}
