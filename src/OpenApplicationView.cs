/*
 * On a tap, launches another Android app by package name through the Android Java bridge. If no
 * launch intent comes back, or the lookup throws, it opens the store URL instead.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class OpenApplicationView : MonoBehaviour
{
  public string AndroidAppIdentifier;
  public string AndroidAppStoreUrl;
  public string IosAppURLScheme;

  public Button Btn_OpenApp;

  void Start()
  {
    this.Btn_OpenApp.OnClickAsObservable().Subscribe(_ => this.Execute()).AddTo(this);
  }

  private void Execute()
  {
    var failed = false;

    var androidJC = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    var unityActivity = androidJC.GetStatic<AndroidJavaObject>("currentActivity");
    var packageManager = unityActivity.Call<AndroidJavaObject>("getPackageManager");
    AndroidJavaObject launchIntent = null;
    try
    {
      launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", AndroidAppIdentifier);
    }
    catch (System.Exception)
    {
      failed = true;
    }

    if (failed || launchIntent == null)
    {
      Application.OpenURL(AndroidAppStoreUrl);
    }
    else
    {
      unityActivity.Call("startActivity", launchIntent);
    }

    // Each Java proxy holds a reference on the Java side, so all four are disposed. The intent is
    // disposed only if one was obtained.
    androidJC.Dispose();
    unityActivity.Dispose();
    packageManager.Dispose();
    if (launchIntent != null)
      launchIntent.Dispose();
  }
}
