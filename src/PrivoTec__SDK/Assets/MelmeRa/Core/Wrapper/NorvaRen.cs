/*
 * Sets up the SDK singleton, adds the headset, multi-target and conf components to its object, and
 * checks the developer key with a license server. The key and cube scale come from the inspector
 * or from StartCore. The scale is pushed to the multi-target core and to the scaler root object.
 * The key status is cached locally. Codes for an invalid or deactivated key block the app behind a
 * full-screen window whose only button quits.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

namespace MelmeRa
{
    public class NorvaRen : MonoBehaviour
    {
        /// <summary>
        /// Constant false, so Awake copies the inspector scale, Start runs the license check
        /// itself, and OnValidate forwards scale edits.
        /// </summary>
        const bool isUnity20172 = false;

        public static NorvaRen instance;

        [Header("Deprecated in Unity 2017.2!")]
        public string developmentKey;      //get this from you MelmeRa Account
        public static string developmentKey2;      //get this from you MelmeRa Account for unity2017.2
        [Header("Deprecated in Unity 2017.2!")]
        public float cubeScaleFactor = 0.072f;
        public static float cubeScaleFactor2 = 0.072f;
        public bool debugMode = false;

        int currentTime = 0;
        string mErrorText = "";
        bool blockApp = false;

        void Awake()
        {
            if (instance != null)
            {
                Debug.LogError("More than 1 NorvaRen!!!");
                // Removes only this component from the duplicate; the first instance stays
                // registered.
                DestroyImmediate(this);
            }
            else
            {
                instance = this;

                if (!isUnity20172)
                {
                    cubeScaleFactor2 = cubeScaleFactor;
                }

                // instance is set before these are added, so HeadsetCompatibilityCore's Awake can
                // already read debugMode through it.
                gameObject.AddComponent<HeadsetCompatibilityCore>();
                gameObject.AddComponent<MergeMultiTargetCore>();
                gameObject.AddComponent<MergeConf>();
            }

        }

        public static float CubeScaleFactor
        {
            get
            {
                return cubeScaleFactor2;
            }
        }

        void Start()
        {
            //Do Not use it for unity2017.2 and higher!!!
            if (!isUnity20172)
            {
                StartCore("", 0);
            }
        }

        public void StartCore(string keyTp, float cubeScaleFactorTp)
        {
            // Only a non-empty key together with a non-zero scale overrides the inspector values;
            // StartCore("", 0) falls back to the inspector fields.
            if (keyTp != "" && cubeScaleFactorTp != 0)
            {
                if (developmentKey2 != keyTp)
                {
                    developmentKey2 = keyTp;
                }
                if (cubeScaleFactor2 != cubeScaleFactorTp)
                {
                    cubeScaleFactor2 = cubeScaleFactorTp;
                }
            }
            else //using value from editor.
            {
                developmentKey2 = developmentKey;
                cubeScaleFactor2 = cubeScaleFactor;
            }

            StartLicenseCheck();
        }

        public static void UpdateKey(string keyTp)
        {
            developmentKey2 = keyTp;
        }

        public static void UpdateScale(float cubeScaleFactorTp)
        {
            cubeScaleFactor2 = cubeScaleFactorTp;
            // The object named MergeMultiTargetScalerRoot, if present, is rescaled too: a factor
            // of 0.072 gives it a uniform scale of 0.072.
            MergeMultiTargetCore.UpdateScaleEditor(cubeScaleFactorTp);

            GameObject scalerRoot = GameObject.Find("MergeMultiTargetScalerRoot");
            if (scalerRoot != null)
            {
                scalerRoot.transform.localScale = Vector3.one * cubeScaleFactor2;
            }
        }


        /// <summary>
        /// Runs in the editor when the script loads or an inspector value changes, so scale edits
        /// apply outside play mode.
        /// </summary>
        void OnValidate()
        {
            if (!isUnity20172)
            {
                UpdateScale(cubeScaleFactor);
            }
        }

        void StartLicenseCheck()
        {
            //set time for later use
            currentTime = (System.DateTime.Now.Year * 10000) + (System.DateTime.Now.Month * 100) + System.DateTime.Now.Day;
            // z is the packed date of the last saved server answer and y the last saved status; an
            // empty y means none was ever saved.
            int z = MergeUtility.GetInt("DeveloperKeyStatusCheckTime");
            string y = MergeUtility.GetString("DeveloperKeyStatus");

            // Offline, a saved status is reapplied without being saved again; with no saved status
            // nothing blocks.
            if (!InternetStatus())
            {
                if (!string.IsNullOrEmpty(y))
                {
                    SetDeveloperKeyStatus(y, false);
                }
            }
            else
            {
                // A cached valid status is trusted until the packed date exceeds the stored one by
                // more than 2; any other cached status is checked again on every start.
                if (y != "1" || (y == "1" && (currentTime - z > 2)))
                {
                    //do not send call if key is not the same length as original key
                    if (developmentKey2.Length >= 40)
                    {
                        string url = UrlBuilder(developmentKey2, Application.identifier, Application.platform.ToString(), Application.companyName, Application.productName);
                        StartCoroutine(CheckWithServer(url));
                    }
                    else
                    {
                        // A key shorter than 40 characters gets status "0" locally, which blocks
                        // the app, but nothing is saved because isFromServer is false.
                        SetDeveloperKeyStatus("0", false);
                    }
                }
            }
        }

        void SetDeveloperKeyStatus(string codeTp, bool isFromServer = false)
        {
            // Codes "0" and "2" block and "1" unblocks. Any other reply leaves the app running and
            // is never saved, so a server error keeps the cached status.
            bool saveFlg = true;
            switch (codeTp)
            {
                case "0":   //INVALID KEY
                    blockApp = true;
                    break;
                case "2": //NOT ACTIVATED
                    blockApp = true;
                    break;
                case "1": //VALID
                    blockApp = false;
                    break;
                default:
                    //error from Server....
                    blockApp = false;
                    saveFlg = false;
                    break;
            }

            //Only Save if its from server.
            if (isFromServer)
            {
                if (saveFlg)
                    MergeUtility.SetString("DeveloperKeyStatus", codeTp); //save license state
            }

            // Called for every code, but the text only shows while blockApp is true; "-1" and "3"
            // set a message yet fall to the non-blocking default above.
            SetErrorCode (codeTp);
        }

        string GetPersistantFilePath()
        {
            var path = Application.persistentDataPath + "/MelmeRaPersistantFile.dat";
            return path;
        }

        bool InternetStatus()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        IEnumerator CheckWithServer(string url)
        {
            WWW www = new WWW(url);
            yield return www;

            // On a request error nothing is saved, so the check time stays old and the next start
            // asks again.
            if (String.IsNullOrEmpty(www.error))
            {
                SetDeveloperKeyStatus(www.text, true);
                MergeUtility.SetInt("DeveloperKeyStatusCheckTime", currentTime);
            }

            yield return null;
        }

        void SetErrorCode(string errorCode)
        {
            switch (errorCode)
            {
                case "-1":
                    mErrorText = "Failed to initialize MelmeRa SDK, there are some unknown error in validating your license key!";
                    break;
                case "0":
                    mErrorText = "Failed to initialize MelmeRa SDK, license key does not exists!";
                    break;
                case "2":
                    mErrorText = "Failed to initialize MelmeRa SDK, license key has been deactivated!";
                    break;
                case "3":
                    mErrorText = "Failed to initialize MelmeRa SDK, license key has been deleted!";
                    break;
            }
        }

        void OnGUI()
        {
            // OnGUI runs every frame, so the window covers the screen for as long as the status
            // blocks.
            if (blockApp == true)
            {
                GUI.Window(
                    0,
                    new Rect(0, 0, Screen.width, Screen.height),
                    DrawWindowContent,
                    "Initialization Error"
                );
            }
        }
        //error variable
        private Texture2D _staticRectTexture;
        private GUIStyle _staticRectStyle;
        //handle error.
        private void DrawWindowContent(int id)
        {
            // Fills the area below the 25-pixel title bar with a solid purple box.
            GUIDrawRect(new Rect(0f, 25f, Screen.width, Screen.height), new Color(0.5f, 0, 0.5f));

            GUIStyle style = new GUIStyle();
            style.alignment = TextAnchor.MiddleLeft;
            style.fontSize = 25;
            style.wordWrap = true;

            GUI.Label(new Rect(10f, 25f, Screen.width - 20, Screen.height - 95), mErrorText, style);

            // The 150 by 50 button is centred horizontally, 60 pixels above the bottom edge.
            if (GUI.Button(new Rect(Screen.width / 2 - 75, Screen.height - 60, 150, 50), "Close"))
            {
                Application.Quit();
            }
        }
        private void GUIDrawRect(Rect position, Color color)
        {
            // The 1x1 texture and style are created once and reused. Each call recolours the pixel
            // and uploads it with Apply before drawing the stretched box.
            if (_staticRectTexture == null)
            {
                _staticRectTexture = new Texture2D(1, 1);
            }

            if (_staticRectStyle == null)
            {
                _staticRectStyle = new GUIStyle();
            }

            _staticRectTexture.SetPixel(0, 0, color);
            _staticRectTexture.Apply();

            _staticRectStyle.normal.background = _staticRectTexture;

            GUI.Box(position, GUIContent.none, _staticRectStyle);
        }

        string UrlBuilder(string devKey, string appID, string platform, string companyName, string appName)
        {
            string mainPage;

            // Android uses a different endpoint. Each query value is URL-escaped, so names with
            // spaces or ampersands keep the query string intact.
            if (Application.platform != RuntimePlatform.Android)
            {
                mainPage = "https://license-check.example/checkKey?";
            }
            else
            {
                mainPage = "http://accounts.example/check?";
            }

            StringBuilder stb = new StringBuilder(mainPage);
            stb.Append("key=").Append(WWW.EscapeURL(devKey)).Append("&");
            stb.Append("bundleID=").Append(WWW.EscapeURL(appID)).Append("&");
            stb.Append("platform=").Append(WWW.EscapeURL(platform)).Append("&");
            stb.Append("companyName=").Append(WWW.EscapeURL(companyName)).Append("&");
            stb.Append("appName=").Append(WWW.EscapeURL(appName));
            return stb.ToString();
        }

        public void OpenUrl(string toOpen)
        {
            Application.OpenURL(toOpen);
        }
    }
}
