// Stands in for Unity's WWW: a real HTTP GET through HttpClient, so the standard http_proxy setting (or
// HttpClient.DefaultProxy) applies. A coroutine that yields it waits until the download ends.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly Task<(byte[] bytes, string error)> download;

        public WWW(string url)
        {
            download = WebTransport.Get(url);
        }

        public byte[] bytes
        {
            get { return download.Result.bytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        //Empty on a 2xx answer, else the status or the failure.
        public string error
        {
            get { return download.Result.error; }
        }

        internal void Wait()
        {
            download.Wait();
        }

        public void Dispose()
        {
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }
}

namespace UnityEngine.Networking
{
    //WWW's transport.
    public static class WebTransport
    {
        public static async Task<(byte[], string)> Get(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync();
                        return (body, response.IsSuccessStatusCode ? "" : (int)response.StatusCode + " " + response.ReasonPhrase);
                    }
                }
                catch (Exception e)
                {
                    return (new byte[0], e.Message);
                }
            }
        }
    }
}
