/*
 * Tests of NorvaRen start-up. Loading scene 0 puts NorvaRen and the three cores on the manager
 * object, and a second NorvaRen is refused. A key under 40 characters blocks without storing
 * anything, and the blocking window's Close button quits. The licence server's refusal is stored
 * as "0", and a stored "2" still blocks while offline.
 */
using MelmeRa.Player;
using UnityEngine;
using Xunit;

namespace MelmeRa.Tests
{
    public class NorvaRenTests : SceneTest
    {
        [Fact]
        public void StartUpAddsTheThreeCoresAndRefusesASecondNorvaRen()
        {
            Program.LoadScene0();
            NorvaRen first = NorvaRen.instance;
            GameObject manager = GameObject.Find(MergeUtility.MC_MANAGER_GAME_OBJECT);
            Assert.Same(manager, first.gameObject);
            Assert.Same(manager, HeadsetCompatibilityCore.instance.gameObject);
            Assert.Same(manager, MergeMultiTargetCore.instance.gameObject);
            Assert.Same(manager, Assert.Single(Object.FindObjectsOfType<MergeConf>()).gameObject);

            NorvaRen second = new GameObject("Other").AddComponent<NorvaRen>();
            // The refused component compares equal to null, as a destroyed Unity object does, and
            // the first instance and its single core are kept.
            Assert.True(second == null);
            Assert.Same(first, NorvaRen.instance);
            Assert.Single(Object.FindObjectsOfType<HeadsetCompatibilityCore>());

            first.StartCore(new string('k', 40), 0.05f);
            Assert.Equal(0.05f, NorvaRen.CubeScaleFactor);
        }

        [Fact]
        public void AKeyUnder40CharactersBlocksAtOnceWithoutStoringAndCloseQuits()
        {
            Program.developmentKey = new string('k', 39);
            Program.LoadScene0();
            Frames(1);
            Assert.Contains("GUI: [Initialization Error] Failed to initialize MelmeRa SDK, license key does not exists! <Close>", output.ToString());
            Assert.Equal("", MergeUtility.GetString("DeveloperKeyStatus"));

            // The click lands at the screen's centre 35 pixels above the bottom edge, where the
            // window puts Close; that click sets Host.quit through Application.Quit.
            Host.click = new Vector2(Screen.width / 2, Screen.height - 35);
            Frames(1);
            Assert.True(Host.quit);
        }

        [Fact]
        public void TheLicenceServersRefusalOfA40CharacterKeyBlocksAndIsStored()
        {
            Program.developmentKey = new string('k', 40);
            Program.LoadScene0();
            Frames(1);
            Assert.Contains("license key does not exists!", output.ToString());
            Assert.Equal("0", MergeUtility.GetString("DeveloperKeyStatus"));
        }

        [Fact]
        public void OfflineAStoredDeactivationStillBlocks()
        {
            // "2" is stored before loading; offline it is the only source of the deactivated
            // message.
            MergeUtility.SetString("DeveloperKeyStatus", "2");
            Application.internetReachability = NetworkReachability.NotReachable;
            Program.developmentKey = new string('k', 40);
            Program.LoadScene0();
            Frames(1);
            Assert.Contains("Failed to initialize MelmeRa SDK, license key has been deactivated!", output.ToString());
        }
    }
}
