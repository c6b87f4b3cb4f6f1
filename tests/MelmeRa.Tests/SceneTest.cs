/*
 * Base for scene tests that share one in-process server, started once per process on a free
 * loopback port, with HttpClient's default proxy pointed at it. The constructor clears the Unity
 * scene, resets Host and Program state, gives the player a fresh folder under the temp path, and
 * restores MergeConf's data to the copy taken at type load. Because all this state is static, test
 * parallelization is off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using MelmeRa.Player;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelmeRa.Tests
{
    //Each test starts as the player does, in a persistent data folder of its own, online through the servers' replacement.
    public abstract class SceneTest
    {
        protected static readonly WebApplication servers = StartServers();
        protected static readonly WebProxy proxy = new WebProxy("http://" + new Uri(servers.Urls.First()).Authority);
        /// <summary>
        /// This is MergeConf's own dictionary object, so changes here are changes to MergeConf.
        /// </summary>
        static readonly Dictionary<string, string> confData = (Dictionary<string, string>)typeof(MergeConf).GetField("confData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        /// <summary>
        /// Copied during type initialization, before any test edits confData.
        /// </summary>
        static readonly Dictionary<string, string> builtInConf = new Dictionary<string, string>(confData);
        protected readonly StringWriter output = new StringWriter();

        protected SceneTest()
        {
            //The last test's scene ends, and an empty frame drops what it left pending.
            foreach (GameObject gameObject in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
            Host.scene0 = delegate { };
            Host.Frame(0);
            Host.quit = false;
            Program.developmentKey = "";
            Program.cubeScaleFactor = 0.072f;
            // A new GUID per test means no test reuses another's folder.
            Program.Setup(Path.Combine(Path.GetTempPath(), "MelmeRa.Tests", Guid.NewGuid().ToString("N")));
            HttpClient.DefaultProxy = proxy;
            ResetConf();
            Console.SetOut(output);
        }

        //The process trusts the servers' certificate through SSL_CERT_FILE, as the README's start does.
        static WebApplication StartServers()
        {
            // Overwrite 1 replaces any value already set, and the call comes before the servers
            // are built.
            setenv("SSL_CERT_FILE", Path.Combine(AppContext.BaseDirectory, "servers.pem"), 1);
            WebApplication app = Servers.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().Wait();
            return app;
        }

        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        //MergeConf's data as a new process has it.
        protected static void ResetConf()
        {
            // Refilled in place, rather than replaced, so MergeConf keeps the same dictionary.
            confData.Clear();
            foreach (KeyValuePair<string, string> pair in builtInConf)
            {
                confData.Add(pair.Key, pair.Value);
            }
        }

        protected static void Frames(int count, float deltaTime = 0.1f)
        {
            for (int i = 0; i < count; i++)
            {
                // A count of zero runs no frame, and Frames(5) advances 0.5 of delta time in all.
                Host.Frame(deltaTime);
            }
        }

        protected static string Resource(string name)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", name));
        }

        protected static string ServerFile(string name)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "MCSDK", name));
        }
    }
}
