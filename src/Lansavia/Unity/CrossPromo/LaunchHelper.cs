/*
 * Opens another game on Android. It asks the current activity's package manager for the launch
 * intent of androidBundle and starts that activity; if that step throws, it opens androidApkUrl
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Lansavia.Unity.CrossPromo {
    #region Class LaunchHelper

    public static class LaunchHelper
    {
        public static void LaunchGame(string androidBundle, string androidApkUrl, string browserUrl, string target = "_blank")
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // These Java calls run before the try block, so only the intent lookup and the start
            // fall back to the URL.
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject launchIntent = null;
            try
            {
                launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", androidBundle);
                currentActivity.Call("startActivity",launchIntent);
            }
            catch (Exception)
            {
                Application.OpenURL(androidApkUrl);
                return;
            }
        }
    }
    #endregion Class LaunchHelper
}
