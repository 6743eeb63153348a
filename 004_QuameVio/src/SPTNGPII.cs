/*
 * Registers a player account with a remote accounts service through a chain of three requests:
 * initRegistration returns a registration token, register sends the email, profile and data fields
 * with that token, and finalizeRegistration completes it. Callers fill the fields through the
 * setters and then call Send, which runs the chain as a coroutine. A network error, a positive
 * error code from the first step, or the already-registered code after register stops the chain.
 * Every exit, success included, destroys the game object, so each instance sends once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Filled by JsonUtility, so field names must match the response keys; one instance is reused for
/// two responses, and FromJsonOverwrite keeps the fields the second response omits.
/// </summary>
class GigyaResponse
{
    public string regToken;
    public int statusCode;
    public int errorCode;
    public string statusReason;
    public string callId;
    public string time;
    public bool newUser;
    public string UID;
    public bool isRegistered;

    // On launch, always set to 0
    public GigyaResponse() { errorCode = 0; }
}

public class SPTNGPII : MonoBehaviour
{
    private const string GIGYA_APIKEY = "YOUR_GIGYA_API_KEY";
    private const string GIGYA_SECRET = "YOUR_GIGYA_SECRET";
    private const string GIGYA_USER_KEY = "YOUR_GIGYA_USER_KEY";
    private const string GIGYA_UNIVERSAL_USER_PASSWORD = "YOUR_GIGYA_USER_PASSWORD";
    /// <summary>
    /// The accounts method name goes in {0}, and {1} is appended after the secret, so any extra
    /// parameters must begin with an ampersand.
    /// </summary>
    private const string GIGYA_URL = "https://accounts.us1.gigya.com/accounts." + "{0}" + "?apiKey=" + GIGYA_APIKEY + "&secret=" + GIGYA_SECRET + "{1}";

    private Hashtable mProfileFields = new Hashtable();
    private Hashtable mDataFields = new Hashtable();

    private IEnumerator SendToServer()
    {
        // Keeps the object alive across scene loads so the chain is not cut off midway.
        DontDestroyOnLoad(this);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("Gigya not reachable.");
            Destroy(gameObject);
            yield break;
        }

        WWW request = new WWW(string.Format(GIGYA_URL, "initRegistration", string.Empty));
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogWarning("There was an error sending initRegistration to Gigya: Response:\n" + request.error);
            Destroy(gameObject);
            yield break;
        }

        GigyaResponse g = new GigyaResponse();
        JsonUtility.FromJsonOverwrite(request.text, g);

        if (g.errorCode > 0)
        {
            Debug.Log("1 : " + request.text);
            Destroy(gameObject);
            yield break;
        }

        // The email must be set before Send, since the indexer yields null for a missing key and
        // calling ToString on it would throw.
        request = new WWW(string.Format(GIGYA_URL, "register", "&data=" + WWW.EscapeURL(GetData()) + "&email=" + WWW.EscapeURL(mProfileFields["email"].ToString()) + "&password=" + GIGYA_UNIVERSAL_USER_PASSWORD + "&profile=" + WWW.EscapeURL(GetProfile()) + "&regToken=" + g.regToken));
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogWarning("There was an error sending register to Gigya: Response:\n" + request.error);
            Destroy(gameObject);
            yield break;
        }

        JsonUtility.FromJsonOverwrite(request.text, g);
        // Any other nonzero code here falls through to finalizeRegistration.
        if (g.errorCode == 400009)
        {
            Debug.Log("Already Gigya registered.");
            Destroy(gameObject);
            yield break;
        }

        request = new WWW(string.Format(GIGYA_URL, "finalizeRegistration", "&regToken=" + g.regToken));
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogWarning("There was an error sending finalizeRegistration to Gigya: Response:\n" + request.error);
            Destroy(gameObject);
            yield break;
        }

        Destroy(gameObject);
    }

    public void Send()
    {
        //you only have to call StartCoroutine once to start running something asynchronously - it will continue to run until it has finished.
        StartCoroutine(SendToServer());
    }

    public void setPlayerId(string value)
    {
        // Hashtable.Add throws on a key already present, so each setter can be called only once
        // per instance.
        mDataFields.Add("playerId", value);
    }

    public void setProductVersion(string value)
    {
        mDataFields.Add("productVersion", value);
    }

    private string GetData()
    {
        // Pairs follow the Hashtable's enumeration order; with only playerId p1 set, the result is
        // {"mobilereg":1,"playerId":"p1"}.
        string returnValue = "{\"mobilereg\":1";

        foreach (DictionaryEntry de in mDataFields)
        {
            returnValue += "," + string.Format("\"{0}\":\"{1}\"", de.Key, de.Value);
        }

        return returnValue + "}";
    }

    public void setEmail(string value)
    {
        mProfileFields.Add("email", value);
    }

    public void setFirstName(string value)
    {
        mProfileFields.Add("firstName", value);
    }

    public void setLastName(string value)
    {
        mProfileFields.Add("lastName", value);
    }

    private string GetProfile()
    {
        string returnValue = "{";
        int comma = 0;

        foreach (DictionaryEntry de in mProfileFields)
        {
            // The post-increment skips the comma before the first pair only; with no fields the
            // result is {}.
            if (comma++ > 0)
            {
                returnValue += ",";
            }

            returnValue += string.Format("\"{0}\":\"{1}\"", de.Key, de.Value);
        }

        return returnValue + "}";
    }

}
