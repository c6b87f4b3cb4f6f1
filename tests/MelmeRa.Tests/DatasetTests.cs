/*
 * Tests of the tracking dataset. They check that first start copies it from Resources into
 * persistent data with its sizes set to the cube's edge, and that this holds under a comma-decimal
 * locale. They also cover rescaling after a stored scale changes or on UpdateScale, a newer server
 * set replacing it with one restart, and a failed version check being retried later.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MelmeRa.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelmeRa.Tests
{
    public class DatasetTests : SceneTest
    {
        /// <summary>
        /// Builds the expected dataset text. Every size pair becomes the edge twice, and the last
        /// 0.-number in each translation attribute becomes half the edge: an edge of 0.072 gives
        /// 0.036.
        /// </summary>
        static string Scaled(string xml, string size, string halfSize)
        {
            return Regex.Replace(Regex.Replace(xml, "size=\"[0-9.]+ [0-9.]+\"", "size=\"" + size + " " + size + "\""), "(translation=\"[^\"]*)0\\.[0-9]+", "${1}" + halfSize);
        }

        [Fact]
        public void FirstStartInstallsTheDatasetScaledToTheCube()
        {
            Program.LoadScene0();
            Assert.Equal(Application.persistentDataPath + "/mcsdkdata/multicube/MelmeRa.xml", MergeMultiTargetCore.DataSet);
            Assert.Equal(Scaled(Resource("MelmeRa.xml"), "0.072", "0.036"), File.ReadAllText(MergeMultiTargetCore.DataSet));
            // The .dat half of the dataset is expected unchanged, since only the XML carries
            // sizes.
            Assert.Equal(Resource("MelmeRaDat.bytes"), File.ReadAllText(Application.persistentDataPath + "/mcsdkdata/multicube/MelmeRa.dat"));
        }

        [Fact]
        public void TheDatasetIsScaledWithAPointWhateverTheLocale()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formats 0.072 as "0,072", so a culture-bound write would break the size
            // attributes.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Program.LoadScene0();
            // The culture is put back before asserting so a failed assertion cannot leave it set
            // for later tests.
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(Scaled(Resource("MelmeRa.xml"), "0.072", "0.036"), File.ReadAllText(MergeMultiTargetCore.DataSet));
        }

        [Fact]
        public void AStoredScaleThatDiffersFromTheCubesRescalesTheDataset()
        {
            // Offline, so no server dataset replaces the one being rescaled.
            Application.internetReachability = NetworkReachability.NotReachable;
            Program.LoadScene0();
            Program.cubeScaleFactor = 0.1f;
            // The reload runs on the next frame through Host.scene0, which reads the new
            // Program.cubeScaleFactor of 0.1; the stored 0.072 no longer matches, so the dataset
            // is rewritten at 0.1 with half 0.05.
            SceneManager.LoadScene(0);
            Frames(2);
            Assert.Equal(Scaled(Resource("MelmeRa.xml"), "0.1", "0.05"), File.ReadAllText(MergeMultiTargetCore.DataSet));
            Assert.Equal(0.1f, MergeUtility.GetFloat("cubeScaleFactor"));
        }

        [Fact]
        public void UpdateScaleRescalesTheStoredDatasetAndTheScalerRoot()
        {
            Program.LoadScene0();
            // The root must exist before UpdateScale so that its scale can be set.
            GameObject root = new GameObject("MergeMultiTargetScalerRoot");
            NorvaRen.UpdateScale(0.1f);
            Assert.Equal(0.1f, NorvaRen.CubeScaleFactor);
            Assert.Equal(Scaled(Resource("MelmeRa.xml"), "0.1", "0.05"), File.ReadAllText(MergeMultiTargetCore.DataSet));
            Assert.Equal(0.1f, MergeUtility.GetFloat("cubeScaleFactor"));
            Assert.True(root.transform.localScale == Vector3.one * 0.1f);
        }

        [Fact]
        public void ANewerDatasetIsStoredScaledAndTheGameRestartsOnce()
        {
            Program.LoadScene0();
            Frames(5);
            Assert.Equal(Scaled(ServerFile("MULTICUBE/MelmeRa.xml"), "0.072", "0.036"), File.ReadAllText(MergeMultiTargetCore.DataSet));
            Assert.Equal(ServerFile("MULTICUBE/MelmeRa.dat"), File.ReadAllText(Application.persistentDataPath + "/mcsdkdata/multicube/MelmeRa.dat"));
            Assert.Equal(ServerFile("MULTICUBE/version").Trim(), MergeUtility.GetString("MergeMultiTargetVersion"));
            // Two loads: the direct call and the one restart after the newer set was stored.
            Assert.Equal(2, Regex.Matches(output.ToString(), "Scene 0 loaded").Count);

            SceneManager.LoadScene(0);
            Frames(5);
            // A manual reload adds one load and no restart, because the stored version now matches
            // the server's.
            Assert.Equal(3, Regex.Matches(output.ToString(), "Scene 0 loaded").Count);
        }

        [Fact]
        public void AFailedVersionCheckIsTriedAgainAfter300Seconds()
        {
            // Nothing listens on port 1, so the first version check fails.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
            Program.LoadScene0();
            Frames(1);
            HttpClient.DefaultProxy = proxy;
            // Two frames of 149.9 seconds reach 299.8, just short of 300, so no new check has
            // stored a version yet; one more second crosses it.
            Frames(2, 149.9f);
            Assert.Equal("", MergeUtility.GetString("MergeMultiTargetVersion"));
            Frames(1, 1f);
            Frames(3);
            Assert.Equal(ServerFile("MULTICUBE/version").Trim(), MergeUtility.GetString("MergeMultiTargetVersion"));
        }
    }
}
