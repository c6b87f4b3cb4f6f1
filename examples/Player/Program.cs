// The start: does the host's part that a Unity player does for a game using the MelmeRa SDK, and no more.
// Usage: Player SECONDS [KEY] [CUBE_SCALE]; the persistent data folder is PlayerData/ in the current folder.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace MelmeRa.Player
{
    public static class Program
    {
        public static string developmentKey = "";
        public static float cubeScaleFactor = 0.072f;

        public static void Main(string[] args)
        {
            float seconds = float.Parse(args[0], CultureInfo.InvariantCulture);
            if (args.Length > 1)
            {
                developmentKey = args[1];
            }
            if (args.Length > 2)
            {
                cubeScaleFactor = float.Parse(args[2], CultureInfo.InvariantCulture);
            }
            Setup(Path.GetFullPath("PlayerData"));
            LoadScene0();

            Stopwatch clock = Stopwatch.StartNew();
            double lastFrame = 0;
            while (!Host.quit && clock.Elapsed.TotalSeconds < seconds)
            {
                double now = clock.Elapsed.TotalSeconds;
                Host.Frame((float)(now - lastFrame));
                lastFrame = now;
                Thread.Sleep(16);
            }
        }

        //Player settings and the device.
        public static void Setup(string persistentDataPath)
        {
            Application.identifier = "com.example.melmeraplayer";
            Application.version = "1.0";
            Application.companyName = "Example";
            Application.productName = "MelmeRa Player";
            Application.platform = RuntimePlatform.Android;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.persistentDataPath = persistentDataPath;
            Screen.width = 1920;
            Screen.height = 1080;
            Screen.dpi = 424;
            Host.scene0 = LoadScene0;
        }

        //Scene 0: the MelmeRaManager object with NorvaRen, its fields set before Awake as a scene load does.
        public static void LoadScene0()
        {
            Console.WriteLine("Scene 0 loaded");
            GameObject manager = new GameObject(MergeUtility.MC_MANAGER_GAME_OBJECT);
            manager.SetActive(false);
            NorvaRen norvaRen = manager.AddComponent<NorvaRen>();
            norvaRen.developmentKey = developmentKey;
            norvaRen.cubeScaleFactor = cubeScaleFactor;
            manager.SetActive(true);
        }
    }
}
