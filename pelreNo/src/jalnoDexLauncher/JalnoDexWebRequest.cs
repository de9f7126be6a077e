/*
 * Wraps WebClient for HTTP GETs and file downloads, turning failures into null, false or a
 * completed callback instead of exceptions. The generic WebRequest adds Newtonsoft.Json
 * deserialization on top of the string overload, which reads the whole response body as text.
 * CheckUrl, SaveData and SaveDataAsync each create their own client: one for a reachability test,
 * one for a blocking download and one for a download that reports progress.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace jalnoDexLauncher
{
    public static class JalnoDexWebRequest
    {
        /// <summary>
        /// The constraint T : class makes default(T) null, so callers get null for a failed
        /// request, an empty body or a JSON body of null alike.
        /// </summary>
        public static void WebRequest<T>(string getUrl, Action<T> onResult) where T:class
        {
            WebRequest(getUrl, (text) =>
            {
                if (string.IsNullOrEmpty(text))
                {
                    onResult(default(T));
                    return;
                }

                var response = JsonConvert.DeserializeObject<T>(text);
                onResult(response);
            });
            
        }

        public static void WebRequest(string getUrl, Action<string> onResult)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.OpenReadCompleted += (sender, e) =>
                    {
                        // Any download error, such as an error status or an unreachable host,
                        // reaches the caller as a null string rather than an exception.
                        if (e.Error != null)
                        {
                            onResult(null);
                            return;
                        }

                        StreamReader reader = new StreamReader(e.Result);
                        string text = reader.ReadToEnd();
                        e.Result.Close();
                        reader.Close();

                        onResult(text);
                    };

                    client.OpenReadAsync(new Uri(getUrl));
                }
                catch
                {
                    // Errors raised while starting the request, such as a malformed URL rejected
                    // by new Uri, are reported the same way as download errors.
                    onResult(null);
                }
            }
        }

        public static bool CheckUrl(string getUrl)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    // Opens and immediately closes the response stream only to see whether the URL
                    // answers; any exception, including a malformed URL, yields false.
                    client.OpenRead(getUrl).Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool SaveData(string getUrl, string path)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFile(new Uri(getUrl), path);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public static void SaveDataAsync(string getUrl, string path, Action<object, DownloadProgressChangedEventArgs> progresschanged, Action<object, AsyncCompletedEventArgs> completed)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(completed);
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(progresschanged);
                    client.DownloadFileAsync(new Uri(getUrl), path);
                }
                catch (Exception e)
                {
                    // Setup failures go through the same completed callback, with the client as
                    // sender and the exception in Error, so callers handle success and failure in
                    // one place.
                    completed(client, new AsyncCompletedEventArgs(e, false, null));
                }
            }
        }
    }
}
