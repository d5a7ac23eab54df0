// Stand-in for UnityEngine.WWW: a real HTTP request (GET, or POST with body and headers), done from the next frame on.
// Its one setting, the environment variable GAME_URL_MAP, points addresses elsewhere: "FROM=TO" pairs split by
// spaces; a URL that starts with FROM starts with TO instead (the first pair that fits).
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static HttpClient sClient = new HttpClient();

        // As in Unity, a request is never done in the frame that made it.
        public bool isDone { get { return mAnswered && Time.frameCount > mFrame; } }
        readonly int mFrame = Time.frameCount;
        bool mAnswered;
        public float progress { get { return isDone ? 1f : 0f; } }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return !isDone; } }

        public WWW(string url) : this(url, null, null)
        {
        }

        // Game time runs faster than real time, so the request is awaited here.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            url = Map(url);
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
                request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var header in headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            responseHeaders = new Dictionary<string, string>();
            bytes = new byte[0];
            try
            {
                using (var response = sClient.Send(request))
                {
                    foreach (var header in response.Headers)
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    foreach (var header in response.Content.Headers)
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (HttpRequestException)
            {
                var uri = new Uri(url);
                error = "Failed to connect to " + uri.Host + ":" + uri.Port;
            }
            mAnswered = true;
        }

        static string Map(string url)
        {
            foreach (var pair in (Environment.GetEnvironmentVariable("GAME_URL_MAP") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
                    return pair.Substring(eq + 1) + url.Substring(eq);
            }
            return url;
        }

        public void Dispose()
        {
        }
    }
}
