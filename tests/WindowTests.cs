/*
 * Checks the window rules: only one window is open at a time, and the camera does not move while
 * one is. It also checks that settings start locked and that Exit ends the host.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WindowTests : HostTest
{
    [Fact]
    public void OneWindowOpensAtATimeAndPausesTheCamera()
    {
        Vector3 start = Find<Camera>("Main Camera").transform.position;
        // "key A 0.2" holds A for 0.2 s; with a window open the camera is expected to stay where
        // it was.
        Run("click OpenHelp", "click OpenImageSelect", "key A 0.2");
        // Clicking a control that is not interactable reports a message in Output instead of
        // throwing.
        Assert.Contains("OpenImageSelect is not interactable", Output.ToString());
        Assert.True(Find<Button>("CloseHelp").interactable);
        Assert.Equal(start, Find<Camera>("Main Camera").transform.position);

        Run("click CloseHelp", "click OpenImageSelect");
        Assert.True(Find<Button>("CloseImageSelect").interactable);
        Assert.False(Find<Button>("OpenHelp").interactable);
        Run("click CloseImageSelect", "key A 0.2");
        Assert.NotEqual(start, Find<Camera>("Main Camera").transform.position);
    }

    [Fact]
    public void SettingsAreLockedAtStart()
    {
        foreach (string name in new[] { "LocalSize", "BuildLocal", "OnlineSize", "BuildOnline", "Rebuild", "HideImage", "ShowImage", "ResetCamera", "Gravity", "TimeScale", "AudioVariation" })
        {
            Assert.False(Find<Selectable>(name).interactable, name);
        }
        Run("slide Gravity 3.5");
        Assert.Contains("Gravity is not interactable", Output.ToString());
        // The locked slider leaves gravity at its starting value of -9.81.
        Assert.Equal(-9.81f, Physics.gravity.y);
    }

    [Fact]
    public void ExitEndsTheHost()
    {
        Run("click Exit");
        Assert.True(Host.Ended);
    }
}
