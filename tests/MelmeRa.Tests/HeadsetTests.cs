/*
 * Tests of headset support. Offline, only the built-in Merge headset is installed, and its data
 * becomes ready some frames later. GetConf chooses an entry from the screen and dpi it reads at
 * call time. A newer server set brings its list, thumbs and confs and deletes thumbs it does not
 * list. Debug mode switches to another set.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelmeRa.Player;
using UnityEngine;
using Xunit;

namespace MelmeRa.Tests
{
    public class HeadsetTests : SceneTest
    {
        [Fact]
        public void FirstStartInstallsTheMergeHeadsetAndIsReadyAfter3Seconds()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            Program.LoadScene0();
            Frames(1);
            HeadsetsButtonData merge = Assert.Single(HeadsetCompatibilityCore.instance.GetHeadsets());
            Assert.Equal("Merge", merge.name);
            Assert.True(merge.isSupported);
            // The built-in thumb is expected to be the Resources file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Resources", "MergeThumb.bytes")), merge.thumb);
            // Data is not ready after one frame, only later.
            Assert.False(HeadsetCompatibilityCore.instance.dataIsReady);
            Frames(30);
            Assert.True(HeadsetCompatibilityCore.instance.dataIsReady);
        }

        [Fact]
        public void GetConfPicksTheEntryForThisScreenAndDpiElseTheDefault()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            Program.LoadScene0();
            Frames(1);
            HeadsetCompatibilityCore core = HeadsetCompatibilityCore.instance;
            Assert.True(core.CheckConf("Merge"));
            Assert.Null(core.GetConf("Cardboard"));
            // No reload happens between the asserts, so changing only the dpi must select a
            // different entry.
            Assert.Equal(0.6f, core.GetConf("Merge").size.x);
            Screen.dpi = 400;
            Assert.Equal(0.55f, core.GetConf("Merge").size.x);
        }

        [Fact]
        public void ANewerSetBringsTheListThumbsAndConfsAndRemovesUnlistedHeadsets()
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/mcsdkdata/headset/thumb/");
            // A thumb that the server's list lacks, expected to be gone afterwards.
            File.WriteAllText(Application.persistentDataPath + "/mcsdkdata/headset/thumb/Old.thumb", "old");
            Program.LoadScene0();
            Frames(20);
            HeadsetCompatibilityCore core = HeadsetCompatibilityCore.instance;
            Dictionary<string, HeadsetsButtonData> headsets = core.GetHeadsets().ToDictionary(h => h.name);
            // Merge stays although the downloaded set's list decides the others.
            Assert.Equal(new[] { "Cardboard", "Homido", "Merge" }, headsets.Keys.OrderBy(n => n));
            Assert.Equal(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "data", "MCSDK", "HEADSETS2", "Cardboard.thumb")), headsets["Cardboard"].thumb);
            Assert.True(headsets["Cardboard"].isSupported);
            Assert.False(headsets["Homido"].isSupported);
            Assert.True(core.dataIsReady);
            Assert.Equal(ServerFile("HEADSETS2/version").Trim(), MergeUtility.GetString("MergeHeadsetVersion"));
            Screen.dpi = 1;
            Assert.Equal(0.52f, core.GetConf("Cardboard").size.x);
        }

        [Fact]
        public void DebugModeUsesTheDebugSet()
        {
            // The stored check time is set to the largest int before the manager is built.
            MergeUtility.SetInt("MergeTargetCoreCheckTime", int.MaxValue);
            GameObject manager = new GameObject(MergeUtility.MC_MANAGER_GAME_OBJECT);
            // Built by hand rather than through Program.LoadScene0 so debugMode can be set while
            // inactive, before Awake.
            manager.SetActive(false);
            NorvaRen norvaRen = manager.AddComponent<NorvaRen>();
            norvaRen.developmentKey = "";
            norvaRen.debugMode = true;
            manager.SetActive(true);
            Frames(10);
            Assert.Equal(new[] { "Merge", "Prototype" }, HeadsetCompatibilityCore.instance.GetHeadsets().Select(h => h.name).OrderBy(n => n));
        }
    }
}
