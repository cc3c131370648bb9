/*
 * Loads images into Texture2D objects, either synchronously from a local file or asynchronously
 * from a web address. A web load runs as a coroutine that stores its result in a field. Callers
 * start it with TryLoadImageFromURL, poll IsImageRetrievalRunning until it returns false, then
 * read GetLastRetrievedOnlineTexture, where null means the request failed. Both paths set clamp
 * wrapping and point filtering on the result.
 */
using System.IO;
using System.Collections;

using UnityEngine;
using UnityEngine.Networking;

public class ImageLoading : MonoBehaviour
{
    /// <summary>
    /// Non-null while a web request is in flight; IsImageRetrievalRunning checks only this, and the
    /// coroutine clears it when finished.
    /// </summary>
    private Coroutine getTextureFromURLCoroutine = null;
    private Texture2D lastRetrievedTextureOnline;



    public Texture2D TryLoadImageFromLocalPath(string imagePath)
    {
        // Check if the path is to a file
        if (File.Exists(imagePath) == true)
        {
            // Attempt to load the sprite from a file
            byte[] fileData = File.ReadAllBytes(imagePath);
            // The 2 by 2 size is a placeholder; LoadImage replaces it with the image's own
            // dimensions.
            Texture2D loadedTexture = new Texture2D(2, 2);
            if (loadedTexture.LoadImage(fileData) == false)
            {
                return null;
            }

            loadedTexture.wrapMode = TextureWrapMode.Clamp;
            loadedTexture.filterMode = FilterMode.Point;

            return loadedTexture;
        }
        else
        {
            Debug.Log("Invalid file path.");
            return null;
        }
    }

    public void TryLoadImageFromURL(string imageURL)
    {
        lastRetrievedTextureOnline = null;
        // One request runs at a time. A call made during a running request clears the stored
        // texture but starts nothing, and the running request's result fills it when done.
        if (getTextureFromURLCoroutine == null)
        {
            getTextureFromURLCoroutine = StartCoroutine(GetTextureFromURL(imageURL));
        }
    }
    public bool IsImageRetrievalRunning()
    {
        if (getTextureFromURLCoroutine != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    private IEnumerator GetTextureFromURL(string requestURL)
    {
        // Start a web request for a texture
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(requestURL);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            lastRetrievedTextureOnline = DownloadHandlerTexture.GetContent(request);
            lastRetrievedTextureOnline.wrapMode = TextureWrapMode.Clamp;
            lastRetrievedTextureOnline.filterMode = FilterMode.Point;
        }
        else
        {
            lastRetrievedTextureOnline = null;
            Debug.Log("Invalid URL used for web request.");
        }

        request.Dispose();
        // Cleared last, so IsImageRetrievalRunning turns false only after the texture field
        // already holds this request's result.
        getTextureFromURLCoroutine = null;
    }
    public Texture2D GetLastRetrievedOnlineTexture()
    {
        return lastRetrievedTextureOnline;
    }
}
