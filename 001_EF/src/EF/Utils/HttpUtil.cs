/*
 * Runs HTTP GET and POST requests as coroutines on CoroutineProxy and hands either the finished
 * request or its status and body to a callback. Each request yields once on SendWebRequest,
 * invokes the callback once, and then reports any error through Error. The callback runs on
 * failure too.
 */
using System.Collections;
using EF.Event;
using EF.Templete;
using UnityEngine.Networking;

namespace EF.Utils
{
    public class HttpUtil : Singleton<HttpUtil>
    {
        public int HttpGetRequest(string url, Callback<UnityWebRequest> callback)
        {
            return CoroutineProxy.Instance.Invoke(Get(url, callback));
        }

        public int HttpPostRequest(string url, byte[] byetes, Callback<long, string> callback)
        {
            return CoroutineProxy.Instance.Invoke(Post(url, byetes, callback));
        }

        IEnumerator Get(string url, Callback<UnityWebRequest> onComplete)
        {
            var req = UnityWebRequest.Get(url);
            req.timeout = -1;
            // After the yield the request is done, so the loop body runs once; onComplete is
            // cleared so it can never be called twice.
            while (!req.isDone)
            {
                yield return req.SendWebRequest();
                if (onComplete != null)
                {
                    onComplete(req);
                    onComplete = null;
                }
                if (req.isHttpError)
                    Error("isHttpError "+ req.isHttpError);

                if (req.isNetworkError)
                    Error("isNetworkError " + req.isNetworkError);

                if (!string.IsNullOrEmpty(req.error))
                    Error(req.error);
            }
        }

        IEnumerator Post(string url, byte[] bytes, Callback<long, string> onComplete)
        {
            var req = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
            req.downloadHandler = new DownloadHandlerBuffer();
            req.uploadHandler = new UploadHandlerRaw(bytes);
            while (!req.isDone)
            {
                yield return req.SendWebRequest();
                if (onComplete != null)
                {
                    // Passes the HTTP status code and the body text collected by the
                    // DownloadHandlerBuffer set above.
                    onComplete(req.responseCode, req.downloadHandler.text);
                    onComplete = null;
                }
                if (!string.IsNullOrEmpty(req.error))
                    Error(req.error);
            }
            // The request is disposed only after the callback has read its data.
            req.Dispose();
        }
    }
}
