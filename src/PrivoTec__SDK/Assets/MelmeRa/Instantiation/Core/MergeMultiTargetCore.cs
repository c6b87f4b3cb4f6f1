/*
 * Keeps a local copy of a multi-target dataset, an XML file plus a binary .dat file, under the
 * app's persistent data folder. It also keeps the XML's cube size values matched to
 * NorvaRen.CubeScaleFactor. Awake registers a single instance, seeds both files from Resources
 * when either is missing, or rescales the existing XML when the stored factor differs. Start reads
 * the last stored dataset version and asks the server for the current one. A different answer
 * downloads both files, rescales the XML, and records the new version and check time in
 * file-backed prefs. It then tears down all GameObjects and reloads scene 0. ScaleFactorTheXML and
 * ExtractString do the text rewriting shared by every write path.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelmeRa
{
    public class MergeMultiTargetCore : MonoBehaviour
    {
        private string URL_Com = "https://toolverification.example/MCSDK/MULTICUBE/";
        /// <summary>
        /// Read in Start from the MergeMultiTargetVersion pref file. It is compared as raw text
        /// against the server's reply.
        /// </summary>
        private string currVersion = "";
        /// <summary>
        /// Set by CheckUpdate and saved by UpdateFiles only after both files are written.
        /// </summary>
        private string newVersion = "";
        [HideInInspector]
        public bool debug = false;

        /// <summary>
        /// Packed YYMMDDHH-style time taken in CheckUpdate. UpdateFiles stores it later as the last
        /// check time.
        /// </summary>
        private int currentTime = 0;

        /// <summary>
        /// Set in Awake by the first instance. Any later instance destroys its own GameObject
        /// instead.
        /// </summary>
        private static MergeMultiTargetCore s_ins;

        public static MergeMultiTargetCore instance
        {
            get { return s_ins; }
        }

        /// <summary>
        /// Absolute path of the XML copy that other code reads. It is set in Awake, so it stays
        /// null until an instance has woken.
        /// </summary>
        public static string DataSet { get; private set; }

        void Awake()
        {
            // Uses Unity's overloaded equality, so an instance already destroyed, for example by
            // RestartGame, compares equal to null and lets a new one register.
            if (instance != null)
            {
                Destroy(this.gameObject);
                Debug.LogError("More Than 1 MergeMultiTargetCore!!!");
            }
            else
            {
                s_ins = this;

                DataSet = Application.persistentDataPath + "/mcsdkdata/multicube/MelmeRa.xml";

                if (!Directory.Exists(Application.persistentDataPath + PATH_MultiFile))
                {
                    Directory.CreateDirectory(Application.persistentDataPath + PATH_MultiFile);
                }

                if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
                {
                    Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);
                }

                // Both files are regenerated together if either one is missing, so the pair always
                // comes from the same source.
                if (!File.Exists(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml") || !File.Exists(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.dat"))
                {
                    LoadInitData();
                }
                else
                {
                    // GetFloat returns 0 when no factor has been stored. LoadInitData does not
                    // store one, so a later launch with a non-zero factor takes this branch and
                    // rewrites the XML again.
                    if (MergeUtility.GetFloat("cubeScaleFactor") != NorvaRen.CubeScaleFactor)
                    {
                        StartCoroutine(UpdateScale());
                    }
                }
            }
        }

        /// <summary>
        /// Reads, rewrites and saves the XML, yielding one frame between the read and the rewrite.
        /// The new factor is recorded only after the write succeeds.
        /// </summary>
        IEnumerator UpdateScale()
        {
            //Store to external location
            if (File.Exists(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml"))
            {
                string XMLData = File.ReadAllText(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml");
                yield return null;
                XMLData = ScaleFactorTheXML(XMLData);
                File.WriteAllText(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml", XMLData);
                MergeUtility.SetFloat("cubeScaleFactor", NorvaRen.CubeScaleFactor);
            }
            else
            {
                LoadInitData();
                yield return null;
            }
        }

        /// <summary>
        /// Synchronous variant with no coroutine. The XML is rewritten from
        /// NorvaRen.CubeScaleFactor, while scaleTp is what gets stored as the recorded factor.
        /// </summary>
        public static void UpdateScaleEditor(float scaleTp)
        {
            //Store to external location
            if (File.Exists(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml"))
            {
                string XMLData = File.ReadAllText(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml");
                XMLData = ScaleFactorTheXML(XMLData);
                File.WriteAllText(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml", XMLData);
                MergeUtility.SetFloat("cubeScaleFactor", scaleTp);
            }
            else
            {
                LoadInitData();
            }
        }


        /// <summary>
        /// Rewrites the first size="..."/&gt; value to "S S" and each face's offset to S / 2, where
        /// S is the current factor in invariant-culture format. For S = 0.06 this gives size="0.06
        /// 0.06" and, for example, .Left translation="-0.03 0 0". The minus sign is part of START
        /// for Left, Back and Bottom, so only the magnitude is replaced. Replace swaps every exact
        /// copy of the matched text, not only the first.
        /// </summary>
        public static string ScaleFactorTheXML(string XMLData)
        {
            // START is part of the text searched for. If the tag is absent, START + size + END
            // cannot occur, so Replace leaves the XML unchanged for that step.
            string START = "size=\"";
            string END = "\"/>";
            string size = ExtractString(XMLData, START, END);

            XMLData = XMLData.Replace(START + size + END, START + NorvaRen.CubeScaleFactor.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + NorvaRen.CubeScaleFactor.ToString(System.Globalization.CultureInfo.InvariantCulture) + END);
            string halfMCScale = (NorvaRen.CubeScaleFactor / 2f).ToString(System.Globalization.CultureInfo.InvariantCulture);

            START = ".Left\" translation=\"-";
            END = " 0 0\" rotation";
            size = ExtractString(XMLData, START, END);
            XMLData = XMLData.Replace(START + size + END, START + halfMCScale + END);

            START = ".Right\" translation=\"";
            END = " 0 0\" rotation";
            size = ExtractString(XMLData, START, END);
            XMLData = XMLData.Replace(START + size + END, START + halfMCScale + END);

            START = ".Front\" translation=\"0 0 ";
            END = "\" rotation";
            size = ExtractString(XMLData, START, END);
            XMLData = XMLData.Replace(START + size + END, START + halfMCScale + END);

            START = ".Back\" translation=\"0 0 -";
            END = "\" rotation";
            size = ExtractString(XMLData, START, END);
            XMLData = XMLData.Replace(START + size + END, START + halfMCScale + END);

            START = ".Top\" translation=\"0 ";
            END = " 0\" rotation";
            size = ExtractString(XMLData, START, END);
            XMLData = XMLData.Replace(START + size + END, START + halfMCScale + END);

            START = ".Bottom\" translation=\"0 -";
            END = " 0\" rotation";
            size = ExtractString(XMLData, START, END);
            XMLData = XMLData.Replace(START + size + END, START + halfMCScale + END);

            return XMLData;
        }

        /// <summary>
        /// Seeds both files from the Resources assets MelmeRa and MelmeRaDat. The XML is scaled
        /// before it is written, so a fresh copy already matches the current factor.
        /// </summary>
        private static void LoadInitData()
        {
            if (!Directory.Exists(Application.persistentDataPath + PATH_MultiFile))
            {
                Directory.CreateDirectory(Application.persistentDataPath + PATH_MultiFile);
            }

            if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
            {
                Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);
            }

            TextAsset MelmeRaXML = Resources.Load("MelmeRa") as TextAsset;
            string XMLData = ScaleFactorTheXML(MelmeRaXML.text);

            //Store to external location
            File.WriteAllText(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml", XMLData);

            TextAsset MelmeRaDat = Resources.Load("MelmeRaDat") as TextAsset;
            File.WriteAllBytes(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.dat", MelmeRaDat.bytes);

            // The loaded assets are released once their contents are on disk.
            Resources.UnloadAsset(MelmeRaXML);
            Resources.UnloadAsset(MelmeRaDat);
        }



        // Use this for initialization
        void Start()
        {
            // "2" is used as the version when no version file has been saved yet.
            currVersion = GetString("MergeMultiTargetVersion", "2");
            StartCheckUpdate();
        }

        /// <summary>
        /// Retries every 300 seconds by method name while there is no network.
        /// </summary>
        void StartCheckUpdate()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
                StartCoroutine(CheckUpdate());
            else
            {
                Invoke("StartCheckUpdate", 300);
            }
        }

        IEnumerator CheckUpdate()
        {
            currentTime = System.DateTime.Now.Year * 1000000 % 100000000 + System.DateTime.Now.Month * 10000 + System.DateTime.Now.Day * 100 + System.DateTime.Now.Hour;

            // GetInt returns 0 when the file is missing, so the first check always proceeds. The
            // value is only written after a full file update. Until then, every run performs the
            // version request.
            int lastCheckTime = MergeUtility.GetInt("MergeTargetCoreCheckTime");

            // Nothing is done, and no retry is scheduled, when the stored check time is not
            // earlier than now.
            if (currentTime > lastCheckTime)
            {
                if (debug)
                    Debug.Log("Start Check Update");

                WWW mywww = new WWW(URL_Com + "?action=version");

                yield return mywww;


                if (string.IsNullOrEmpty(mywww.error))
                {
                    // Any differing reply counts as a new version, whether it is newer, older or
                    // any other text.
                    if (mywww.text != currVersion)
                    {
                        newVersion = mywww.text;

                        StartUpdateFiles();
                    }
                    else
                    {
                        if (debug)
                            Debug.LogWarning("DB Version Are Same");
                    }
                }
                else
                {
                    if (debug)
                        Debug.LogError("mywww.error - " + mywww.error);
                    // A failed version request retries the whole check in 300 seconds.
                    Invoke("StartCheckUpdate", 300);
                }
            }
        }

        /// <summary>
        /// Retries the download every 120 seconds by method name while offline.
        /// </summary>
        void StartUpdateFiles()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
                StartCoroutine(UpdateFiles());
            else
            {
                Invoke("StartUpdateFiles", 120);
            }
        }

        /// <summary>
        /// Downloads the XML, then the .dat. Files, version and check time are written only when
        /// both requests succeed, so a partial download never replaces the local pair.
        /// </summary>
        IEnumerator UpdateFiles()
        {
            if (debug)
                Debug.Log("Start File Update");

            WWW www1 = new WWW(URL_Com + "?action=file&arg=MelmeRa.xml");

            yield return www1;

            if (string.IsNullOrEmpty(www1.error))
            {
                WWW www2 = new WWW(URL_Com + "?action=file&arg=MelmeRa.dat");

                yield return www2;

                if (string.IsNullOrEmpty(www2.error))
                {
                    string XMLData = www1.text;
                    XMLData = ScaleFactorTheXML(XMLData);

                    // The two writes are not atomic together. A failure between them could leave a
                    // new XML beside the previous .dat.
                    File.WriteAllText(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.xml", XMLData);
                    File.WriteAllBytes(Application.persistentDataPath + PATH_MultiFile + "MelmeRa.dat", www2.bytes);

                    www1.Dispose();
                    www2.Dispose();

                    // Version and check time are saved before the restart. That way, the reloaded
                    // scene sees the update as already done.
                    SetString("MergeMultiTargetVersion", newVersion);
                    MergeUtility.SetInt("MergeTargetCoreCheckTime", currentTime);

                    if (debug)
                        Debug.Log("Done File Update");

                    RestartGame();
                }
                else
                {
                    if (debug)
                        Debug.LogError("error - Download MelmeRa.dat Server Error");

                    www1.Dispose();
                    www2.Dispose();

                    // Either download failing restarts both downloads from the XML.
                    Invoke("StartUpdateFiles", 120);
                }

            }
            else
            {
                if (debug)
                    Debug.LogError("error - Download MelmeRa.xml Server Error");

                www1.Dispose();

                Invoke("StartUpdateFiles", 120);

            }
        }

        /// <summary>
        /// The same folder is used by MergeUtility's prefs helpers, so keys written through either
        /// class share one namespace.
        /// </summary>
        static string PATH_MultiFile = "/mcsdkdata/multicube/";
        static string PATH_MergePrefs = "/mcsdkdata/playerprefs/";

        /// <summary>
        /// Destroys every active GameObject found, including this one, and then loads the first
        /// scene in the build list. The next Awake therefore starts a fresh instance against the
        /// new files.
        /// </summary>
        void RestartGame()
        {
            DeleteAll();
            SceneManager.LoadScene(0);
        }

        void DeleteAll()
        {
            GameObject[] objects = FindObjectsOfType<GameObject>();
            foreach (GameObject obj in objects)
            {
                Destroy(obj);
            }
        }

        /// <summary>
        /// Each key is its own file named after the key. The whole file content is the value.
        /// </summary>
        static string GetString(string key, string defaultStr = "")
        {
            if (File.Exists(Application.persistentDataPath + PATH_MergePrefs + key))
            {
                return File.ReadAllText(Application.persistentDataPath + PATH_MergePrefs + key);
            }
            else
                return defaultStr;
        }

        static void SetString(string key, string value)
        {
            if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
            {
                Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);
            }

            File.WriteAllText(Application.persistentDataPath + PATH_MergePrefs + key, value);

        }

        /// <summary>
        /// Returns the text between the first startTag and the next endTag after it. It returns ""
        /// when endTag is not found or nothing lies between. If startTag is absent, IndexOf gives
        /// -1 and start becomes startTag.Length - 1.
        /// </summary>
        static string ExtractString(string sourceStr, string startTag, string endTag)
        {
            int start = sourceStr.IndexOf(startTag) + startTag.Length;
            int end = sourceStr.IndexOf(endTag, start);

            if (end == -1 || start == end)
            {
                return "";
            }
            else
            {
                return sourceStr.Substring(start, end - start);
            }
        }
    }
}
