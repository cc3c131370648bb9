/*
 * Checks the main camera's fly controls after the constructor's 4 by 3 build, which leaves the
 * camera at (0, 5, -11) with a 10 degree pitch. Keys and mouse-look commands run for given
 * durations, and the expected numbers imply 20 units per second of movement, doubled with
 * LeftControl, and 160 degrees per second per unit of look input.
 */
using UnityEngine;
using Xunit;

public class CameraTests : HostTest
{
    private Transform Camera => Find<CameraControls>("Main Camera").transform;

    public CameraTests()
    {
        Run($"type LocalPath {LocalImageTests.WritePng(4, 3)}", "click FetchLocal", "slide LocalSize 4", "click BuildLocal", "wait 0.2");
    }

    [Fact]
    public void FliesAlongTheFlattenedForwardInUnscaledTimeAndSprints()
    {
        Assert.Equal(10, Camera.eulerAngles.x, 3);
        // At time scale 0, 0.5 s of W moves 10 units along z and none in y despite the pitch, so
        // movement uses unscaled time and the flattened forward; 0.1 s of Space then rises 2.
        Run("slide TimeScale 0", "key W 0.5");
        Near(new Vector3(0, 5, -1), Camera.position);
        Run("key Space 0.1");
        Near(new Vector3(0, 7, -1), Camera.position);

        // LeftControl stays held to the end of the test; 0.1 s of A then moves 4, twice the normal
        // rate.
        Input.SetKey(KeyCode.LeftControl, true);
        Run("key A 0.1");
        Near(new Vector3(-4, 7, -1), Camera.position);
    }

    [Fact]
    public void MovementStopsAtTheBoxEdge()
    {
        Run("key D 5");
        // Five seconds of D would move 100 units, but x stops at 5.
        Near(new Vector3(5, 5, -11), Camera.position);
    }

    [Fact]
    public void TurnsWithTheMouseAndKeepsYawInRange()
    {
        Run("look -1 0 0.5");
        // 0.5 s at look -1 turns -80 degrees, which reads back as 280.
        Assert.Equal(280, Camera.eulerAngles.y, 3);
        Assert.Equal(10, Camera.eulerAngles.x, 3);
    }

    [Fact]
    public void PitchIsClampedToStraightDown()
    {
        Run("look 0 -1 2");
        // Two seconds down would be 320 degrees, but pitch stops at 90; then 0.5 × 0.5 × 160 = 40
        // degrees up gives 50.
        Assert.Equal(90, Camera.eulerAngles.x, 3);
        Run("look 0 0.5 0.5");
        Assert.Equal(50, Camera.eulerAngles.x, 3);
    }

    [Fact]
    public void ResetReturnsToTheBoxAndTheNextTurnStartsFromThere()
    {
        Run("key W 0.5", "look 1 0 0.5", "click ResetCamera");
        Near(new Vector3(0, 5, -11), Camera.position);
        Assert.Equal(0, Camera.eulerAngles.y, 3);
        // After the reset, 0.25 s at look 1 turns 40 degrees from yaw 0, not from the yaw before
        // the reset.
        Run("look 1 0 0.25");
        Assert.Equal(40, Camera.eulerAngles.y, 3);

        Run("set ResetCamera.ResetCameraTransform.triggerTest true");
        Assert.Equal(0, Camera.eulerAngles.y, 3);
    }

    [Fact]
    public void TheMarkerFacesTheCamera()
    {
        Run("key D 0.2", "look 1 0.5 0.3");
        Transform marker = Host.Scene.Find("Marker").transform;
        Near((Camera.position - marker.position).normalized, marker.forward);
    }
}
