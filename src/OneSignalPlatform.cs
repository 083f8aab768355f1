/*
 * Interface of push notification operations, from log levels and registration to tags,
 * subscription, posting and location. GetTags and IdsAvailable return void, so no result comes
 * back through the call itself.
 */
using System.Collections.Generic;
using UnityEngine;

public interface OneSignalPlatform {
    void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);
    void RegisterForPushNotifications();
    void SendTag(string tagName, string tagValue);
    void SendTags(IDictionary<string, string> tags);
    void GetTags();
    void DeleteTag(string key);
    void DeleteTags(IList<string> keys);
    void IdsAvailable();
    void SetSubscription(bool enable);
    void PostNotification(Dictionary<string, object> data);
    void SyncHashedEmail(string email);
    void PromptLocation();
}
