/*
 * Groups static helpers for the library: display measurement in centimetres, a left/right screen
 * split for touches, platform checks, and a file-backed key/value store.
 * GetActualLadscapeScreenSize combines GetDPI with the screen resolution to give physical width,
 * height and diagonal. GetAdjustment builds on that to scale an offset by how much the screen's
 * long side differs from a base length. The prefs helpers keep one file per key under
 * persistentDataPath in the same folder MergeMultiTargetCore uses. They return empty or zero when
 * a file is missing.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.IO;

namespace MelmeRa  {
	//! All the utitlity functions are defined in this class.
	/*!
	  All the functions in this class are static. These are the helping functions which
	  can be touch from any where from inside or outside the library. 
 	*/ 	
	public class MergeUtility {

		public enum PhoneType {
			IPHONE, 	//!< Corresponds to (market name: iPhone 6 (4.7") and its smaller variants)
			ANDROID,    //!<Corresponds to (market name: Samsung Galaxy S6 (5.1"), Galaxy S7 (5.2"), and variants as well as Google Pixel XL (5.5"))
			UNKKNOWN, 	//!<Corresponds to N/A
			DEFAULT		//!<Corresponds to N/A 
		}
		public readonly static Vector3 BASE_IPHONE_DIMENSION = new Vector3(10.4f,5.8f,11.9f); //! Measurements in cms
		public readonly static Vector3 BASE_ANDROID_DIMENSION = new Vector3(11.2f,6.3f,12.85f); //! Measurements in cms
		public enum MergeClicker {LEFT_BUTTON, RIGHT_BUTTON};

		public const string WINDOW_TITLE = "Initialization Error";
		public const string MC_MANAGER_GAME_OBJECT = "MelmeRaManager";
		public const string PERSSTANT_FILE_NAME = "MelmeRaPersistantFile.dat";
		public const string MELMERA_CONFIG_FILE_PATH = "Assets/Resources/";
		public const string MELMERA_CONFIG_FILE	   = "MelmeRaConfiguration";
		public const string MELMERA_CONFIG_FILE_EXT  = ".asset";
		public const string FORWARD_SLASH              =  "/";
		public const char ASSIGNMENT_DELIM			   = '='; 

		public const string DEV_KEY       = "DEV_KEY";
		public const string VALIDATED 	  = "VALIDATED";
		public const string VALID 		  = "VALID";
		public const string APP_ID  	  = "APP_ID";
		public const string URL_PREFIX    = "https://keycheck.example/checkKey?";
		public const string URL_PREFIX_ANDROID   = "http://accounts.example/check?";
		public const float  IPHONE_WIDTH  = 10.4f;
		public const float  ANDROID_WIDTH  = 11.2f;
		public const float  DEFAULT_LENS_POS = 5.2f;
		public const float  INCH_TO_CM    = 2.54f;



		public MergeUtility() {
		}

		/// <summary>
		/// On Android, xdpi and ydpi are read separately from the activity's DisplayMetrics through
		/// JNI. Elsewhere, the single Screen.dpi value is used for both axes.
		/// </summary>
		public static Vector2 GetDPI() {
			Vector2 dpi = Vector2.zero;
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject act = actClass.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject metrics = new AndroidJavaObject("android.util.DisplayMetrics");
				act.Call<AndroidJavaObject>("getWindowManager")
					.Call<AndroidJavaObject>("getDefaultDisplay")
					.Call("getMetrics", metrics);

				dpi = new Vector2 (metrics.Get<float> ("xdpi"), metrics.Get<float> ("ydpi"));
			} else
				dpi = new Vector2 (Screen.dpi, Screen.dpi);
			
			return dpi;
		}

		public static Vector2 GetResolution() {
			return new Vector2 (Screen.width, Screen.height);
		}

		/// <summary>
		/// Integer division floors the half width, and x equal to it counts as left. With width
		/// 1081, half is 540, so x = 540 is LEFT and x = 540.5 is RIGHT.
		/// </summary>
		public static MergeClicker WhichButtonClicked(Vector3 touchPosition) {
			int halfScreenWidth =  Screen.width/2;

			if (touchPosition.x <= halfScreenWidth)
				return MergeClicker.LEFT_BUTTON;
			else
				return MergeClicker.RIGHT_BUTTON;
		}

		/// <summary>
		/// Converts pixels to centimetres per axis and puts the longer side in x whatever the
		/// orientation. The diagonal goes in z. For example, 1920 x 1080 at 440 dpi gives about
		/// 11.08 cm, 6.23 cm and a 12.72 cm diagonal.
		/// </summary>
		public static Vector3 GetActualLadscapeScreenSize() {
			Vector2 dpi = GetDPI ();
			Vector2 resolution = new Vector2 (Screen.width, Screen.height);

			float xCm = (resolution.x / dpi.x) * INCH_TO_CM;
			float yCm = (resolution.y / dpi.y) * INCH_TO_CM;

			float length = Mathf.Sqrt (xCm * xCm + yCm * yCm);
			Vector3 desiredDimensions;

			if (xCm >= yCm) {
				desiredDimensions.x = xCm;  //length
				desiredDimensions.y = yCm;  //height
			} else {
				desiredDimensions.y = xCm;  //height
				desiredDimensions.x = yCm;  //length
			}
			desiredDimensions.z = length;

			return desiredDimensions;
		}

		public static bool IsEditor () {
			return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.LinuxEditor;
		}

		public static bool IsMobileDevice() {
			return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
		}



		/// <summary>
		/// Evaluates to true only for touches in the Began phase.
		/// </summary>
		public static bool IsValidTouch(Touch t)  {
			return t.phase == TouchPhase.Began && t.phase != TouchPhase.Canceled && t.phase != TouchPhase.Ended;
		}

		/// <summary>
		/// Scales DEFAULT_LENS_POS by the relative difference between the screen's long side and
		/// baseDistance. The result is negative when the screen is shorter. A screen 11.08 cm long
		/// against IPHONE_WIDTH 10.4 gives 5.2 * 0.68 / 10.4, about 0.34. baseDistance must be
		/// non-zero.
		/// </summary>
		public static float GetAdjustment(float baseDistance) {
			float yAdjustmentInCMs = (GetActualLadscapeScreenSize().x -  baseDistance ) ;
			yAdjustmentInCMs = DEFAULT_LENS_POS *  (yAdjustmentInCMs/baseDistance);
			return yAdjustmentInCMs;
		}

		/// <summary>
		/// Same ratio as the overload above, applied to the caller's baseScreenPos instead of
		/// DEFAULT_LENS_POS.
		/// </summary>
		public static float GetAdjustment(float baseDistance, float baseScreenPos) {
			float yAdjustmentInCMs = (GetActualLadscapeScreenSize().x -  baseDistance ) ;
			yAdjustmentInCMs = baseScreenPos *  (yAdjustmentInCMs/baseDistance);
			return yAdjustmentInCMs;
		}

		public static string GetDebugString(string msg)
		{
			return "Merge_" + msg;
		}

        #region me_functions
        /// <summary>
        /// Same folder as MergeMultiTargetCore's PATH_MergePrefs, so a key written by either class
        /// is visible to both.
        /// </summary>
        static string PATH_MergePrefs = "/mcsdkdata/playerprefs/";
        /// <summary>
        /// A missing file gives "". The value is the file's full text, with no trimming.
        /// </summary>
        public static string GetString(string key)
        {
            if (File.Exists(Application.persistentDataPath + PATH_MergePrefs + key))
            {
                return File.ReadAllText(Application.persistentDataPath + PATH_MergePrefs + key);
            }
            else
                return "";
        }

        public static void SetString(string key, string value)
        {
            if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
            {
                Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);
            }

            File.WriteAllText(Application.persistentDataPath + PATH_MergePrefs + key, value);
        }



        /// <summary>
        /// Returns 0 both when the file is missing and when its text does not parse.
        /// </summary>
        public static int GetInt(string key)
        {
            if (File.Exists(Application.persistentDataPath + PATH_MergePrefs + key))
            {
                string temStr = File.ReadAllText(Application.persistentDataPath + PATH_MergePrefs + key);
                int temInt = 0;

                int.TryParse(temStr, out temInt);

                return temInt;
            }
            else
                return 0;
        }

        /// <summary>
        /// Creates the folder on demand, so callers may write before anything else has set it up.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
            {
                Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);
            }

            File.WriteAllText(Application.persistentDataPath + PATH_MergePrefs + key, value.ToString());
        }

        /// <summary>
        /// Parses with the current culture. It matches SetFloat's ToString(), which also uses the
        /// current culture. A missing file or unparseable text gives 0.
        /// </summary>
        public static float GetFloat(string key)
        {
            if (File.Exists(Application.persistentDataPath + PATH_MergePrefs + key))
            {
                string temStr = File.ReadAllText(Application.persistentDataPath + PATH_MergePrefs + key);
                float temFloat = 0;

                float.TryParse(temStr, out temFloat);

                return temFloat;
            }
            else
                return 0;
        }

        public static void SetFloat(string key, float value)
        {
            if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
            {
                Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);
            }

            File.WriteAllText(Application.persistentDataPath + PATH_MergePrefs + key, value.ToString());
        }
        #endregion


    }
} // End of MelmeRa Namespace
