// Stands in for UnityEngine.WWW: one HTTP request over HttpClient, POST when there is post data.
// It is an AsyncOperation, so a coroutine that yields it resumes once the reply is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : AsyncOperation, IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        private byte[] m_bytes;

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
                {
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                }
                else
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            Send(request);
        }

        private async void Send(HttpRequestMessage request)
        {
            try
            {
                using (var response = await s_client.SendAsync(request, m_cancel.Token))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync();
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
                isDone = true;
            }
        }

        public string url { get; private set; }

        /// <summary>Null when the request succeeded; else the HTTP status line or the transport failure.</summary>
        public string error { get; private set; }

        /// <summary>The reply body as UTF-8 text; empty until done.</summary>
        public string text
        {
            get { return m_bytes == null ? "" : Encoding.UTF8.GetString(m_bytes); }
        }

        /// <summary>Drops a request still in flight.</summary>
        public void Dispose()
        {
            m_cancel.Cancel();
        }
    }
}
