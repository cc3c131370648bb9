/*
 * Exercises the simulation controls and impact audio on a built picture. Each test starts from a
 * 4x3 picture built at size 4 by the constructor. Slider tests check that Physics.gravity,
 * Time.timeScale and fixedDeltaTime follow their sliders, and that the time scale stays put while
 * changes are disallowed. The audio tests issue "collide <block> <speed>" and inspect the
 * AudioSources found under that block. They check volume scaling with speed, pitch following the
 * time scale, extra sources for overlapping impacts, silence during a rebuild, and muting and
 * variation settings carrying over to later, larger builds.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SimulationTests : HostTest
{
    public SimulationTests()
    {
        Run($"type LocalPath {LocalImageTests.WritePng(4, 3)}", "click FetchLocal", "slide LocalSize 4", "click BuildLocal", "wait 0.2");
    }

    /// <summary>
    /// The block number is a child index of ImagePixels; every AudioSource beneath that child is
    /// returned, including ones added by impacts.
    /// </summary>
    private AudioSource[] Sources(int block) => Host.Scene.Find("ImagePixels").transform.GetChild(block).GetComponentsInChildren<AudioSource>();

    [Fact]
    public void GravityFollowsTheSlider()
    {
        Assert.Equal(9.81f, Find<Slider>("Gravity").value);
        Assert.Equal("9.81", Find<TextMeshProUGUI>("GravityText").text);
        Run("slide Gravity 3.5");
        Assert.Equal(new Vector3(0, -3.5f, 0), Physics.gravity);
        Assert.Equal("3.50", Find<TextMeshProUGUI>("GravityText").text);
        Run("slide Gravity -2");
        // The slider value is negated, so a slider value of -2 gives an upward gravity of +2.
        Assert.Equal(2f, Physics.gravity.y);
    }

    [Fact]
    public void TimeScaleFollowsTheSliderAndZeroStopsFixedSteps()
    {
        Run("slide TimeScale 0.5");
        Assert.Equal(0.5f, Time.timeScale);
        // The fixed step is expected to shrink with the time scale: 0.01 at half speed.
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);
        Assert.Equal("0.50", Find<TextMeshProUGUI>("TimeScaleText").text);

        CreateCollidersForBoundingBox walls = Find<CreateCollidersForBoundingBox>("PlacementBox");
        Run("slide TimeScale 0", "set PlacementBox.CreateCollidersForBoundingBox.enableAutoUpdate false",
            "set PlacementBox.CreateCollidersForBoundingBox.triggerManualUpdate true", "wait 0.5");
        // At time scale 0 no fixed steps run, so the requested manual update is still pending
        // after 0.5 s.
        Assert.True((bool)Field(walls, "triggerManualUpdate"));
        Run("slide TimeScale 1", "wait 0.1");
        Assert.False((bool)Field(walls, "triggerManualUpdate"));
    }

    [Fact]
    public void TheTimeScaleIsLockedWhileChangesAreNotAllowed()
    {
        Find<TimeScaleManipulation>("Builder").ToggleAllowTimeScaleChange(false);
        Run("slide TimeScale 0.3");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AnImpactPlaysAScaledSound()
    {
        Run("slide TimeScale 0.5", "collide 0 50");
        AudioSource source = Sources(0).Single();
        Assert.True(source.isPlaying);
        // The volume is expected to be the speed over 99, so speed 50 gives about 0.5051.
        Assert.Equal(50f / 99f, source.volume, 4);
        Assert.StartsWith("ImpactNormal", source.clip.name);
        // The pitch is expected to track the 0.5 time scale.
        Assert.InRange(source.pitch, 0.45f, 0.55f);
    }

    [Fact]
    public void AnImpactAtTheMinimumSpeedIsSilent()
    {
        Run("collide 0 1");
        Assert.Empty(Sources(0));
    }

    [Fact]
    public void ASecondImpactWhileTheFirstPlaysGetsASecondSource()
    {
        Run("collide 0 500", "collide 0 20");
        Assert.Equal(2, Sources(0).Count(s => s.isPlaying));
        // Speed 500 is expected to give a volume capped at 1.
        Assert.Equal(1f, Sources(0)[0].volume);
        Run("wait 2", "collide 0 20");
        // After 2 s both sounds have ended, so the third impact reuses a source rather than adding
        // a third.
        Assert.Equal(2, Sources(0).Length);
    }

    [Fact]
    public void PlayingSoundsArePitchedAgainWhenTheTimeScaleChanges()
    {
        Run("collide 0 50");
        float pitch = Sources(0)[0].pitch;
        Run("slide TimeScale 2");
        Assert.Equal(pitch * 2, Sources(0)[0].pitch, 4);
    }

    [Fact]
    public void ABuildStopsTheSoundsAndUnmutesThemAfterwards()
    {
        Run("collide 0 50", "click Rebuild");
        // A rebuild stops the sounds that are playing, and they are expected to be unmuted again
        // 0.1 s later.
        Assert.False(Sources(0)[0].isPlaying);
        Run("wait 0.1");
        Assert.False(Sources(0)[0].mute);
    }

    [Fact]
    public void MutingReachesNewSourcesAndLastsThroughALargerBuild()
    {
        Run("set Builder.BuildImageFromObjects.muteImpactAudio true", "collide 0 50");
        Assert.True(Sources(0)[0].mute);
        Run("click OpenImageSelect", $"type LocalPath {LocalImageTests.WritePng(8, 4)}", "click FetchLocal", "slide LocalSize 8", "click BuildLocal", "wait 0.2", "collide 0 50", "collide 20 50");
        Assert.True(Sources(0).All(s => s.mute));
        // Block 20 exists only in the 8x4 build, which has 32 blocks; the 4x3 build has 12.
        Assert.True(Sources(20)[0].mute);
    }

    [Fact]
    public void VariationAppliesToEveryBlockAndToBlocksBuiltLater()
    {
        Run("toggle AudioVariation on", "collide 0 50");
        Assert.StartsWith("ImpactVariation", Sources(0)[0].clip.name);
        Run("click OpenImageSelect", $"type LocalPath {LocalImageTests.WritePng(8, 4)}", "click FetchLocal", "slide LocalSize 8", "click BuildLocal", "wait 0.2", "collide 20 50");
        Assert.StartsWith("ImpactVariation", Sources(20)[0].clip.name);
    }
}
