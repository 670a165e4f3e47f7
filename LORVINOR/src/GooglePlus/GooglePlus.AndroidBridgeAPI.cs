/*
 * AndroidGooglePlus implements the backend by forwarding each member to a static method of
 * AndroidGooglePlusBridgeAPI. Actions pass the reply GameObject and method names on, so the Java
 * side answers later through Unity messaging. Getters block and return the Java result directly.
 * The bridge caches Unity's current activity on first use. Every call then asks the Java bridge
 * class for its instance via a static getInstance(activity) and invokes the named method on it.
 */
using UnityEngine;

namespace GooglePlus
{
    public sealed class AndroidGooglePlus : AbstractGooglePlus
    {
        #region GooglePlusPluginOverride

        public AndroidGooglePlus()
        {
        }

        /// <summary>
        /// Unlike the other actions, this replies at once: it sends the JSON itself, for example
        /// {"isSuccess":true}, to the requested handler before returning.
        /// </summary>
        public override bool IsSilentAuthentication(GoogleRequest request)
        {
            bool status = AndroidGooglePlusBridgeAPI.trySilentAuthentication();
            //-- direct response
            GameObject.Find(request.objectName).SendMessage(request.methodName, "{\"isSuccess\":" + (status ? "true" : "false") + "}", SendMessageOptions.DontRequireReceiver);
            return status;
        }

        #endregion

        #region IGooglePlus implementation

        //-- gets the gplus access token
        public override string AccessToken
        {
            get { return AndroidGooglePlusBridgeAPI.getToken(); }
        }

        //-- checks whether the user has a stored authentication
        public override bool IsLoggedIn
        {
            get { return AndroidGooglePlusBridgeAPI.hasAuthInKeychain(); }
        }

        //-- initialize the google plus instance
        public override void Init(GoogleRequest request, string appId, string scope)
        {
            // The Java method takes the client ID and scope before the reply target names.
            AndroidGooglePlusBridgeAPI.initGooglePlus(appId, scope, request.objectName, request.methodName);
        }

        //-- signs the user to google plus
        public override void Login(GoogleRequest request)
        {
            AndroidGooglePlusBridgeAPI.signIn(request.objectName, request.methodName);
        }

        //-- disconnects the users google plus account
        public override void Disconnect(GoogleRequest request)
        {
            AndroidGooglePlusBridgeAPI.disconnect(request.objectName, request.methodName);
        }

        //-- share some content with gplus
        public override void Share(GoogleRequest request, string message, string url)
        {
            AndroidGooglePlusBridgeAPI.share(message, url, request.objectName, request.methodName);
        }

        #endregion
        public override bool IsPublishPermission
        {
            get { return AndroidGooglePlusBridgeAPI.hasPublishPermission(); }
        }

        public override string RefreshToken
        {
            get { return AndroidGooglePlusBridgeAPI.getRefreshToken(); }
        }

        public override string UserId
        {
            get { return AndroidGooglePlusBridgeAPI.getUserID(); }
        }

        
    }


    public class AndroidGooglePlusBridgeAPI
    {
        /// <summary>
        /// Name of the static field on UnityPlayer that holds the running activity.
        /// </summary>
        private const string CurrentActivity = "currentActivity";


        private const string ClassUnityPlayer = "com.unity3d.player.UnityPlayer";
        protected const string ClassInstanceMethod = "getInstance";


        private AndroidJavaObject _androidActivity;
        private static AndroidGooglePlusBridgeAPI _instance = null;

        /// <summary>
        /// Fully qualified Java class whose static getInstance is called in GetAndroidJavaObject.
        /// </summary>
        protected string ClassAndroidAPI
        {
            get { return "com.fenreren.us.unitygoogleplus.api.GooglePlusBridgeAPI"; }
        }

        public virtual void Init()
        {
            // The using block disposes only the UnityPlayer class wrapper; the activity reference
            // is kept.
            using (AndroidJavaClass jc = new AndroidJavaClass(ClassUnityPlayer))
            {
                _androidActivity = jc.GetStatic<AndroidJavaObject>(CurrentActivity);
            }
        }

        /// <summary>
        /// Created once; the activity is captured at that moment and reused by every later call.
        /// </summary>
        public static AndroidGooglePlusBridgeAPI Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AndroidGooglePlusBridgeAPI();
                    _instance.Init();
                }
                return _instance;
            }
        }

        public virtual AndroidJavaObject GetActivity
        {
            get { return _androidActivity; }
        }

        public virtual AndroidJavaObject GetAndroidJavaObject
        {
            get
            {
                // Runs on every access, so each Call repeats the class lookup and the getInstance
                // call with the cached activity.
                AndroidJavaClass nativeBridge = new AndroidJavaClass(ClassAndroidAPI);
                AndroidJavaObject JavaObject = nativeBridge.CallStatic<AndroidJavaObject>(ClassInstanceMethod, GetActivity);
                return JavaObject;
            }
        }

        /// <summary>
        /// T must match the Java return type, as string and bool do in the getters below.
        /// </summary>
        public T Call<T>(string method, params object[] param)
        {
            return GetAndroidJavaObject.Call<T>(method,param);
        }

        public void Call(string method, params object[] param)
        {
            GetAndroidJavaObject.Call(method, param);
        }

        public static void initGooglePlus(string clientID, string scope, string gameObject, string method)
        {
            Instance.Call("initGooglePlus", clientID, scope, gameObject, method);
        }

        public static void signIn(string gameObject, string method)
        {
            Instance.Call("signIn", gameObject, method);
        }

        public static void signOut(string gameObject, string method)
        {
            Instance.Call("signOut", gameObject, method);
        }

        public static void disconnect(string gameObject, string method)
        {
            Instance.Call("disconnect", gameObject, method);
        }

        public static void share(string message, string url, string gameObject, string method)
        {
            // The Java method is named shareToGPlus, not share.
            Instance.Call("shareToGPlus", message, url, gameObject, method);
        }

        public static string getToken()
        {
            return Instance.Call<string>("getToken");
        }

        public static string getUserID()
        {
            return Instance.Call<string>("getUserID");
        }

        public static string getRefreshToken()
        {
            return Instance.Call<string>("getRefreshToken");
        }

        public static bool hasPublishPermission()
        {
            return Instance.Call<bool>("hasPublishPermission");
        }

        public static bool hasAuthInKeychain()
        {
            return Instance.Call<bool>("hasAuthInKeychain");
        }

        /// <summary>
        /// Returns the Java result synchronously; AndroidGooglePlus turns it into the reply
        /// message.
        /// </summary>
        public static bool trySilentAuthentication()
        {
            return Instance.Call<bool>("trySilentAuthentication");
        }
    }
}
