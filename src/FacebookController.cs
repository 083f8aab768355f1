/*
 * Keeps the Facebook SDK host object across scene loads and reports app activation at startup,
 * initialising the SDK first if needed, and on resume.
 */
using Facebook.Unity;
using UnityEngine;

public class FacebookController : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		} else
		{
			//Handle FB.Init
			FB.Init(() => { FB.ActivateApp(); });
		}

	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			//app resume
			if (FB.IsInitialized)
			{
				FB.ActivateApp();
			}
		}
	}
}
