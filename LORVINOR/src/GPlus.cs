/*
 * Wraps a Google Plus sign-in backend behind one lazily created GameObject that carries this
 * component, with static methods as the entry points. Init, Login, SilentLogin, Logout and Share
 * each pass the backend a GoogleRequest naming this GameObject and one of the On*Complete methods,
 * then store the caller's callback. The native side answers later by sending a JSON string to that
 * method by name. The handler decodes it into a success flag and calls the stored callback, then
 * the matching event. Token and state properties just forward to the backend.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class GPlus : MonoBehaviour
{
    #region GooglePlusResponses

    /// <summary>
    /// Becomes the GameObject's name, and every GoogleRequest reads it back through
    /// Instance.gameObject.name, so replies reach whichever object has this name.
    /// </summary>
    private const string GooglePlusResponseGameObject = "GooglePlus_Unity_Object";

    /// <summary>
    /// DecodeResponse reads only this key from the reply JSON.
    /// </summary>
    private const string RESPONSE_STATUS = "isSuccess";
    private const string RESPONSE_TOKEN_KEY = "accessToken";
    private const string RESPONSE_REFRESH_TOKEN_KEY = "refreshToken";

    #endregion

    //the root gplus object
    public GooglePlus.IGooglePlus googlePlus;

    /// <summary>
    /// Holds only the most recent caller's callback; a second Init before the first reply replaces
    /// it, and only the newer callback is called.
    /// </summary>
    public GooglePlus.GoogleActionCallback initCallback;

    public GooglePlus.GoogleActionCallback loginCallback;

    public GooglePlus.GoogleActionCallback logoutCallback;

    public GooglePlus.GoogleActionCallback shareCallback;

    #region Events

    /// <summary>
    /// Unlike the callback fields, these keep every subscriber across calls and fire after the
    /// per-call callback with the same status.
    /// </summary>
    public event GooglePlus.GoogleActionCallback onInit;

    public event GooglePlus.GoogleActionCallback onLogin;

    public event GooglePlus.GoogleActionCallback onLogout;

    public event GooglePlus.GoogleActionCallback onShare;

    #endregion

    private static GPlus _instance = null;

    /// <summary>
    /// Internal helper to ensure exists when instance called
    /// </summary>
    public static GPlus Instance
    {
        // The first access builds the GameObject, adds the component and then chooses the backend;
        // later accesses reuse it.
        get
        {
            if (_instance == null)
            {
                var gameObject = new GameObject(GooglePlusResponseGameObject);

                _instance = gameObject.AddComponent<GPlus>();
                _instance.InitScript();
            }

            return _instance;
        }
    }


    private void InitScript()
    {
        // The Android backend is chosen whatever the runtime platform is.
        googlePlus = new global::GooglePlus.AndroidGooglePlus();
    }

    /// <summary>
    /// The `as` cast yields null when the backend is not a T.
    /// </summary>
    private T Native<T>() where T : GooglePlus.AbstractGooglePlus
    {
        return googlePlus as T;
    }

    public static GooglePlus.AndroidGooglePlus Android
    {
        get { return Instance.Native<GooglePlus.AndroidGooglePlus>(); }
    }
    public static GooglePlus.iOSGooglePlus iOS
    {
        get { return null; }
    }

    //-- gets the gplus access token
    public static string AccessToken
    {
        get { return Instance.googlePlus.AccessToken; }
    }
    public static string RefreshToken
    {
        get { return Instance.googlePlus.RefreshToken; }
    }
    public static string UserId
    {
        get { return Instance.googlePlus.UserId; }
    }

    //-- checks whether the user has a stored authentication
    public static bool IsLoggedIn
    {
        get { return Instance.googlePlus.IsLoggedIn; }
    }

    public static bool IsPublishPermission
    {
        get { return Instance.googlePlus.IsPublishPermission; }
    }

    //-- initialize the google plus instance
    public static void Init(GooglePlus.GoogleActionCallback callback)
    {
        // ClientId and ScopeUrl come from GPlusSettings, which picks the entry for the current
        // platform.
        Instance.googlePlus.Init(new GooglePlus.GoogleRequest(Instance.gameObject.name, "OnInitComplete"), GooglePlus.GPlusSettings.Instance.ClientId, GooglePlus.GPlusSettings.Instance.ScopeUrl);
        Instance.initCallback = callback;
    }

    //-- signs the user to google plus
    public static void Login(GooglePlus.GoogleActionCallback callback)
    {
        Instance.googlePlus.Login(new GooglePlus.GoogleRequest(Instance.gameObject.name, "OnLoginComplete"));
        Instance.loginCallback = callback;
    }

    public static void SilentLogin(GooglePlus.GoogleActionCallback callback)
    {
        // Reuses the OnLoginComplete handler, so loginCallback and onLogin fire for silent and
        // interactive logins alike.
        Instance.googlePlus.IsSilentAuthentication(new GooglePlus.GoogleRequest(Instance.gameObject.name, "OnLoginComplete"));
        Instance.loginCallback = callback;
    }

    //-- disconnects the users google plus account
    public static void Logout(GooglePlus.GoogleActionCallback callback)
    {
        Instance.googlePlus.Disconnect(new GooglePlus.GoogleRequest(Instance.gameObject.name, "OnLogoutComplete"));
        Instance.logoutCallback = callback;
    }

    //-- share some content with gplus
    public static void Share(string message, string url, GooglePlus.GoogleActionCallback callback)
    {
        Instance.googlePlus.Share(new GooglePlus.GoogleRequest(Instance.gameObject.name, "OnShareComplete"), message, url);
        Instance.shareCallback = callback;
    }

    #region Responses
    /// <summary>
    /// Decodes the response.
    /// </summary>
    /// <returns>The response.</returns>
    /// <param name="jsonData">Json data.</param>
    /// <param name="status">If set to <c>true</c> status.</param>
    private Dictionary<string, object> DecodeResponse(string jsonData, out bool status)
    {
        // Anything that does not deserialize to a JSON object, such as an array or malformed text,
        // leaves dict null and status false.
        var dict = global::GooglePlus.MiniJSON.Json.Deserialize(jsonData) as Dictionary<string, object>;

        status = false;

        //-- eval the operation state
        if (dict != null && dict.ContainsKey(RESPONSE_STATUS))
        {
            string resultState = dict[RESPONSE_STATUS].ToString();
            // Example: a bool true becomes "True" through ToString, which misses this branch, and
            // bool.TryParse then accepts it case-insensitively. "1" becomes true here. A failed
            // parse of "0" or "yes" leaves status false.
            if(resultState.Length == 1 && resultState == "1")
            {
                status = true;
            }
            else
            {
                bool.TryParse(dict[RESPONSE_STATUS].ToString(), out status);
            }
        }
        
        // The dictionary is returned even when status is false; it may be null.
        return dict;
    }

    /// <summary>
    /// Reached only through Unity messaging by method name, so renaming it would break the name
    /// passed in Init.
    /// </summary>
    private void OnInitComplete(string jsonData)
    {
        Debug.Log("OnInitComplete - param = " + jsonData);
        bool status = false;
        Dictionary<string, object> responseOBJ = this.DecodeResponse(jsonData, out status);

        if (initCallback != null)
        {
            initCallback(status);
        }

        if (onInit != null)
        {
            onInit(status);
        }
    }

    //-- Example param:
    // {
    //    "isSuccess" : true | false | "1",
    //    "accessToken" : "XXXXXXX"
    // }
    private void OnLoginComplete(string jsonData)
    {
        Debug.Log("OnLoginComplete");
        bool status = false;
        Dictionary<string, object> responseOBJ = this.DecodeResponse(jsonData, out status);
        if (loginCallback != null)
        {
            loginCallback(status);
        }

        if (onLogin != null)
        {
            onLogin(status);
        }
    }

    //-- Example param:
    // {
    //    "isSuccess" : true | false
    // }
    private void OnLogoutComplete(string jsonData)
    {
        Debug.Log("OnLogoutComplete - param = " + jsonData);
        bool status = false;
        Dictionary<string, object> responseOBJ = this.DecodeResponse(jsonData, out status);
        if (logoutCallback != null)
        {
            logoutCallback(status);
        }

        if (onLogout != null)
        {
            onLogout(status);
        }
    }

    //-- Example param:
    // {
    //    "isSuccess" : "true" | "false"
    // }
    private void OnShareComplete(string jsonData)
    {
        Debug.Log("OnShareComplete - param = " + jsonData);
        bool status = false;
        Dictionary<string, object> responseOBJ = this.DecodeResponse(jsonData, out status);
        if (shareCallback != null)
        {
            shareCallback(status);
        }

        if (onShare != null)
        {
            onShare(status);
        }
    }
    #endregion
}
