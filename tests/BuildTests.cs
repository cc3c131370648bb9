/*
 * Builds pictures end to end through the host's text commands and checks what the builder leaves
 * in the scene. That means one block per pixel under ImagePixels, coloured and placed on a grid,
 * and a PlacementBox sized around them with walls and ground, along with the camera and UI state
 * around a build. Build drives the local-image panel from path to build. Most tests then read
 * blocks through ActiveBlocks, which keeps child order and skips deactivated blocks. A few tests
 * call SetupBuildBasic, SetupBuildAdvanced and TryBuildImage on the builder directly, to pass
 * scale and other arguments and to call them while a build is still running.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BuildTests : HostTest
{
    private BuildImageFromObjects Builder => Find<BuildImageFromObjects>("Builder");
    private Transform Pixels => Host.Scene.Find("ImagePixels").transform;
    /// <summary>
    /// Inactive children are filtered out because a smaller picture leaves surplus blocks in place
    /// but deactivated.
    /// </summary>
    private Transform[] ActiveBlocks => Enumerable.Range(0, Pixels.childCount).Select(Pixels.GetChild).Where(b => b.gameObject.activeSelf).ToArray();
    private Bounds Box => Find<AdjustableBoundingBox>("PlacementBox").GetBounds();

    /// <summary>
    /// Every call here passes the picture width as the size, and each ends with a 0.2 s wait so
    /// assertions run after the build has had frames to progress.
    /// </summary>
    private void Build(int width, int height, int size)
    {
        Run("click OpenImageSelect", $"type LocalPath {LocalImageTests.WritePng(width, height)}", "click FetchLocal", $"slide LocalSize {size}", "click BuildLocal", "wait 0.2");
    }

    private static Color ColorOf(Transform block)
    {
        MaterialPropertyBlock properties = new MaterialPropertyBlock();
        block.GetComponent<Renderer>().GetPropertyBlock(properties);
        return properties.GetColor("_Color");
    }

    [Fact]
    public void BuildsOneBlockPerPixelInABoxThatFits()
    {
        // A 40 by 20 picture gives 40 × 20 = 800 blocks. Index 41 is row 1, column 1 (41 = 1 × 40
        // + 1), so block 41 sits one unit right of and one above block 0, and each carries its own
        // pixel's colour.
        Build(40, 20, 40);
        Color[] pixels = Find<Image>("LocalImageProcessed").sprite.texture.GetPixels();
        Transform[] blocks = ActiveBlocks;
        Assert.Equal(800, blocks.Length);
        Assert.Equal(pixels[0], ColorOf(blocks[0]));
        Assert.Equal(pixels[41], ColorOf(blocks[41]));
        // x = -19.5 = -40/2 + 0.5 centres the 40-wide row on x = 0 with unit spacing, the first
        // block half a unit in from the edge.
        Assert.Equal(new Vector3(-19.5f, 0.5f, 9.5f), blocks[0].position);
        Assert.Equal(new Vector3(-18.5f, 1.5f, 9.5f), blocks[41].position);
        // The box is 4 wider and 4 taller than the 40 by 20 picture; its centre y of 12 is half
        // its 24 height, so its floor is at y = 0.
        Assert.Equal(new Vector3(44, 24, 22), Box.size);
        Assert.Equal(new Vector3(0, 12, 0), Box.center);
        // After a build the image-select window can no longer be closed, while the gravity and
        // rebuild controls are usable.
        Assert.False(Find<Button>("CloseImageSelect").interactable);
        Assert.True(Find<Slider>("Gravity").interactable);
        Assert.True(Find<Button>("Rebuild").interactable);
        // The camera ends at the box's centre height and at z = -11, the box's front face (centre
        // 0, depth 22).
        Assert.Equal(new Vector3(0, 12, -11), Find<Camera>("Main Camera").transform.position);
    }

    [Fact]
    public void WallsAndGroundFollowTheBoxAndTheManualSwitchUpdatesOnce()
    {
        Build(40, 20, 40);
        Transform box = Host.Scene.Find("PlacementBox").transform;
        Transform wall = Host.Scene.Find("BoundsColliderPositiveX").transform;
        // 22.5 is the box's half width 22 plus half the wall's 1-unit thickness; the wall's 26 by
        // 24 is the box's 24 by 22 plus 2 in each direction.
        Assert.Equal(new Vector3(22.5f, 0, 0), wall.localPosition);
        Assert.Equal(new Vector3(1, 26, 24), wall.localScale);
        Transform ground = box.GetChild(6);
        Assert.Equal("GroundInside", ground.name);
        // The ground, child 6 of the box, sits half a unit below the box floor: -24/2 - 0.5.
        Assert.Equal(new Vector3(0, -12.5f, 0), ground.localPosition);

        Run("set PlacementBox.CreateCollidersForBoundingBox.enableAutoUpdate false");
        // With auto update off, an 8 by 4 build leaves the wall where the 40-wide box put it.
        Build(8, 4, 8);
        Assert.Equal(new Vector3(22.5f, 0, 0), wall.localPosition);
        Run("set PlacementBox.CreateCollidersForBoundingBox.triggerManualUpdate true", "wait 0.1");
        // The manual trigger moves it to 6.5: the 8-wide picture's box is 8 + 4 = 12 wide, half is
        // 6, plus 0.5.
        Assert.Equal(new Vector3(6.5f, 0, 0), wall.localPosition);
    }

    [Fact]
    public void RebuildHideShowAndTheInspectorSwitch()
    {
        Build(4, 3, 4);
        Transform block = ActiveBlocks[0];
        // A block lifted one unit goes back to y = 0.5 on rebuild, half a block above the floor.
        block.position += Vector3.up;
        Run("click Rebuild", "wait 0.1");
        Assert.Equal(0.5f, block.position.y, 4);

        // HideImage and ShowImage switch the ImagePixels object itself, not the individual blocks.
        Run("click HideImage");
        Assert.False(Pixels.gameObject.activeSelf);
        Run("click ShowImage");
        Assert.True(Pixels.gameObject.activeSelf);

        block.position += Vector3.up;
        // Setting the builder's triggerTest field, as an inspector switch would, has the same
        // effect as Rebuild.
        Run("set Builder.BuildImageFromObjects.triggerTest true", "wait 0.1");
        Assert.Equal(0.5f, block.position.y, 4);
    }

    [Fact]
    public void AdvancedSetupBuildsWithItsOwnScaleAndPaddingAndIsRefusedDuringABuild()
    {
        Build(4, 3, 4);
        Texture2D picture = Find<Image>("LocalImageProcessed").sprite.texture;
        Assert.True(Builder.SetupBuildAdvanced(picture, 2, true, 0, 0, 0, new Vector2(1, 1), new Vector2(0, 2), new Vector2(1, 1)));
        Assert.True(Builder.TryBuildImage());
        // While the build started by TryBuildImage runs, both setup calls are refused with false.
        Assert.False(Builder.SetupBuildBasic(picture, 1));
        Assert.False(Builder.SetupBuildAdvanced(picture, 1, true, 0, 0, 0, Vector2.zero, Vector2.zero, Vector2.zero));
        Run("wait 0.1");
        // At scale 2 the 4 by 3 picture spans 8 by 6, so the box is 2 larger on x and y, and each
        // block is scaled to 2.
        Assert.Equal(new Vector3(10, 8, 4), Box.size);
        Assert.Equal(new Vector3(2, 2, 2), ActiveBlocks[0].localScale);
    }

    [Fact]
    public void TheBlockSizeAndTheScaleSetTheSpacingAndTheBoxDepth()
    {
        Build(4, 3, 4);
        Texture2D picture = Find<Image>("LocalImageProcessed").sprite.texture;
        Run("set Builder.BuildImageFromObjects.pixelObjectDimensions 2,1,1");
        Assert.True(Builder.SetupBuildAdvanced(picture, 2, true, 0, 0, 0, Vector2.zero, Vector2.zero, new Vector2(2, 0)));
        Assert.True(Builder.TryBuildImage());
        Run("wait 0.1");
        // With dimensions 2,1,1 at scale 2, columns are 2 × 2 = 4 apart, so four columns span the
        // box's 16 and block 0 is centred at -16/2 + 2 = -6, block 1 at -2; three rows of 1 × 2
        // give height 6, and block 0's centre is at y = 1.
        Assert.Equal(new Vector3(16, 6, 4), Box.size);
        Assert.Equal(-6, ActiveBlocks[0].position.x, 4);
        Assert.Equal(-2, ActiveBlocks[1].position.x, 4);
        Assert.Equal(1, ActiveBlocks[0].position.y, 4);
    }

    [Fact]
    public void ABuildThatEndsWithoutYieldingDoesNotBlockTheNext()
    {
        Build(4, 3, 4);
        Texture2D picture = Find<Image>("LocalImageProcessed").sprite.texture;
        // The third argument is false here, unlike the other advanced calls; the Build that
        // follows must still run and leave 8 × 4 = 32 active blocks.
        Assert.True(Builder.SetupBuildAdvanced(picture, 1, false, 0, 0, 0, Vector2.zero, Vector2.zero, Vector2.zero));
        Assert.True(Builder.TryBuildImage());
        Build(8, 4, 8);
        Assert.Equal(32, ActiveBlocks.Length);
    }

    [Fact]
    public void ASmallerPictureDeactivatesTheExtraBlocks()
    {
        Build(8, 4, 8);
        Build(4, 2, 4);
        // The 8 by 4 build's 32 blocks stay as children; the 4 by 2 build keeps 4 × 2 = 8 of them
        // active.
        Assert.Equal(32, Pixels.childCount);
        Assert.Equal(8, ActiveBlocks.Length);
    }

    [Fact]
    public void TheTimeScaleComesBackAfterABuild()
    {
        Build(4, 3, 4);
        Run("slide TimeScale 0.5", "click Rebuild");
        Run("wait 0.2");
        // The slider's 0.5 must be back after the rebuild, with fixedDeltaTime at the default 0.02
        // times 0.5 = 0.01.
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);
    }

    [Fact]
    public void ASecondBuildNeitherResetsTheCameraNorRelocks()
    {
        Build(4, 3, 4);
        // The camera moves for 0.1 s before the second build, which must leave that position, keep
        // the time-scale slider usable and keep CloseImageSelect disabled.
        Run("key D 0.1");
        Vector3 moved = Find<Camera>("Main Camera").transform.position;
        Build(8, 4, 8);
        Assert.Equal(moved, Find<Camera>("Main Camera").transform.position);
        Assert.True(Find<Slider>("TimeScale").interactable);
        Assert.False(Find<Button>("CloseImageSelect").interactable);
    }
}
