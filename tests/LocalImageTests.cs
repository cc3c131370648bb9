/*
 * Checks the local-image panel: loading a PNG by path, the message shown for a bad path, the file
 * dialog behind Browse and pasting from the clipboard. The other test classes also use WritePng to
 * make pictures in the temp folder, named by size, so two calls with the same size write the same
 * file. The Browse test drives a real dialog through xdotool in a bash shell, and the paste test
 * uses the Windows Forms clipboard.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Color = UnityEngine.Color;

public class LocalImageTests : HostTest
{
    /// <summary>Writes a PNG whose pixel (x, y), counted from the top left, has red x*40 and green y*40.</summary>
    public static string WritePng(int width, int height)
    {
        string path = Path.Combine(Path.GetTempPath(), $"test-{width}x{height}.png");
        using (Bitmap bitmap = new Bitmap(width, height))
        {
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(x * 40 % 256, y * 40 % 256, 200));
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        }
        return path;
    }

    [Fact]
    public void LoadsAPictureByPathBottomRowFirst()
    {
        Run($"type LocalPath {WritePng(3, 2)}", "click FetchLocal");
        Texture2D texture = Find<UnityEngine.UI.Image>("LocalImage").sprite.texture;
        Assert.Equal(3, texture.width);
        Assert.Equal(2, texture.height);
        // Textures store the bottom row first: in the 3 by 2 picture, index 0 is image pixel (0,
        // 1), green 40, and index 5 is (2, 0), red 80 and green 0.
        Color bottomLeft = texture.GetPixels()[0], topRight = texture.GetPixels()[5];
        Assert.Equal(40 / 255f, bottomLeft.g, 3);
        Assert.Equal(80 / 255f, topRight.r, 3);
        Assert.Equal(0, topRight.g, 3);
        Assert.True(Find<Slider>("LocalSize").interactable);
        Assert.True(Find<Button>("BuildLocal").interactable);

        // Fetching the same path again keeps the same texture object.
        Run("click FetchLocal");
        Assert.Same(texture, Find<UnityEngine.UI.Image>("LocalImage").sprite.texture);
    }

    [Fact]
    public void InvalidPathShowsAPooledMessage()
    {
        Run("type LocalPath /no/such/file.png", "click FetchLocal");
        Transform messages = Host.Scene.Find("Messages").transform;
        GameObject message = messages.GetChild(0).gameObject;
        Assert.Equal("Provided path is invalid.", message.GetComponentsInChildren<TextMeshProUGUI>()[0].text);
        Assert.True(message.GetComponent<Animator>().GetBool("show"));

        // After 5 s the show flag is off but the message is still active; 0.5 s more deactivates
        // it.
        Run("wait 5");
        Assert.False(message.GetComponent<Animator>().GetBool("show"));
        Assert.True(message.activeSelf);
        Run("wait 0.5");
        Assert.False(message.activeSelf);

        // Two more failures leave two message objects: the deactivated first one is reused, and a
        // second is created and shown.
        Run("type LocalPath /no/such/other.png", "click FetchLocal", "type LocalPath /no/such/third.png", "click FetchLocal");
        Assert.Equal(2, messages.childCount);
        Assert.Same(message, messages.GetChild(0).gameObject);
        Assert.True(messages.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void BrowsePutsTheChosenFileInThePathFieldAndCancelKeepsIt()
    {
        string path = WritePng(2, 2);
        // Typing the path and pressing Return picks the file; Escape later closes the dialog and
        // the field keeps the earlier path.
        Browse($"type --delay 20 {path} && xdotool key Return");
        Assert.Equal(path, Find<TMP_InputField>("LocalPath").text);

        Browse("key Escape");
        Assert.Equal(path, Find<TMP_InputField>("LocalPath").text);
    }

    /// <summary>Clicks Browse while xdotool waits for the dialog, by its title, and then types into it.</summary>
    private void Browse(string actions)
    {
        // The script waits for a visible window titled Select Image, pauses a second and then runs
        // the given xdotool actions; the process starts before the click so it is already waiting
        // when the dialog opens.
        string script = "xdotool search --sync --onlyvisible --name 'Select Image' && sleep 1 && xdotool " + actions;
        using (Process xdotool = Process.Start("bash", $"-c \"{script}\""))
        {
            Run("click Browse");
            xdotool.WaitForExit();
        }
    }

    [Fact]
    public void PasteFillsTheFieldFromTheClipboard()
    {
        System.Windows.Forms.Clipboard.SetText("/from/the/clipboard.png");
        Run("click PasteLocal");
        Assert.Equal("/from/the/clipboard.png", Find<TMP_InputField>("LocalPath").text);

        // With an empty clipboard, paste replaces the field's old text with an empty string.
        System.Windows.Forms.Clipboard.Clear();
        Run("type OnlineUrl old", "click PasteOnline");
        Assert.Equal("", Find<TMP_InputField>("OnlineUrl").text);
    }
}
