/*
 * Keeps a small string key/value configuration that starts from built-in defaults, is overlaid by
 * a locally stored file at startup, and can be refreshed from a remote endpoint. Awake loads the
 * stored file into the shared static dictionary and finishes building the request URL with
 * platform and app details. Start then asks ShouldUpdate whether enough time has passed before
 * starting the network check. A successful reply is parsed into the same dictionary, stamped with
 * the current time and written back to disk. The file uses the same key^value|key^value format as
 * the server reply, XOR-masked by EncryptDecrypt.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MelmeRa
{

    public class MergeConf : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance and by the static getters. Stored or downloaded values
        /// overwrite these defaults key by key. Keys missing from both keep the values here.
        /// </summary>
        static Dictionary<string, string> confData
                            = new Dictionary<string, string>()
                            {
                            {"LinkBuy", "https://vendor.example/needacube" },
                            {"LinkTry", "https://vendor.example/download/file.php?f=paper-cube.pdf" },
                            {"ShowTryIt", "true" },
                            {"UpdateFrequency", "0" } ,
                            {"Version", "1" }
                            };

        private static string confName = "MCSDK";

        /// <summary>
        /// Only holds the config name at this point; Awake appends the platform, app id and app
        /// version, and CheckUpdate adds the current Version on each request.
        /// </summary>
        static string URL_Com = "https://conf.example/check?ConfName=" + confName;


        /// <summary>
        /// The file is loaded before the URL is finished. That way the Version sent later by
        /// CheckUpdate comes from the stored file when one exists.
        /// </summary>
        void Awake()
        {
            LoadFromFIle();

            if (Application.platform == RuntimePlatform.Android)
            {
                URL_Com += "&PlatForm=Android";
            }
            else
            {
                URL_Com += "&PlatForm=IOS";
            }

            URL_Com += "&AppID=" + Application.identifier;
            URL_Com += "&AppVersion=" + Application.version;
        }

        // Use this for initialization
        void Start()
        {
            if (ShouldUpdate())
            {
                StartCheckUpdate();
            }
        }

        /// <summary>
        /// True when the packed time since the last successful refresh is at least UpdateFrequency.
        /// With the default frequency of 0 the check always passes.
        /// </summary>
        static bool ShouldUpdate()
        {
            // Packs the time into a YYMMDDHH-style integer: Year * 1000000 % 100000000 keeps the
            // last two year digits in the millions place. Month 3, day 15, hour 9 then add 30000 +
            // 1500 + 9.
            int currentTime = System.DateTime.Now.Year * 1000000 % 100000000 + System.DateTime.Now.Month * 10000 + System.DateTime.Now.Day * 100 + System.DateTime.Now.Hour;
            int lastTime = GetInt("LastTimeUpdate");

            bool dueForUpdate = false;

            // Before any refresh there is no LastTimeUpdate key, so GetInt returns -1 and the
            // difference is positive.
            if (currentTime - lastTime >= GetInt("UpdateFrequency"))
            {
                dueForUpdate = true;
            }

            return dueForUpdate;
        }

        /// <summary>
        /// Retries by method name through Invoke while offline, so the method name must stay in
        /// step with the string below.
        /// </summary>
        void StartCheckUpdate()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
                StartCoroutine(CheckUpdate());
            else
            {
                Invoke("StartCheckUpdate", 60); //60 seconds
            }
        }

        /// <summary>
        /// The current Version is appended to the request on each call. After a payload is merged,
        /// that value reflects whatever Version the server sent.
        /// </summary>
        IEnumerator CheckUpdate()
        {
            Debug.LogWarning("URL_Com = " + URL_Com + "&Version=" + GetString("Version"));
            WWW mywww = new WWW(URL_Com + "&Version=" + GetString("Version"));

            yield return mywww;

            if (string.IsNullOrEmpty(mywww.error))
            {
                Debug.LogWarning("Update From Server \n" + mywww.text);

                // The replies "-1", "0" and "1" are status codes and leave the configuration
                // untouched. None of the three schedules a retry.
                if (mywww.text == "-1")
                {
                    Debug.LogError("Conf server return error");
                }
                else if (mywww.text == "0")
                {
                    Debug.LogError("Conf not found on server");
                }
                else if (mywww.text == "1")
                {
                    //No Update 
                }
                else
                {
                    // Any other reply is treated as a key^value|key^value payload and merged over
                    // the current values.
                    ProcessData(mywww.text);

                    int currentTime = System.DateTime.Now.Year * 1000000 % 100000000 + System.DateTime.Now.Month * 10000 + System.DateTime.Now.Day * 100 + System.DateTime.Now.Hour;

                    // LastTimeUpdate lives in the same dictionary, so SaveToFile persists it with
                    // the rest. The next ShouldUpdate then reads it back.
                    InsertValue("LastTimeUpdate", currentTime.ToString());

                    SaveToFile();
                }
            }
            else
            {
                // Only a transport error reaches here. It retries after 300 seconds, unlike the
                // 60-second offline retry.
                Invoke("StartCheckUpdate", 300);
            }
        }

        /// <summary>
        /// Returns -1 when the key is missing. TryParse overwrites the out value, so a present but
        /// non-numeric value gives 0 instead.
        /// </summary>
        public static int GetInt(string key)
        {
            int defaultInt = -1;

            if (confData.ContainsKey(key))
            {
                string temStr = confData[key];
                int.TryParse(temStr, out defaultInt);
            }

            return defaultInt;
        }

        public static string GetString(string key)
        {
            if (confData.ContainsKey(key))
            {
                return confData[key];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// A present key gives true only for a case-insensitive "true". Any other text gives false,
        /// and defaultValue is used only when the key is absent.
        /// </summary>
        public static bool GetBool(string key, bool defaultValue)
        {
            bool defaultBool = defaultValue;

            if (confData.ContainsKey(key))
            {

                if (confData[key].ToLower() == "true")
                    defaultBool = true;
                else
                    defaultBool = false;
            }

            return defaultBool;
        }

        /// <summary>
        /// Entries that do not split into exactly two parts are skipped silently. Examples are an
        /// empty token, a missing '^', or a value that itself contains '^'.
        /// </summary>
        static void ProcessData(string dataTp)
        {
            string[] tokens;
            string[] subtokens;

            tokens = dataTp.Split('|');
            foreach (string token in tokens)
            {
                subtokens = token.Split('^');

                if (subtokens.Length == 2)
                {
                    InsertValue(subtokens[0], subtokens[1]);
                }
            }
        }

        /// <summary>
        /// Later entries win. A key repeated in one payload ends with its last value.
        /// </summary>
        static void InsertValue(string key, string value)
        {
            if (confData.ContainsKey(key))
            {
                confData[key] = value;
            }
            else
            {
                confData.Add(key, value);
            }
        }

        /// <summary>
        /// When no file exists, the current defaults are written out immediately. The next launch
        /// then finds a file.
        /// </summary>
        static void LoadFromFIle()
        {
            //Load from External location
            if (File.Exists(Application.persistentDataPath + "/MCSK/" + confName))
            {
                string rawData = EncryptDecrypt(File.ReadAllText(Application.persistentDataPath + "/MCSK/" + confName));
                ProcessData(rawData);
            }
            else
            {
                SaveToFile();
            }
        }

        //dataTp is like LinkTry^LinkData|LinkBuy^LinkData
        static void SaveToFile()
        {
            //Store to external location
            if (!Directory.Exists(Application.persistentDataPath + "/MCSK"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/MCSK");
            }

            // Builds the same key^value|... format that ProcessData parses. A value containing '|'
            // or '^' would therefore split differently when reloaded.
            string result = "";

            foreach (KeyValuePair<string, string> keyValuePair in confData)   //Make a beautiful data to save in file
            {
                result += keyValuePair.Key + "^" + keyValuePair.Value + "|";
            }

            // Drops the trailing '|'. confData starts with five entries and no code here removes
            // keys, so result is never empty at this point.
            result = result.Substring(0, result.Length - 1);    //Remove last |

            File.WriteAllText(Application.persistentDataPath + "/MCSK/" + confName, EncryptDecrypt(result));
        }

        /// <summary>
        /// XORs every character with the same constant. Applying it twice restores the text, so one
        /// method serves both saving and loading.
        /// </summary>
        static string EncryptDecrypt(string textToEncrypt)
        {
            StringBuilder inSb = new StringBuilder(textToEncrypt);
            StringBuilder outSb = new StringBuilder(textToEncrypt.Length);
            char c;
            for (int i = 0; i < textToEncrypt.Length; i++)
            {
                c = inSb[i];
                c = (char)(c ^ 121);
                outSb.Append(c);
            }

            return outSb.ToString();
        }
    }
}
