/*
 * Tests of MergeUtility's screen, touch, platform and preference helpers on the 1920x1080 screen.
 */
using UnityEngine;
using Xunit;

namespace MelmeRa.Tests
{
    public class MergeUtilityTests : SceneTest
    {
        /// <summary>
        /// Swapping width and height gives the same offset, so only the screen's size counts, not
        /// its orientation. Android's value comes through the Java bridge's dpi and iPhone's
        /// differs from it; a desktop player gets 5.2.
        /// </summary>
        [Theory]
        [InlineData(RuntimePlatform.Android, 1920, 1080, 5.05984f)]
        [InlineData(RuntimePlatform.Android, 1080, 1920, 5.05984f)]
        [InlineData(RuntimePlatform.IPhonePlayer, 1920, 1080, 4.64906f)]
        [InlineData(RuntimePlatform.LinuxPlayer, 1920, 1080, 5.2f)]
        public void AdjustLensePlacesTheCamerasFromTheScreensRealSize(RuntimePlatform platform, int width, int height, float position)
        {
            Application.platform = platform;
            Screen.width = width;
            Screen.height = height;
            GameObject left = new GameObject("L");
            GameObject right = new GameObject("R");
            new GameObject("Game").AddComponent<MelmeRaBase>().AdjustLense();
            // The left camera goes to +x and the right to the same distance at -x, compared to 4
            // decimal places.
            Assert.Equal(position, left.transform.localPosition.x, 4);
            Assert.Equal(-position, right.transform.localPosition.x, 4);
        }

        [Fact]
        public void TouchAndScreenHelpers()
        {
            // On a 1920-wide screen x 960 still counts as left and 961 as right, so the split lies
            // between them.
            Assert.Equal(MergeUtility.MergeClicker.LEFT_BUTTON, MergeUtility.WhichButtonClicked(new Vector3(960, 500, 0)));
            Assert.Equal(MergeUtility.MergeClicker.RIGHT_BUTTON, MergeUtility.WhichButtonClicked(new Vector3(961, 500, 0)));
            // Only a touch in its Began phase counts.
            Assert.True(MergeUtility.IsValidTouch(new Touch { phase = TouchPhase.Began }));
            Assert.False(MergeUtility.IsValidTouch(new Touch { phase = TouchPhase.Moved }));
            Assert.Equal(new Vector2(1920, 1080), MergeUtility.GetResolution());
            Assert.True(MergeUtility.IsMobileDevice());
            Assert.False(MergeUtility.IsEditor());
            // An editor platform is not a mobile device.
            Application.platform = RuntimePlatform.LinuxEditor;
            Assert.False(MergeUtility.IsMobileDevice());
            Assert.True(MergeUtility.IsEditor());
            Assert.Equal("Merge_Ready", MergeUtility.GetDebugString("Ready"));
        }

        [Fact]
        public void StoredPreferencesRoundTripAndDefaultWhenMissingOrNotANumber()
        {
            Assert.Equal("", MergeUtility.GetString("Name"));
            Assert.Equal(0, MergeUtility.GetInt("Count"));
            Assert.Equal(0f, MergeUtility.GetFloat("Scale"));
            MergeUtility.SetString("Name", "cube");
            MergeUtility.SetInt("Count", 42);
            MergeUtility.SetFloat("Scale", 0.072f);
            Assert.Equal("cube", MergeUtility.GetString("Name"));
            Assert.Equal(42, MergeUtility.GetInt("Count"));
            Assert.Equal(0.072f, MergeUtility.GetFloat("Scale"));
            // Keys share one store whatever their type, so a string under an int's key reads back
            // as 0.
            MergeUtility.SetString("Count", "many");
            Assert.Equal(0, MergeUtility.GetInt("Count"));
        }
    }
}
