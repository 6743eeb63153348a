using System.Collections;
using QuameVio.Frameworks.Localization;
using Sony;
using UnityEngine;

/// <summary>
/// Sends one push to one friend through Swrve's push service, in the friend's language, then
/// removes its object. Ids name their platform ("android:..." or "ios:..."); other ids are dropped.
/// </summary>
public class TransactionalNotification : MonoBehaviour
{
    // Placeholders: the push keys are not part of the source.
    private const string androidKey_passedFriend = "YOUR_ANDROID_PASSED_FRIEND_PUSH_KEY";
    private const string androidKey_newFriendPlaying = "YOUR_ANDROID_NEW_FRIEND_PLAYING_PUSH_KEY";
    private const string androidKey_sentHeart = "YOUR_ANDROID_SENT_HEART_PUSH_KEY";
    private const string androidKey_requestedHeart = "YOUR_ANDROID_REQUESTED_HEART_PUSH_KEY";
    private const string androidKey_newSmurf = "YOUR_ANDROID_NEW_SMURF_PUSH_KEY";

    private const string iosKey_passedFriend = "YOUR_IOS_PASSED_FRIEND_PUSH_KEY";
    private const string iosKey_newFriendPlaying = "YOUR_IOS_NEW_FRIEND_PLAYING_PUSH_KEY";
    private const string iosKey_sentHeart = "YOUR_IOS_SENT_HEART_PUSH_KEY";
    private const string iosKey_requestedHeart = "YOUR_IOS_REQUESTED_HEART_PUSH_KEY";
    private const string iosKey_newSmurf = "YOUR_IOS_NEW_SMURF_PUSH_KEY";

    public void SendPassedFriend(string swrveId, string language, string localPlayerName, int levelNumber)
    {
        // "{level}" in the text becomes the level number.
        Send(swrveId, language, "PUSH_PassedLevel", localPlayerName, "{level}", levelNumber.ToString(), androidKey_passedFriend, iosKey_passedFriend);
    }

    public void SendNewFriendPlaying(string swrveId, string language, string localPlayerName)
    {
        Send(swrveId, language, "PUSH_NewFriendPlaying", localPlayerName, null, null, androidKey_newFriendPlaying, iosKey_newFriendPlaying);
    }

    public void SendSentHeart(string swrveId, string language, string localPlayerName)
    {
        Send(swrveId, language, "PUSH_SentHeart", localPlayerName, null, null, androidKey_sentHeart, iosKey_sentHeart);
    }

    public void SendRequestedHeart(string swrveId, string language, string localPlayerName)
    {
        Send(swrveId, language, "PUSH_RequestedHeart", localPlayerName, null, null, androidKey_requestedHeart, iosKey_requestedHeart);
    }

    public void SendNewSmurf(string swrveId, string language, string localPlayerName, string localizedSmurfName)
    {
        Send(swrveId, language, "PUSH_NewSmurf", localPlayerName, "{smurf}", localizedSmurfName, androidKey_newSmurf, iosKey_newSmurf);
    }

    private void Send(string swrveId, string language, string textId, string localPlayerName, string field, string value, string androidKey, string iosKey)
    {
        // "{name}" is replaced first; a null or empty name gives the English "Your friend" in any
        // language.
        string msg = Localization.GetText(textId, language).Replace("{name}", string.IsNullOrEmpty(localPlayerName) ? "Your friend" : localPlayerName);
        // A null field means the text has no second placeholder.
        if (field != null)
        {
            msg = msg.Replace(field, value);
        }
        // A failed lookup gives the id back: nothing is sent.
        if (msg.Trim() == textId)
        {
            GarriVan.Error(this, "Aborting transactional push. Could not retrieve message " + textId);
            // The object is destroyed on every path, so each instance sends at most one push.
            Destroy(gameObject);
            return;
        }

        // Android is checked first, and "android" or "ios" may appear anywhere in the id, not only
        // as its prefix.
        string pushKey = swrveId.Contains("android") ? androidKey : swrveId.Contains("ios") ? iosKey : null;
        if (pushKey == null)
        {
            Destroy(gameObject);
            return;
        }

        StartCoroutine(SendTransactionalPush(swrveId, pushKey, msg));
    }

    private IEnumerator SendTransactionalPush(string swrveId, string pushKey, string pushMessage)
    {
        // Swrve gets the id without its platform prefix; Replace removes every occurrence.
        swrveId = swrveId.Replace("android:", string.Empty).Replace("ios:", string.Empty);

        WWWForm form = new WWWForm();
        form.AddField("push_key", pushKey);
        form.AddField("user", swrveId);
        form.AddField("message", pushMessage);

        GarriVan.Log(this, "Sending push to " + swrveId);
        WWW request = new WWW("https://service.swrve.com/push", form);
        // Waits for the POST to finish before reading the result.
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            GarriVan.Warning(this, "Error sending push to SwrveID " + swrveId + "\nResponse: " + request.text);
        }
        else
        {
            GarriVan.Log(this, "Successfully sent push to " + swrveId);
        }

        // Destroyed whatever the result; a failed push is logged and not retried.
        Destroy(gameObject);
    }
}
