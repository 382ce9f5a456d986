// Stand-in for the Unity engine: WWW and WWWForm (real HTTP and file:// requests through HttpClient).
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly StringBuilder fields = new StringBuilder();

        public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }

        public void AddField(string fieldName, string value)
        {
            fields.Append(fields.Length > 0 ? "&" : "").Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
        }
    }

    public sealed class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool done;
        private byte[] data = new byte[0];

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Fetch(form));
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get { return data; } }
        public override bool keepWaiting { get { return !done; } }

        public Texture2D texture
        {
            get
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(data);
                return tex;
            }
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        private async Task Fetch(WWWForm form)
        {
            try
            {
                Uri uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = await File.ReadAllBytesAsync(uri.LocalPath);
                    return;
                }
                HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri);
                if (form != null)
                {
                    request.Content = new ByteArrayContent(form.data);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }
}
