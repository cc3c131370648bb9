/*
 * Loads generated PNGs through the local-image controls at a chosen size, then checks the
 * processed texture. The tests cover output dimensions, which source pixel each output pixel
 * takes, reuse of the result per size, and that a direct DownScaleImage call on another texture
 * leaves the cached result alone.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProcessTests : HostTest
{
    /// <summary>
    /// Re-read on every access, so after each Run it reflects the currently shown processed
    /// texture.
    /// </summary>
    private Texture2D Processed => Find<Image>("LocalImageProcessed").sprite.texture;

    private void Load(int width, int height, int size)
    {
        Run($"type LocalPath {LocalImageTests.WritePng(width, height)}", "click FetchLocal", $"slide LocalSize {size}");
    }

    [Fact]
    public void ScalesDownBySamplingEachOutputPixelsCentre()
    {
        Load(40, 20, 10);
        Assert.Equal(10, Processed.width);
        Assert.Equal(5, Processed.height);
        Assert.Equal("10", Find<TextMeshProUGUI>("LocalSizeText").text);
        Color[] source = Find<Image>("LocalImage").sprite.texture.GetPixels(), output = Processed.GetPixels();
        for (int y = 0; y < 5; y++)
            for (int x = 0; x < 10; x++)
                Assert.Equal(source[(y * 4 + 2) * 40 + x * 4 + 2], output[y * 10 + x]);
    }

    [Fact]
    public void CachesPerSizeUntilANewPictureComes()
    {
        Load(40, 20, 10);
        Texture2D first = Processed;
        Run("slide LocalSize 20", "slide LocalSize 10");
        Assert.Same(first, Processed);

        Load(8, 4, 10);
        Assert.NotSame(first, Processed);
        Assert.Equal(5, Processed.height);
    }

    [Fact]
    public void ADirectDownscaleOfAnotherPictureNeitherLeaksNorSpoilsTheCache()
    {
        Load(40, 20, 10);
        Texture2D source = Find<Image>("LocalImage").sprite.texture;
        RenderTexture target = Find<Camera>("CaptureCamera").targetTexture;
        Texture2D other = new Texture2D(4, 4);
        other.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
        Find<ScaleDownImage>("CaptureCamera").DownScaleImage(other, 4);
        // After the direct call, the capture target's "pixels" field is expected to be empty
        // again.
        Assert.Null(Field(target, "pixels"));

        Run("slide LocalSize 20");
        // At size 20 the factor is 2, so output[0] samples source (1, 1), index 1*40+1 = 41.
        Assert.Equal(source.GetPixels()[41], Processed.GetPixels()[0]);
    }

    [Fact]
    public void TheLongerSideTakesTheSizeAndTheShorterIsAtLeastOne()
    {
        Load(20, 40, 10);
        Assert.Equal(5, Processed.width);
        Assert.Equal(10, Processed.height);

        // 100x2 at size 10 would give a height of 0.2, which is raised to 1.
        Load(100, 2, 10);
        Assert.Equal(10, Processed.width);
        Assert.Equal(1, Processed.height);
    }
}
