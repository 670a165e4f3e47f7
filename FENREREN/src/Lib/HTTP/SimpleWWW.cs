using System;
using System.Collections;
using UnityEngine;

namespace FENREREN.Lib.HTTP
{
    /// <summary>
    /// Sends a Request and calls back on the main thread with its response once it is done. A
    /// request that ended in an exception has no response and gets no callback.
    /// </summary>
    public class SimpleWWW : MonoBehaviour
    {
        private static SimpleWWW sInstance;

        public static SimpleWWW Instance
        {
            get
            {
                if (sInstance == null)
                {
                    GameObject wwwObject = new GameObject("SimpleWWW");
                    DontDestroyOnLoad(wwwObject);
                    sInstance = wwwObject.AddComponent<SimpleWWW>();
                }
                return sInstance;
            }
        }

        public void Send(Request request, Action<Response> callback)
        {
            request.Send();
            StartCoroutine(WaitForResponse(request, callback));
        }

        private IEnumerator WaitForResponse(Request request, Action<Response> callback)
        {
            while (!request.isDone)
            {
                yield return null;
            }
            if (request.response != null && callback != null)
            {
                callback(request.response);
            }
        }
    }
}
