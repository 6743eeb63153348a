/*
 * Sends Swrve transactional push notifications to another player. The public senders fetch a
 * localized template, fill in its placeholders and choose a push key by whether the swrveId
 * contains android or ios. They then start a coroutine that posts push_key, user and message as a
 * form to Swrve's push endpoint. The coroutine keeps the object alive across scene loads and
 * destroys its game object when the request ends, so each instance handles one send.
 */
using UnityEngine;
using System.Collections;
using System;

public class SwrveTransactionalPush : MonoBehaviour {

    private string androidKey_sentHeart = "YOUR_ANDROID_SENT_HEART_PUSH_KEY";
    private string androidKey_passedFriend = "YOUR_ANDROID_PASSED_FRIEND_PUSH_KEY";
    private string androidKey_newSmurf = "YOUR_ANDROID_NEW_SMURF_PUSH_KEY";

    private string iosKey_sentHeart = "YOUR_IOS_SENT_HEART_PUSH_KEY";
    private string iosKey_passedFriend = "YOUR_IOS_PASSED_FRIEND_PUSH_KEY";
    private string iosKey_newSmurf = "YOUR_IOS_NEW_SMURF_PUSH_KEY";

    public void SendSentHeart(string swrveId, string localPlayerName)
    {
        // A null or empty name falls back to a fixed English label that is not localized.
        if (string.IsNullOrEmpty(localPlayerName))
        {
            localPlayerName = "Your friend";
        }

        string msg = QuameVio.Frameworks.Localization.Localization.GetText("PUSH_SentHeart");
        msg = msg.Replace("{name}", localPlayerName);
        // A missing template is detected by the NO_KEY text. The check runs after substitution, so
        // a player name containing that text also aborts the send.
        if(msg.Contains("NO_KEY"))
        {
            Debug.LogError("Aborting transactional push. Could not retrieve message to send: NO KEY");
            return;
        }

        string pushKey = string.Empty;
        // The platform is read from the id text, so "android:123" picks the android key; an id
        // that matches neither sends nothing.
        if(swrveId.Contains("android"))
        {
            pushKey = androidKey_sentHeart;
        }
        else if(swrveId.Contains("ios"))
        {
            pushKey = iosKey_sentHeart;
        }
        else
        {
            return;
        }
        
        // StartCoroutine runs on this MonoBehaviour, so the component must be active for the send
        // to start.
        StartCoroutine(SendTransactionalPush(swrveId, pushKey, msg));
    }

    public void SendPassedFriend(string swrveId, string localPlayerName, int levelNumber)
    {
        if (string.IsNullOrEmpty(localPlayerName))
        {
            localPlayerName = "Your friend";
        }

        string msg = QuameVio.Frameworks.Localization.Localization.GetText("PUSH_PassedLevel");
        msg = msg.Replace("{name}", localPlayerName);
        msg = msg.Replace("{level}", levelNumber.ToString());

        Debug.Log(msg);

        Debug.LogError("Aborting transactional push. Could not retrieve message to send: NO KEY");
    }

    public void SendNewSmurf(string swrveId, string localPlayerName, string localizedSmurfName)
    {
        if (string.IsNullOrEmpty(localPlayerName))
        {
            localPlayerName = "Your friend";
        }

        string msg = QuameVio.Frameworks.Localization.Localization.GetText("PUSH_NewSmurf");
        msg = msg.Replace("{name}", localPlayerName);
        // {smurf} is replaced after {name}, so a {smurf} inside the player name is replaced too.
        msg = msg.Replace("{smurf}", localizedSmurfName);
        if (msg.Contains("NO_KEY"))
        {
            Debug.LogError("Aborting transactional push. Could not retrieve message to send: NO KEY");
            return;
        }

        string pushKey = string.Empty;
        if (swrveId.Contains("android"))
        {
            pushKey = androidKey_newSmurf;
        }
        else if (swrveId.Contains("ios"))
        {
            pushKey = iosKey_newSmurf;
        }
        else
        {
            return;
        }

        StartCoroutine(SendTransactionalPush(swrveId, pushKey, msg));
    }

    private IEnumerator SendTransactionalPush(string swrveId, string pushKey, string pushMessage)
    {
        // Keeps the object through scene loads while the request is in flight; the Destroy call at
        // the end removes it.
        DontDestroyOnLoad(this);

        // Strips the platform prefixes, so "ios:abc" becomes "abc".
        swrveId = swrveId.Replace("android:", string.Empty).Replace("ios:", string.Empty);
        // Replaces any {name} that is still present with the generic label.
        pushMessage = pushMessage.Replace("{name}", "Your friend");

        WWWForm form = new WWWForm();
        form.AddField("push_key", pushKey);
        // Takes the text after the first colon. With no colon, IndexOf returns -1 and -1 + 1 is 0,
        // so the whole id is used.
        form.AddField("user", swrveId.Substring(swrveId.IndexOf(":") + 1));
        form.AddField("message", pushMessage);

        Debug.Log("Sending push to " + swrveId);

        WWW request = new WWW("https://service.swrve.com/push", form);

        // Yielding the WWW suspends the coroutine until the request completes.
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogWarning("Error sending push to SwrveID " + swrveId + "\nResponse: " + request.text);
        }
        else
        {
            Debug.Log("Successfully sent push to " + swrveId);
        }

        // Destroys the whole game object, not just this component, after both success and failure.
        Destroy(gameObject);
    }
}
