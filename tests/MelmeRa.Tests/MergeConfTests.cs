/*
 * Checks that the server's Key^Value configuration is applied and saved in a form that does not
 * show its keys. After a reset and reload, the server's answer "1", meaning the caller holds that
 * version, makes the saved copy be read back.
 */
using System.IO;
using MelmeRa.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelmeRa.Tests
{
    public class MergeConfTests : SceneTest
    {
        [Fact]
        public void TheServersConfigurationIsAppliedSavedEncryptedAndReadBackAtTheNextStart()
        {
            Program.LoadScene0();
            Frames(1);
            Assert.Equal("https://vendor.example/buy-a-cube", MergeConf.GetString("LinkBuy"));
            Assert.False(MergeConf.GetBool("ShowTryIt", true));
            Assert.Equal(3, MergeConf.GetInt("Version"));
            // A missing key gives -1.
            Assert.Equal(-1, MergeConf.GetInt("Missing"));
            // The key name must not appear in the saved file.
            Assert.DoesNotContain("LinkBuy", File.ReadAllText(Application.persistentDataPath + "/MCSK/MCSDK"));
            NorvaRen.instance.OpenUrl(MergeConf.GetString("LinkBuy"));
            Assert.Contains("OpenURL: https://vendor.example/buy-a-cube", output.ToString());

            ResetConf();
            SceneManager.LoadScene(0);
            Frames(1);
            // "1" comes from the server because the saved configuration carries the version it
            // asks about.
            Assert.Contains("Update From Server \n1\n", output.ToString());
            Assert.Equal("https://vendor.example/buy-a-cube", MergeConf.GetString("LinkBuy"));
        }
    }
}
