/*
 * Keeps a local catalogue of headset profiles on disk and refreshes it from a remote server. On
 * first run it seeds a bundled "Merge" profile from resources. It then lists every .thumb file in
 * the thumbnail folder as a HeadsetsButtonData entry, marked supported when a matching .conf
 * exists. A version check deletes headsets the server no longer lists and downloads each listed
 * thumb and conf; only when every download succeeds does it save the new version and reload the
 * list. GetConf parses a headset's conf JSON and picks the entry that fits the current screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

namespace MelmeRa
{
    /// <summary>
    /// One selectable headset as read from disk: name is the thumb file name without its extension,
    /// thumb is the raw file bytes, and isSupported is true only when a conf of the same name
    /// exists.
    /// </summary>
    [System.Serializable]
    public class HeadsetsButtonData
    {
        public string name;
        public byte[] thumb;
        public bool isSupported;
    }

    //Config for different Device type
    [System.Serializable]
    public class HeadsetsConfigurationData
    {
        /// <summary>
        /// When true, a resolution match is accepted at any DPI; when false, deviceScreen.z must
        /// also equal Screen.dpi exactly.
        /// </summary>
        public bool ignorDpi = true;
        public Vector2 size;
        public Vector2 positions;
        public Vector2 distortionCoefficients;
        /// <summary>
        /// An all-zero value marks a fallback entry; otherwise x and y are compared with the long
        /// and short screen sides.
        /// </summary>
        public Vector3 deviceScreen; //ScreenSizeX ScreenSizeY Dpi
    }

    //Holder for save data [configuration List]
    [System.Serializable]
    public class HeadsetsConfigurationDataList
    {
        /// <summary>
        /// JsonUtility cannot read a bare JSON array, so each conf file holds an object whose
        /// headsetList field carries the entries.
        /// </summary>
        public List<HeadsetsConfigurationData> headsetList;
    }

    public class HeadsetCompatibilityCore : MonoBehaviour
    {
        #region INIT Variable
        public static HeadsetCompatibilityCore instance;
        #endregion

        #region FOR UPDATE
        /// <summary>
        /// Rebuilt by each LoadHeadsets call and returned by reference from GetHeadsets, so callers
        /// see it cleared and refilled after an update.
        /// </summary>
        List<HeadsetsButtonData> allHeadsets = new List<HeadsetsButtonData>();
        string URL_Com = "https://toolverification.example/MCSDK/HEADSETS2/";

        string PATH_HeadsetThumbFile = "/mcsdkdata/headset/thumb/";
        string PATH_HeadsetConfFile = "/mcsdkdata/headset/conf/";
        string PATH_MergePrefs = "/mcsdkdata/playerprefs/";

        /// <summary>
        /// Long and short screen sides, set in Start; they stay zero until then, so GetConf should
        /// not be called earlier.
        /// </summary>
        int screenX;
        int screenY;

        [HideInInspector]
        public bool debug = false;

        /// <summary>
        /// currVersion is the version saved after the last complete update; newVersion is the one
        /// the server just reported.
        /// </summary>
        string currVersion = "";
        string newVersion = "";
        int currentTime = 0;
        /// <summary>
        /// Stays false until the delayed SetReady fires or a completed update reloads the list.
        /// </summary>
        bool isDataReady = false;
        #endregion

        #region INIT
        void Awake()
        {
            if (instance != null)
            {
                Debug.LogError("More than 1 HeadsetCompatibilityCore!!!");
                DestroyImmediate(this);
            }
            else
            {
                // NorvaRen sets its instance before adding this component, so the debug endpoint
                // is chosen before any request is made.
                if (NorvaRen.instance.debugMode)
                {
                    Debug.LogWarning("Set To Debug mode");
                    URL_Com = "https://toolverification.example/MCSDK/HEADSETS2_Debug/";
                }
                else
                {
                    Debug.LogWarning("Set To Run mode");
                }

                instance = this;

                // The folders are created up front so the later listings and writes do not fail on
                // a missing directory.
                if (!Directory.Exists(Application.persistentDataPath + PATH_HeadsetThumbFile))
                    Directory.CreateDirectory(Application.persistentDataPath + PATH_HeadsetThumbFile);
                if (!Directory.Exists(Application.persistentDataPath + PATH_HeadsetConfFile))
                    Directory.CreateDirectory(Application.persistentDataPath + PATH_HeadsetConfFile);
                if (!Directory.Exists(Application.persistentDataPath + PATH_MergePrefs))
                    Directory.CreateDirectory(Application.persistentDataPath + PATH_MergePrefs);

            }
        }
        public List<HeadsetsButtonData> GetHeadsets()
        {
            return allHeadsets;
        }

        public bool dataIsReady
        {
            get
            {
                return isDataReady;
            }
        }

        void Start()
        {
            // Max and min make the pair independent of orientation: a 1080 by 1920 portrait screen
            // gives screenX 1920 and screenY 1080.
            screenX = Mathf.Max(Screen.width, Screen.height);
            screenY = Mathf.Min(Screen.width, Screen.height);

            // Empty until an update has completed, which makes the first check run at once instead
            // of after two seconds.
            currVersion = MergeUtility.GetString("MergeHeadsetVersion");

            // Seeds the bundled profile whenever its conf is missing, including after an update
            // pass deleted it.
            if (!File.Exists(Application.persistentDataPath + PATH_HeadsetConfFile + "Merge.conf"))
            {
                FirstTimeInit();
            }

            //start checking for change right away on first app open
            if (currVersion == "")
            {
                StartCheckUpdate();
            }
            else
            {
                Invoke("StartCheckUpdate", 2.0f);
            }
            // Passing true sets dataIsReady only after three seconds, unless a completed update
            // makes it ready sooner.
            LoadHeadsets(true);
        }

        void FirstTimeInit()
        {
            if (!CheckConf("Merge"))
            {
                TextAsset mergeConf = Resources.Load("MergeConf") as TextAsset;
                File.WriteAllBytes(Application.persistentDataPath + PATH_HeadsetConfFile + "Merge.conf", mergeConf.bytes);

                TextAsset mergeThumb = Resources.Load("MergeThumb") as TextAsset;
                File.WriteAllBytes(Application.persistentDataPath + PATH_HeadsetThumbFile + "Merge.thumb", mergeThumb.bytes);

                Resources.UnloadAsset(mergeConf);
                Resources.UnloadAsset(mergeThumb);
            }
        }

        /// <summary>
        /// Lists thumbs rather than confs, so a headset appears only when its thumbnail exists, and
        /// it shows as unsupported without a conf.
        /// </summary>
        void LoadHeadsets(bool isInitDelay = false)
        {
            allHeadsets.Clear();
            string selectPath = Application.persistentDataPath + PATH_HeadsetThumbFile;
            DirectoryInfo dir = new DirectoryInfo(selectPath);
            FileInfo[] info = dir.GetFiles("*.thumb");
            foreach (FileInfo f in info)
            {
                HeadsetsButtonData temp = new HeadsetsButtonData();
                // Replace with a null new value removes every ".thumb", so "Merge.thumb" yields
                // "Merge".
                temp.name = f.Name.Replace(".thumb", null);
                temp.thumb = File.ReadAllBytes(Application.persistentDataPath + PATH_HeadsetThumbFile + f.Name);
                temp.isSupported = File.Exists(Application.persistentDataPath + PATH_HeadsetConfFile + temp.name + ".conf");
                allHeadsets.Add(temp);
            }

            // A direct call cancels any pending delayed SetReady and marks the data ready at once.
            if (!isInitDelay)
            {
                CancelInvoke("SetReady");
                isDataReady = true;
            }
            else
            {
                Invoke("SetReady", 3.0f);
            }
        }

        void SetReady()
        {
            isDataReady = true;
        }
        #endregion

        #region UPDATE
        void StartCheckUpdate()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(CheckUpdate());
            }
            else
            {
                // Offline starts are retried every 300 seconds until the network is reachable.
                Invoke("StartCheckUpdate", 300.0f); //try again for every 300sec or 5min
            }
        }

        IEnumerator CheckUpdate()
        {
            currentTime = (System.DateTime.Now.Year * 10000) + (System.DateTime.Now.Month * 100) + System.DateTime.Now.Day;
            // The date is packed as year*10000 + month*100 + day, so a later day always gives a
            // larger integer. The stored check time is written only after a full download pass, so
            // until one succeeds every launch asks the server again.
            int timeChk = MergeUtility.GetInt("HeadsetCompatibilityCheckTime");
            //It Brings Version from Server And Compares It With Local, and will ask for update if local files are different from server
            if (currentTime > timeChk)
            {
                if (debug)
                    Debug.Log("Start Check Update");

                string webAction = "?action=version";
                WWW mywww = new WWW(URL_Com + webAction);
                yield return mywww;

                if (String.IsNullOrEmpty(mywww.error))
                {
                    // Any difference from the saved version, not only a newer one, starts the
                    // download pass.
                    if (mywww.text != currVersion)
                    {
                        newVersion = mywww.text;
                        StartUpdateFiles();
                    }
                    else
                    {
                        //No Change in HeadsetCompatibility
                        if (debug)
                            Debug.LogWarning("DB Version Are Same");
                    }
                }
                else
                {
                    if (debug)
                    Debug.LogError("mywww.error - " + mywww.error);
                    // A failed version request is retried after 300 seconds; a matching version
                    // schedules no further check during this run.
                    Invoke("StartCheckUpdate", 300.0f);
                }
            }

        }

        void StartUpdateFiles()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(UpdateFiles());
            }
            else
            {
                Invoke("StartUpdateFiles", 120.0f); //try again for every 120sec or 2min
            }
        }

        //delete file on local that not exist on server. (Remove Unsupport)
        void RemoveUnsupport(List<string> headsetNames)
        {
            // Each local thumb whose name the server did not list is deleted together with its
            // conf; confs without a thumb are not touched.
            string selectPath = Application.persistentDataPath + PATH_HeadsetThumbFile;
            DirectoryInfo dir = new DirectoryInfo(selectPath);
            FileInfo[] info = dir.GetFiles("*.thumb");

            foreach (FileInfo f in info)
            {
                string name = f.Name.Replace(".thumb", null);
                if (!headsetNames.Contains(name))
                {
                    File.Delete(Application.persistentDataPath + PATH_HeadsetThumbFile + f.Name);

                    if (File.Exists(Application.persistentDataPath + PATH_HeadsetConfFile + name + ".conf"))
                    {
                        File.Delete(Application.persistentDataPath + PATH_HeadsetConfFile + name + ".conf");
                    }
                }
            }
        }

        IEnumerator UpdateFiles()
        {
            if (debug)
                Debug.Log("Start File Update");

            string webAction = "?action=file&arg=list";
            WWW mywww = new WWW(URL_Com + webAction);
            yield return mywww;

            if (String.IsNullOrEmpty(mywww.error))
            {
                // "A,B" gives two names; an empty reply leaves only an empty name, so every local
                // thumb is removed and nothing is downloaded.
                string[] headsetNames = mywww.text.Split(','); //Expect Return in "A,B,C,D"
                RemoveUnsupport(new List<string>(headsetNames));
                for (int j = 0; j < headsetNames.Length; j++)
                {
                    if (headsetNames[j] != "" && headsetNames[j] == Path.GetFileName(headsetNames[j])) //a headset name, not a path
                    {
                        webAction = "?action=file&arg=" + headsetNames[j] + ".thumb";
                        WWW mywww2 = new WWW(URL_Com + webAction);
                        yield return mywww2;
                        if (String.IsNullOrEmpty(mywww2.error))
                        {

                            // The conf is fetched only after the thumb request succeeded, and
                            // neither file is written until both return without error.
                            webAction = "?action=file&arg=" + headsetNames[j] + ".conf";
                            WWW mywww3 = new WWW(URL_Com + webAction);
                            yield return mywww3;
                            if (String.IsNullOrEmpty(mywww3.error))
                            {
                                // A body of "none" means the headset has no conf: only the thumb
                                // is written, so it loads as unsupported.
                                if (mywww3.text != "none")
                                    File.WriteAllBytes(Application.persistentDataPath + PATH_HeadsetConfFile + headsetNames[j] + ".conf", mywww3.bytes);
                                File.WriteAllBytes(Application.persistentDataPath + PATH_HeadsetThumbFile + headsetNames[j] + ".thumb", mywww2.bytes);

                                mywww2.Dispose();
                                mywww3.Dispose();

                            }
                            else
                            {
                                if (debug)
                                    Debug.LogError("error - Download MelmeRa.dat Server Error");
                                mywww3.Dispose();
                                // One failure abandons the rest of the list and restarts the whole
                                // pass after 120 seconds; files already written stay and the
                                // version is not saved.
                                Invoke("StartUpdateFiles", 120.0f);
                                yield break;
                            }
                        }
                        else
                        {
                            if (debug)
                                Debug.LogError("error - Download MelmeRa.dat Server Error");
                            mywww2.Dispose();
                            Invoke("StartUpdateFiles", 120.0f);
                            yield break;
                        }
                    }
                }

                if (debug)
                    Debug.Log("Done All File Download");
                // Because the version is saved only here, a partial pass keeps the old version and
                // the next pass downloads every file again.
                currVersion = newVersion;
                MergeUtility.SetString("MergeHeadsetVersion", newVersion);
                MergeUtility.SetInt("HeadsetCompatibilityCheckTime", currentTime);
                // Called without the flag, so readiness is set at once and any pending delayed
                // SetReady is cancelled.
                LoadHeadsets();
            }
            else
            {
                if (debug)
                    Debug.LogError("error - Download MelmeRa.xml Server Error");
                mywww.Dispose();
                //to start again if failed
                Invoke("StartUpdateFiles", 120.0f);
            }
        }

        //We just do a quick check whether this conf exists.
        public bool CheckConf(string name)
        {
            return File.Exists(Application.persistentDataPath + PATH_HeadsetConfFile + name + ".conf");
        }

        //Request config for the headset 
        public HeadsetsConfigurationData GetConf(string name)
        {
            // Returns null when the conf file is absent; otherwise one entry is chosen for this
            // screen.
            if (File.Exists(Application.persistentDataPath + PATH_HeadsetConfFile + name + ".conf"))
            {
                string confJson = File.ReadAllText(Application.persistentDataPath + PATH_HeadsetConfFile + name + ".conf");
                return WhichToUse(JsonUtility.FromJson<HeadsetsConfigurationDataList>(confJson));
            }
            else
            {
                return null;
            }
        }

        HeadsetsConfigurationData WhichToUse(HeadsetsConfigurationDataList dataListTemp)
        {
            // headsetList must hold at least one entry, since index zero is read before the loop;
            // it is the result when nothing matches and no entry is all zero.
            HeadsetsConfigurationData dataTemp = dataListTemp.headsetList[0]; //by Default its First One.

            foreach (HeadsetsConfigurationData data in dataListTemp.headsetList)
            {
                // A zero entry replaces the default and the loop goes on, so the last zero entry
                // becomes the fallback.
                if (data.deviceScreen == Vector3.zero)
                {
                    dataTemp = data;
                    continue;
                }
                else
                {
                    // Stored floats are truncated to int, and the first entry matching both sides
                    // is returned at once.
                    if (((int)data.deviceScreen.x == screenX) && ((int)data.deviceScreen.y == screenY))
                    {
                        if (data.ignorDpi)
                        {
                            return data;
                        }
                        else
                        {
                            // An exact float comparison with Screen.dpi; a mismatch lets the loop
                            // continue.
                            if (data.deviceScreen.z == Screen.dpi)
                            {
                                return data;
                            }
                        }
                    }

                }
            }

            return dataTemp;
        }
        #endregion

    }
}
