/*
 * A Unity component that logs in to and out of a cloud data store over HTTP and selects, adds,
 * upserts, updates and deletes JSON objects in named stores. Each public operation is a coroutine
 * that builds a Request through CreateRequest and passes it to SimpleWWW.Instance.Send with a
 * callback that sets a local done flag. It then yields until the request reports done and waits
 * one more frame, reporting "503 : Service Unavailable" if the callback still has not run. Session
 * state is kept in cookies that Init loads from PlayerPrefs and in the ready flag, which Login
 * sets and a successful Logout clears. CreateRequest records the User-Agent it sends, so a later
 * Init can force a logout when the current agent string differs.
 */
#define INCLUDE_DLOG 
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using Utilities;

using FENREREN.Lib.HTTP;
using FENREREN.Lib.JsonUtil;

using Services.CDS;

public class BaaSCloudDataStoreService : MonoBehaviour {

    /// <summary>
    /// True only between a Login that got status 200 and a Logout that got status 200; Awake resets
    /// it, Init does not touch it, and IsLoggedIn returns it.
    /// </summary>
    private bool ready = false;
    public string Username = string.Empty;
    public string Password = string.Empty;
    public string CloudStoreUri = string.Empty;
    /// <summary>
    /// PlayerPrefs key under which Utilities.Cookies keeps the session cookies; Init loads them,
    /// and the failed forced logout deletes the ones for CloudStoreUri.
    /// </summary>
    private const string CookiesPrefsKey = "CDSCookies";
    private const string LOGIN_PATH = "/user/login/";

    private void Awake() { 
        ready = false;
    }

    /// <summary>
    /// Compares the agent string recorded by the last CreateRequest call that had no override with
    /// the current one. On a mismatch it logs out while sending the recorded string, and
    /// CreateRequest then leaves the record as it is. On first run nothing is recorded and
    /// uaRecorded is null, so the mismatch always fires. The logout then runs with no override, and
    /// CreateRequest both sends and records the current agent. If the logout fails, the cookies are
    /// deleted locally instead.
    /// </summary>
    public void Init() { 
        Utilities.Cookies.LoadCookiesFromPrefs(CookiesPrefsKey);

        string uaRecorded = PlayerPrefs.GetString("BaaSCloudDataStoreService.UA", null);
        if (!UserAgent.Equals(uaRecorded)) { 
            Debug.Log("Force close session for unmatched UA string.");
            Utilities.Coroutiner.StartCoroutine("Force Close BaaS Session", Logout(
                (string response) => { 
                    /* Success - Nothing to do */
                }, 
                (string reponse) => {
                    Debug.Log("Could not force logout. Abandoning session instead.");
                    Utilities.Cookies.UnloadAndDeleteCookiesForUri(CookiesPrefsKey, CloudStoreUri);
                }
                , uaRecorded,
                30
            ), null);
        }
    }

    private string UserAgent { 
        get { 
            // Example: "FenrerenBaaS.Android.G" on a genuine Android build, or ending in ".X" when
            // Application.genuine is false.
            return string.Format("FenrerenBaaS.{0}.{1}", Application.platform, Application.genuine ? "G" : "X");
        }
    }
    /// <summary>
    /// Negative timeouts are clamped to 0. When no agent override is given, the sent agent is
    /// written to PlayerPrefs and saved on every request, which is the value Init compares on the
    /// next start.
    /// </summary>
    private Request CreateRequest(string method, string uri, byte[] postData=null, string forceUA=null, float timeout=30) { 
        Request Request = new Request(method, uri, postData);
        Request.timeout = Mathf.Max(0, timeout);
        string ua = forceUA ?? UserAgent;
        Request.headers.Set("User-Agent", ua);
        if (forceUA == null) { 
            PlayerPrefs.SetString("BaaSCloudDataStoreService.UA", ua);
            PlayerPrefs.Save();
        }
        return Request;
    }

    public bool IsLoggedIn() { 
        return ready;
    }


    /// <summary>
    /// Reports "success" on status 200 and "&lt;status&gt; : &lt;message&gt;" otherwise. The
    /// failure text is the same shape the other operations use.
    /// </summary>
    public System.Collections.IEnumerator Login(Action<string> OnLogin) { 
        string uri = CloudStoreUri.Replace("://", string.Format("://{0}:{1}@",WWW.EscapeURL(Username),WWW.EscapeURL(Password)));
        uri = string.Format("{0}{1}", uri, LOGIN_PATH);

        // Logs the URI without the credentials that the request URI carries.
        DLog.Log("URI: " + string.Format("{0}{1}", CloudStoreUri, LOGIN_PATH), DLogColor.CYAN);
        Request request = CreateRequest("POST", uri);
        
        bool done = false;
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 200) { 
                DLog.Log(response.Text, DLogColor.CYAN);
                ready = true;

                if (OnLogin != null) {
                    OnLogin("success");
                }
            }
            else { 
                if (OnLogin != null) {
                    OnLogin(response.status + " : " + response.message);
                }
            
                DLog.LogError("error: " + response.message);
            }

            done = true;
        });

        // isDone can turn true before the Send callback has run. The coroutine therefore allows
        // one extra frame before treating a missing callback as an unavailable service. If the
        // callback already failed, OnLogin can still be called only once by this path.
        while (!request.isDone) { 
            yield return null;
        }

        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false) { 
                DLog.LogError("503 : Service Unavailable");
                if (OnLogin != null) {
                    OnLogin("503 : Service Unavailable");
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// The store path is built from the path of CloudStoreUri with its trailing slash trimmed,
    /// which avoids a double slash. conditions may then add its JSON query. The callback receives a
    /// dictionary keyed by objectId text, or null on a non-200 status, a parse exception or a
    /// missing callback.
    /// </summary>
    public System.Collections.IEnumerator SelectObjectsFromStore(string storeName, ICloudDataStoreServiceConditions conditions, Action<Dictionary<string, object>> OnResponse) { 
        UriBuilder uriBuilder = new UriBuilder(CloudStoreUri);
        uriBuilder.Path = string.Format("{0}/store/{1}/", uriBuilder.Path.TrimEnd('/'), WWW.EscapeURL(storeName));

        if (conditions != null) { 
            // Apply takes a request-body reference as well, but a GET has no body, so an empty one
            // is passed.
            Services.CDS.JsonObject dummy = null;
            conditions.Apply(ref uriBuilder, ref dummy);
        }

        DLog.Log("URI: " + uriBuilder.Uri.ToString(), DLogColor.CYAN);
        Request request = CreateRequest("GET", uriBuilder.Uri.ToString());
        
        bool done = false;
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 200) { 
                DLog.Log(response.Text, DLogColor.CYAN);
                // The response body is a top-level JSON array. Wrapping it under "objects" lets
                // JsonUtil.Deserialize, which returns a dictionary, read it.
                string json = "{\"objects\":" + response.Text + "}";

                try { 

                    Dictionary<string, object> baasPayload = JsonUtil.Deserialize(json);

                    Dictionary<string, object> response2 = new Dictionary<string, object>();
                    if (baasPayload != null) { 

                        List<object> objectsJson = baasPayload["objects"] as List<object>;
                        if (objectsJson != null) { 
                            // Re-keys each element by its objectId. For example,
                            // [{"objectId":7,"n":1}] becomes {"7":{"objectId":7,"n":1}}. Elements
                            // with the same id overwrite each other, and an empty array gives an
                            // empty dictionary.
                            for (int i = 0; i < objectsJson.Count; i++) { 

                                Dictionary<string, object> objectJson = objectsJson[i] as Dictionary<string, object>;
                                int objectId = JsonUtil.GetIntValue(objectJson, "objectId");
                                response2[objectId.ToString()] = objectsJson[i];
                            }
                            
                        }
                    }
                    
                    if (OnResponse != null) { 
                        OnResponse(response2);
                    }
                }
                catch (Exception e) { 
                    DLog.LogError("Exception: " + e.Message);
                    if (OnResponse != null) { 
                        OnResponse(null);
                    }
                }
            }
            else {                 
                DLog.LogError(response.status + " : " + response.message);
                if (OnResponse != null) { 
                    OnResponse(null);
                }
            }
            
            done = true;
        });

        while (!request.isDone) { 
            yield return null;
        }

        // Same one-frame grace as in Login before reporting failure with null.
        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false) { 
                DLog.LogError("503 : Service Unavailable");
                if (OnResponse != null) { 
                    OnResponse(null);
                }
            }
        }
    }


    /// <summary>
    /// obj must not be null, because its bytes form the POST body. Only status 201 counts as
    /// success, and the callback then gets the deserialized response body.
    /// </summary>
    public System.Collections.IEnumerator AddObjectToStore(string storeName, JsonObject obj, Action<Dictionary<string, object>> OnResponse) { 
        string uri = string.Format("{0}/store/{1}/", CloudStoreUri, WWW.EscapeURL(storeName));
        
        Request request = CreateRequest("POST", uri, obj.ToBytes());
        
        DLog.Log("URI: " + uri, DLogColor.CYAN);
        DLog.Log("Request: " + obj.ToString(), DLogColor.CYAN);

        bool done = false;
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 201) { 
                Dictionary<string, object> jsonObjectId = new Dictionary<string, object>();
                jsonObjectId = JsonUtil.Deserialize(response.Text);
            
                if (OnResponse != null) {
                    OnResponse(jsonObjectId);
                }
            }
            else { 
                DLog.LogError(response.status + " : " + response.message);
                if (OnResponse != null) {
                    OnResponse(null);
                }
            }

            done = true;
        });

        while (!request.isDone) { 
            yield return null;
        }

        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false) { 
                DLog.LogError("503 : Service Unavailable");
                if (OnResponse != null) {
                    OnResponse(null);
                }
            }
        }
    }

    /// <summary>
    /// Sends obj with PUT to the run/upsert path, with any conditions in the query string; success
    /// is status 200. Unlike Select, the 503 fallback is logged only when a callback is given.
    /// </summary>
    public System.Collections.IEnumerator UpsertObjectInStore(string storeName, ICloudDataStoreServiceConditions conditions, JsonObject obj, Action<Dictionary<string, object>> onResponse) { 
        
        UriBuilder uriBuilder = new UriBuilder(CloudStoreUri);
        uriBuilder.Path = string.Format("{0}/run/upsert/{1}/", uriBuilder.Path.TrimEnd('/'), WWW.EscapeURL(storeName));

        if (conditions != null) {
            JsonObject dummy = null;
            conditions.Apply(ref uriBuilder, ref dummy);
        }

        string uri = uriBuilder.Uri.ToString();

        Request request = CreateRequest("PUT", uri, obj.ToBytes());

        bool done = false;
        DLog.Log("URI: " + uri, DLogColor.CYAN);
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 200) { 
                Dictionary<string, object> jsonObjectId = new Dictionary<string, object>();
                jsonObjectId = JsonUtil.Deserialize(response.Text);
            
                if (onResponse != null) {
                    onResponse(jsonObjectId);
                }
            }
            else { 
                DLog.LogError(response.status + " : " + response.message);
                if (onResponse != null) {
                    onResponse(null);
                }
            }

            done = true;
        });

        while (!request.isDone) { 
            yield return null;
        }

        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false && onResponse != null) {
                DLog.LogError("503 : Service Unavailable");
                onResponse(null);
            }
        }
    }

    /// <summary>
    /// The callback gets null on status 200 and an error string otherwise. This is the reverse of
    /// the Login convention, so callers must test for null to detect success.
    /// </summary>
    public System.Collections.IEnumerator UpdateObjectInStore(string storeName, string objectId, JsonObject obj, Action<string> onResponse) { 
        string uri = string.Format("{0}/store/{1}/{2}/", CloudStoreUri, WWW.EscapeURL(storeName), objectId);
        
        Request request = CreateRequest("PUT", uri, obj.ToBytes());
        
        bool done = false;
        DLog.Log("URI: " + uri, DLogColor.CYAN);
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 200) { 
                if (onResponse != null) {
                    onResponse(null);
                }
            }
            else { 
                if (onResponse != null) {
                    onResponse(response.status + " : " + response.message);
                }
            }

            done = true;
        });

        while (!request.isDone) { 
            yield return null;
        }

        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false && onResponse != null) {
                onResponse("503 : Service Unavailable");
            }
        }
    }

    /// <summary>
    /// Uses the same null-means-success convention as UpdateObjectInStore.
    /// </summary>
    public System.Collections.IEnumerator DeleteObjectFromStore(string storeName, string objectId, Action<string> onResponse) { 
        string uri = string.Format("{0}/store/{1}/{2}/", CloudStoreUri, WWW.EscapeURL(storeName), objectId);
        
        Request request = CreateRequest("DELETE", uri);

        bool done = false;
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 200) { 
                if (onResponse != null) { 
                    onResponse(null);
                }
            }
            else { 
                if (onResponse != null) { 
                    onResponse(response.status + " : " + response.message);
                }
            }

            done = true;
        });

        while (!request.isDone) { 
            yield return null;
        }

        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false && onResponse != null) {
                onResponse("503 : Service Unavailable");
            }
        }
    }

    /// <summary>
    /// Uses the current agent string and a 30-second timeout; the agent sent is recorded for Init.
    /// </summary>
    public System.Collections.IEnumerator Logout(Action<string> onLogout, Action<string> onError) { 
        return Logout(onLogout, onError, null, 30); // Default timeout to 30-seconds
    }
    /// <summary>
    /// Both callbacks are invoked without null checks, so callers must pass both. Init calls this
    /// overload with the recorded agent and passes it as forceUA so the record is not rewritten.
    /// </summary>
    private System.Collections.IEnumerator Logout(Action<string> onLogout, Action<string> onError, string userAgentOverride=null, float timeout=30) { 
        string uri = string.Format("{0}/user/logout/", CloudStoreUri);
        Request request = CreateRequest("GET", uri, forceUA:userAgentOverride, timeout:timeout);

        bool done = false;
        SimpleWWW.Instance.Send(request, (Response response) => { 
            if (response.status == 200) { 
                ready = false;
                onLogout(null);
            }
            else { 
                onError(response.status + " : " + response.message);
            }

            done = true;
        });

        while (!request.isDone) { 
            yield return null;
        }

        if (done == false) { 
            yield return new WaitForEndOfFrame();

            if (done == false) { 
                onError("503 : Service Unavailable");
            }
        }
    }
}
