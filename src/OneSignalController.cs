/*
 * Starts OneSignal push notifications with AppId and keeps the object alive across scenes.
 */
using UnityEngine;

public class OneSignalController : MonoBehaviour
{
    public string AppId;

    void Start()
    {
        // Keep this GameObject alive between scene changes
        DontDestroyOnLoad(gameObject);

        // Logs at info level, with no on-screen alerts.
        OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.INFO, OneSignal.LOG_LEVEL.NONE);

        OneSignal.UnityBuilder builder = OneSignal.StartInit(AppId, null);
        builder.HandleNotificationOpened(HandleNotificationOpened);

        builder.EndInit();
    }

    /// <summary>
    /// Opened notifications are accepted without any action.
    /// </summary>
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
    }
}
