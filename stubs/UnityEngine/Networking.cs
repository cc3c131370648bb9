// Stand-in for the Unity engine: texture downloads on a worker thread, over http and file URLs.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        internal Texture2D texture;

        public static Texture2D GetContent(UnityWebRequest request) => ((DownloadHandlerTexture)request.downloadHandler).texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private volatile int resultCode;
        public string url { get; }
        public DownloadHandler downloadHandler { get; }
        public Result result => (Result)resultCode;

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        /// <summary>
        /// Success needs a 2xx answer whose bytes decode; a failed connection, another status or
        /// undecodable bytes give another result.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            Task.Run(() =>
            {
                resultCode = (int)Download();
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>Frees the downloaded bytes; a texture already taken from the handler stays.</summary>
        public void Dispose() => downloadHandler.data = null;

        private Result Download()
        {
            try
            {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (MemoryStream body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    downloadHandler.data = body.ToArray();
                }
            }
            catch (WebException exception) when (exception.Response is HttpWebResponse)
            {
                return Result.ProtocolError;
            }
            catch (Exception exception) when (exception is WebException || exception is IOException || exception is UriFormatException || exception is NotSupportedException)
            {
                return Result.ConnectionError;
            }
            if (downloadHandler is DownloadHandlerTexture textureHandler)
            {
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(downloadHandler.data)) return Result.DataProcessingError;
                textureHandler.texture = texture;
            }
            return Result.Success;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
    }
}
