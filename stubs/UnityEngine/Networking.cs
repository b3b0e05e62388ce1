// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): a real HTTP GET.
using System;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient http = new();
        readonly string url;
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new();

        UnityWebRequest(string url) => this.url = url;
        public static UnityWebRequest Get(string uri) => new(uri);

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            http.GetAsync(url).ContinueWith(response =>
            {
                try { downloadHandler.text = response.Result.Content.ReadAsStringAsync().Result; }
                catch (Exception e) { isNetworkError = true; error = e.GetBaseException().Message; }
                operation.done = true;
            });
            return operation;
        }

        /// <summary>
        /// Dispose does nothing here, where Unity's releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
