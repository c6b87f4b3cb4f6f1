/*
 * Places the stereo cameras named "L" and "R" symmetrically on the x axis, shifting them by a
 * platform-dependent lens adjustment.
 */
using UnityEngine;

namespace MelmeRa
{
    public class MelmeRaBase : MonoBehaviour
    {
        protected static ViewMode currentViewMode = ViewMode.FULLSCREEN;
        const string LEFT_CAM_NAME = "L";
        const string RIGHT_CAM_NAME = "R";
        public ViewMode viewMode = ViewMode.FULLSCREEN;

        public enum ViewMode
        {
            HEADSET,
            FULLSCREEN
        }

        public virtual void Start()
        {

        }

        void SetBothCameraPosition(float pos)
        {
            SetCameraPosition(LEFT_CAM_NAME, pos);
            SetCameraPosition(RIGHT_CAM_NAME, pos);
        }

        /// <summary>
        /// Looks up the camera by object name on every call, and skips it if it is not found. The
        /// right camera gets the negated offset, so a position of 0.03 puts L at x 0.03 and R at x
        /// -0.03.
        /// </summary>
        void SetCameraPosition(string name, float pos)
        {
            GameObject cam = GameObject.Find(name);
            switch (name)
            {
                case RIGHT_CAM_NAME:
                    pos *= -1;
                    break;
                default:
                    break;
            }
            if (cam != null)
            {
                cam.transform.localPosition = new Vector3(pos, 0, 0);
            }
        }

        public void AdjustLense()
        {
            // On iPhone and Android the default distance is reduced by an adjustment from that
            // platform's width constant; other platforms use it unchanged.
            float fullEffectiveDistanceForTwoLense = MergeUtility.DEFAULT_LENS_POS;

            float adjustment = 0;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                adjustment = MergeUtility.GetAdjustment(MergeUtility.IPHONE_WIDTH);
                SetBothCameraPosition(fullEffectiveDistanceForTwoLense - adjustment);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                adjustment = MergeUtility.GetAdjustment(MergeUtility.ANDROID_WIDTH);
                SetBothCameraPosition(fullEffectiveDistanceForTwoLense - adjustment);
            }
            else
            {
                SetBothCameraPosition(fullEffectiveDistanceForTwoLense);
            }
        }
    }
}
