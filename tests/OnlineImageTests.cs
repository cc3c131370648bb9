/*
 * Runs a real HTTP server on a free loopback port and drives the host's online-image controls
 * against it, checking a successful fetch and a 404. The constructor starts an HttpListener and a
 * background task that answers each request until the listener is closed. Dispose closes the
 * listener, which makes the blocking GetContext throw and ends that loop. FetchAndWait types the
 * URL, clicks fetch, checks that loading has started, and advances the host until loading ends.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineImageTests : HostTest, IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string address;

    /// <summary>Serves /picture.png, a 5x4 PNG, on 127.0.0.1 at a free port; every other path is a 404.</summary>
    public OnlineImageTests()
    {
        // Port 0 makes the OS pick a free port; the probe is stopped so the HttpListener can bind
        // that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // HttpListener prefixes must end with a slash, and FetchAndWait appends the path straight
        // after it.
        address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(address);
        listener.Start();
        // The PNG bytes are read once and served unchanged to every request for the picture.
        byte[] picture = File.ReadAllBytes(LocalImageTests.WritePng(5, 4));
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request arrives; after Dispose closes the listener it
                // throws, and returning ends the background task.
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                if (context.Request.Url.AbsolutePath == "/picture.png")
                    context.Response.OutputStream.Write(picture, 0, picture.Length);
                else
                    context.Response.StatusCode = 404;
                // Closing the response sends it, whether it carries the picture bytes or only the
                // 404 status.
                context.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();

    private void FetchAndWait(string path)
    {
        Run($"type OnlineUrl {address}{path}", "click FetchOnline");
        Assert.True(Host.Scene.Find("OnlineLoading").activeSelf);
        Assert.False(Find<Image>("OnlineImage").enabled);
        // Polls at most 500 times; each round sleeps 10 ms of real time so the server thread can
        // answer, then advances the host by 0.02 s.
        for (int i = 0; i < 500 && Host.Scene.Find("OnlineLoading").activeSelf; i++)
        {
            Thread.Sleep(10);
            Run("wait 0.02");
        }
        Assert.False(Host.Scene.Find("OnlineLoading").activeSelf);
    }

    [Fact]
    public void FetchesAPictureByUrl()
    {
        FetchAndWait("picture.png");
        Texture2D texture = Find<Image>("OnlineImage").sprite.texture;
        Assert.Equal(5, texture.width);
        Assert.Equal(4, texture.height);
        Assert.True(Find<Image>("OnlineImage").enabled);
        Assert.True(Find<Slider>("OnlineSize").interactable);
        Assert.True(Find<Button>("BuildOnline").interactable);
    }

    [Fact]
    public void AMissingPictureShowsTheInvalidUrlMessage()
    {
        FetchAndWait("missing.png");
        Assert.Contains("Provided URL is invalid.", Host.Show());
        // A failed fetch is expected to put the placeholder sprite back.
        Assert.Same(Host.Scene.PlaceholderNormal, Find<Image>("OnlineImage").sprite);
        Assert.False(Find<Button>("BuildOnline").interactable);
    }
}
