/*
 * Checks grabbing and dragging blocks of a 4 by 3 build with the mouse: a press over a block
 * connects DragJoint's ConfigurableJoint to that block's Rigidbody, and Held reads that body only
 * while the joint's object is active. PointAt turns a world position into a mouse command so tests
 * can aim at blocks, and a pixel offset drags sideways. Tests cover scaled and frozen time,
 * scrolling the grab distance, throwing on release, obstacles, a missing bounding box and targets
 * outside the box.
 */
using System;
using UnityEngine;
using Xunit;

public class DragTests : HostTest
{
    private Transform Block(int index) => Host.Scene.Find("ImagePixels").transform.GetChild(index);
    private ConfigurableJoint Joint => Find<ConfigurableJoint>("DragJoint");
    private Rigidbody Held => Joint.gameObject.activeSelf ? Joint.connectedBody : null;

    public DragTests()
    {
        Run($"type LocalPath {LocalImageTests.WritePng(4, 3)}", "click FetchLocal", "slide LocalSize 4", "click BuildLocal", "wait 0.2");
    }

    /// <summary>The command that points at a world position through the main camera: the inverse of ScreenPointToRay.</summary>
    private string PointAt(Vector3 world, float offsetX = 0)
    {
        Transform camera = Find<Camera>("Main Camera").transform;
        // The target is put into camera space, then projected with a 60 degree vertical field of
        // view (half-angle tangent tan 30°) and the screen's aspect ratio; a point straight ahead
        // maps to the centre, (400, 300) on the stub's 800 by 600.
        Vector3 local = Quaternion.Inverse(camera.rotation) * (world - camera.position);
        float half = (float)Math.Tan(Math.PI / 6);
        float x = (local.x / local.z / (half * Screen.width / Screen.height) + 1) / 2 * Screen.width;
        float y = (local.y / local.z / half + 1) / 2 * Screen.height;
        return $"mouse {x + offsetX} {y}";
    }

    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    public void GrabsTheBlockUnderThePointerAndMovesIt(float timeScale)
    {
        Run($"slide TimeScale {timeScale}");
        Vector3 start = Block(5).position;
        Run(PointAt(start), "press", "wait 0.1");
        Assert.Same(Block(5).GetComponent<Rigidbody>(), Held);

        // Holding the pointer 100 px right for 0.2 s must carry the block more than 2 units along
        // +x, with the joint at the block's connected anchor in world space.
        Run(PointAt(start, 100), "wait 0.2");
        Assert.True(Block(5).position.x > start.x + 2);
        Near(Joint.transform.position, Block(5).position + Block(5).rotation * Joint.connectedAnchor);
    }

    [Fact]
    public void ScrollMovesTheJointAlongTheRayAtALimitedRate()
    {
        Run(PointAt(Block(5).position), "press", "wait 0.1");
        Vector3 camera = Find<Camera>("Main Camera").transform.position, before = Joint.transform.position;
        // Scrolling -5 over a second must bring the joint 0.5 to 1.05 units closer to the camera.
        Run("scroll -5", "wait 1");
        Assert.InRange(Vector3.Distance(camera, before) - Vector3.Distance(camera, Joint.transform.position), 0.5f, 1.05f);
    }

    /// <summary>The pointer is still moving in the frame that lifts the button, as in a throw.</summary>
    [Fact]
    public void ReleasingWhileMovingThrowsTheBlock()
    {
        Run(PointAt(Block(5).position), "press", "wait 0.1");
        Run($"release {Input.mousePosition.x + 100} {Input.mousePosition.y}");
        Assert.Null(Held);
        // Right after release the block must be free and moving faster than 10 units per second
        // along +x.
        Assert.True(Block(5).GetComponent<Rigidbody>().velocity.x > 10);
    }

    [Fact]
    public void GrabThroughCollidersReachesPastAnObstacle()
    {
        Vector3 target = Block(5).position;
        // An obstacle halfway between camera and block stops the first grab; with
        // grabThroughColliders the same pointer position reaches the block.
        new GameObject("Obstacle", typeof(BoxCollider)).transform.position = (Find<Camera>("Main Camera").transform.position + target) / 2;
        Run(PointAt(target), "press", "wait 0.1");
        Assert.Null(Held);

        Run("release", "set Main Camera.DragRigidbodiesPhysically.grabThroughColliders true", "press", "wait 0.1");
        Assert.Same(Block(5).GetComponent<Rigidbody>(), Held);
    }

    [Fact]
    public void WithoutABoundingBoxNothingIsGrabbedOrMovedWhileTimeIsFrozen()
    {
        // The camera's boundingBox field is set to null by reflection.
        Scene.FieldOf(typeof(DragRigidbodiesPhysically), "boundingBox").SetValue(Find<DragRigidbodiesPhysically>("Main Camera"), null);
        Vector3 start = Block(5).position;
        Run("slide TimeScale 0", PointAt(start), "press", "wait 0.1", PointAt(start, 100), "wait 0.2");
        Assert.Null(Held);
        Assert.Equal(start, Block(5).position);
    }

    [Fact]
    public void MissesAWallAHitOutsideTheBoxAndLetsGoWhenAWindowOpens()
    {
        // A press aimed at (3, 8, 11) must grab nothing; block 0 moved out to z = 13 must not be
        // grabbed even through colliders; opening the help window drops a held block.
        Run(PointAt(new Vector3(3, 8, 11)), "press", "wait 0.1", "release");
        Assert.Null(Held);

        Block(0).position = new Vector3(0, 5, 13);
        Run("set Main Camera.DragRigidbodiesPhysically.grabThroughColliders true");
        Run(PointAt(Block(0).position), "press", "wait 0.1", "release");
        Assert.Null(Held);

        Run(PointAt(Block(5).position), "press", "wait 0.1", "click OpenHelp");
        Assert.Null(Held);
    }
}
