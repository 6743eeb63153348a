/*
 * Talks to a remote player-data service over HTTP POST. Each public method checks its arguments,
 * then starts a coroutine that builds a JSON body by string concatenation, signs it, posts it to
 * the configured base URL plus one of the endpoint paths below, and reports through a callback.
 * Signatures are lowercase hex MD5 digests of an id, a shared signing constant and a Unix-seconds
 * time string, and some loads accept a response only when its time and signature hash the same
 * way. Player records travel as a PlayerDataContainer serialized with the FullInspector Json.NET
 * serializer and reshaped through MiniJSON Hashtables. Callers reach the component through the
 * static Instance set in Awake, and results arrive after the request completes, except argument
 * failures and the debug gift path, which call back before the public method returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using QuameVio.Lannodex;
using System.Text;
using System.Security.Cryptography;
using Facebook.Unity;
using UnityEngine.Networking;
using System.Linq;

/// <summary>
/// Makes REST calls to our AWS DynamoDB through the Lambda function provider.
/// </summary>
public class SmurfsDynamoDB : MonoBehaviour
{
    /// <summary>
    /// Sent as the "game" field of both gift request bodies.
    /// </summary>
    private const string gamecode = "Smurfs";
    /// <summary>
    /// Endpoint paths, each appended to the configured invocation base URL to form the POST target
    /// of one coroutine below.
    /// </summary>
    private const string getPlayerDataEP = "/prod/getplayerdata";
    private const string getPlayerDataFacebookEP = "/prod/getplayerdatabyfacebookid";
    private const string getMultiplePlayerDataFacebookEP = "/prod/getmultipleplayerdatabyfacebookid";
    private const string savePlayerDataEP = "/prod/setplayerdata";

    private const string getPlayerGiftsEP = "/prod/getgiftsforplayer";
    private const string givePlayerGiftsEP = "/prod/givegifttoplayer";

    private const string getChallengeTopNPlayersEP = "/prod/getchallengetopnplayers";
    private const string getChallengeRankForPlayerEP = "/prod/getchallengerankforplayer";
    private const string setChallengeScoreForPlayerEP = "/prod/setchallengescoreforplayer";

    private const string removeplayerdataEP = "/prod/removeplayerdata";

    /// <summary>
    /// Unix epoch in UTC, subtracted from UtcNow to get the seconds count that every request time
    /// and signature is built from.
    /// </summary>
    private DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

    /// <summary>
    /// Each read recomputes the time, so the coroutines that must sign and send one identical value
    /// copy it into a local first.
    /// </summary>
    private string curTimeStr
    {
        get
        {
            // Truncates to whole seconds through an int cast, so 120.9 seconds after the epoch
            // gives "120"; a present-day value is ten digits, which passes the five-character
            // minimum in VerifySignature.
            return ((int) (System.DateTime.UtcNow - epochStart).TotalSeconds).ToString();
        }
    }

    /// <summary>
    /// Set only by Awake; stays null until an instance of this component has awoken.
    /// </summary>
    public static SmurfsDynamoDB Instance { get; private set; }
    
    /// <summary>
    /// The first instance to wake becomes Instance; later instances leave it unchanged and are not
    /// destroyed, so they still work if called directly.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    #region Save

    /// <summary>
    /// Validates the record on the caller's frame and reports false at once for a null record, an
    /// empty playerId, or a facebookId that differs from playerId; only a record passing all three
    /// checks is sent.
    /// </summary>
    public void SavePlayer(Action<bool> callback, SmurfsPlayerData playerData)
    {
        if (playerData == null)
        {
            Debug.LogError("null playerData");
            callback?.Invoke(false);
            return;
        }
        if (string.IsNullOrEmpty(playerData.playerId))
        {
            Debug.LogError("null or empty playerId");
            callback?.Invoke(false);
            return;
        }
        // A record with no facebookId passes here whatever its playerId, so a record with both ids
        // set must use the Facebook id as its playerId.
        if (!string.IsNullOrEmpty(playerData.facebookId) && playerData.facebookId != playerData.playerId)
        {
            Debug.LogError("We don't allow this kind of player data. If there is facebook id, it should also be assigned as the playerId.");
            callback?.Invoke(false);
            return;
        }
        StartCoroutine(SavePlayerCoroutine(callback, playerData));
    }

    /// <summary>
    /// Serializes, signs and posts one player record, then calls back true only when the service
    /// answers with exactly "{}"; every other outcome with a response calls back false.
    /// </summary>
    IEnumerator SavePlayerCoroutine(Action<bool> callback, SmurfsPlayerData playerData)
    {
        // Wrapping the record gives the serialized JSON a top-level "playerdata" key, which the
        // lookup below depends on.
        PlayerDataContainer playerDataContainer = new PlayerDataContainer();
        playerDataContainer.playerdata = playerData;

        // The FullInspector Json.NET serializer produces the JSON text; MiniJSON then parses it
        // back into Hashtables so the inner record can be pulled out by key.
        string playerDataContainerJsonString = FullInspector.SerializationHelpers.SerializeToContent<SmurfsDynamoDB.PlayerDataContainer, FullInspector.JsonNetSerializer>(playerDataContainer);
        object decodedObject = MiniJSON.jsonDecode(playerDataContainerJsonString);
        if (decodedObject == null)
        {
            Debug.LogError("null decodedObject");
            yield break;
        }
        Hashtable decodedHashtable = decodedObject as Hashtable;
        if (decodedHashtable == null)
        {
            Debug.LogError("null decodedHashtable");
            callback?.Invoke(false);
            yield break;
        }
        // Takes only the inner record, dropping the wrapper object, so the JSON sent below is the
        // player record itself.
        object playerDataElement = decodedHashtable["playerdata"];
        if (playerDataElement == null)
        {
            Debug.LogError("null element");
            callback?.Invoke(false);
            yield break;
        }
        // Re-encodes the extracted record with MiniJSON; the result replaces the earlier wrapper
        // JSON in this variable.
        playerDataContainerJsonString = MiniJSON.jsonEncode(playerDataElement);
        if (string.IsNullOrEmpty(playerDataContainerJsonString))
        {
            Debug.LogError("null or empty encoded playerDataContainerJsonString");
            callback?.Invoke(false);
            yield break;
        }


        string playerId = playerData.playerId;
        // Read once so the "time" field and the signature share one value; the service can only
        // match the signature if both use the same seconds string.
        string currentTime = curTimeStr;
        string playerDataString;

        // Save facebookId too if it's present
        if (!String.IsNullOrEmpty(playerData.facebookId))
        {
            // The inner object carries time, playerid, the optional facebookId and the record
            // under "playerdata", the same shape that LoadPlayerByPlayerIdCoroutine later expects
            // to find under "playerData".
            playerDataString = "{\"time\":\"" + currentTime + "\",\"playerid\":\""
                                    + playerId + "\",\"facebookId\":\"" + playerData.facebookId + "\",\"playerdata\":"
                                    + playerDataContainerJsonString + "}";
        }
        else
        {
            playerDataString = "{\"time\":\"" + currentTime + "\",\"playerid\":\""
                                    + playerId + "\",\"playerdata\":"
                                    + playerDataContainerJsonString + "}";
        }

        // Outer envelope: signature of playerId and the time, plus the inner object under
        // "playerData".
        string body = "{\"signature\":\"" + GenerateSignature(playerId, currentTime) + "\",\"playerData\":" + playerDataString
             + "}";

        // UTF-8 keeps any non-ASCII text inside the player record intact, unlike the ASCII
        // encoding used by the load requests.
        byte[] encodedBody = System.Text.Encoding.UTF8.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        // Supplying a body makes WWW send a POST with the JSON content type from the header map.
        WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + savePlayerDataEP, encodedBody, headers);

        // Suspends the coroutine until the request finishes, successfully or not.
        yield return request;

        if (!string.IsNullOrEmpty(request.error))
        {
            Debug.LogError("AWS: Save error...\n" + request.error);
            request.Dispose();
            callback?.Invoke(false);
            yield break;
        }

        // Success is recognised only by this exact empty-object text; any other body, including
        // JSON with whitespace, is treated as a failure below.
        if (request.text == "{}")
        {
            request.Dispose();
            callback?.Invoke(true);
            yield break;
        }

        // Logs the body together with the id, time and recomputed signature so a rejected save can
        // be compared against what was signed.
        Debug.LogError("AWS: Save Unsuccessful\n" + request.text + "\nRequest parameters:\n" + playerId + " | " + currentTime + " | " + GenerateSignature(playerId, currentTime));
        request.Dispose();
        callback?.Invoke(false);
    }

    #endregion Save


    #region Load

    /// <summary>
    /// Starts the multi-profile lookup; the callback receives success, a not-found flag and the
    /// parsed records, and idToLoad is passed on without an emptiness check.
    /// </summary>
    public void LoadPlayerByFacebookId(System.Action<bool, bool, SmurfsPlayerData[]> callback, string idToLoad)
    {
        StartCoroutine(LoadPlayerByFacebookIdCoroutine(callback, idToLoad));
    }

    /// <summary>
    /// Looks up every record tied to one Facebook id. Outcomes: a transport error, unparsable
    /// reply, missing field, non-404 error or bad signature give (false, false, null); an
    /// errorMessage containing "404" gives (false, true, null); only a reply with at least one
    /// parsable record gives (true, false, records).
    /// </summary>
    public IEnumerator LoadPlayerByFacebookIdCoroutine(System.Action<bool, bool, SmurfsPlayerData[]> callback, string idToLoad)
    {
        string currentTime = curTimeStr;
        // The Facebook id is both the lookup key in the body and the id that is signed and later
        // used to verify the reply.
        string playerdata = "{\"time\":\"" + currentTime + "\",\"facebookId\":\"" + idToLoad + "\"}";

        string body = "{\"signature\":\"" + GenerateSignature(idToLoad, currentTime) + "\",\"playerData\":" + playerdata + "}";

        // ASCII encoding turns any non-ASCII character into '?', so the id is expected to be plain
        // ASCII.
        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        // A UnityWebRequest built with the "POST" verb is given an explicit upload and download
        // handler; without the buffer handler the reply text below would not be readable.
        var webRequest = new UnityWebRequest(Sony.Keys.LAMBDA_INVOC_URL + getMultiplePlayerDataFacebookEP, "POST");
        var customUploadHandlerRaw = new UploadHandlerRaw(encodedBody);
        customUploadHandlerRaw.contentType = "application/json";
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        webRequest.uploadHandler = customUploadHandlerRaw;
        // A request that takes longer than ten seconds is aborted and reported through
        // webRequest.error.
        webRequest.timeout = 10; // seconds

        yield return webRequest.Send();

        if (!string.IsNullOrEmpty(webRequest.error))
        {
            UnityEngine.Debug.LogError("AWS: WWW error in LoadPlayerByPlayerIdCoroutine. " + webRequest.error);
            webRequest.Dispose();
            callback?.Invoke(false, false, null);
            yield break;
        }

        // The reply text is read before Dispose, since the download handler's data is released
        // with the request.
        Hashtable response = MiniJSON.jsonDecode(webRequest.downloadHandler.text) as Hashtable;

        webRequest.Dispose();

        if (response == null)
        {
            UnityEngine.Debug.LogError("Couldn't parse response from Web Request.");
            callback?.Invoke(false, false, null);
            yield break;
        }

        // A not-found reply is told apart only by the substring "404" in the error message; any
        // other message is logged as a service error.
        if (response.ContainsKey("errorMessage"))
        {
            if (response["errorMessage"].ToString().Contains("404"))
            {
                callback?.Invoke(false, true, null);
            }
            else
            {
                UnityEngine.Debug.LogError("Received an error from Lambda. Error: " + response["errorMessage"]);
                callback?.Invoke(false, false, null);
            }
            yield break;
        }

        if (!response.ContainsKey("playerData"))
        {
            UnityEngine.Debug.LogError("Expecting playerData in the response, but didn't find any.");
            callback?.Invoke(false, false, null);
            yield break;
        }

        // Both fields must exist before VerifySignature reads them.
        if (!response.ContainsKey("time") || !response.ContainsKey("signature"))
        {
            UnityEngine.Debug.LogError("Expecting time or signature in the response.");
            callback?.Invoke(false, false, null);
            yield break;
        }

        // The reply is trusted only if MD5 of idToLoad, the signing constant and the server's
        // returned time equals the returned signature; the time comes from the reply, not from
        // this request.
        if (!VerifySignature(response["time"].ToString(), idToLoad, response["signature"].ToString()))
        {
            UnityEngine.Debug.LogError("Invalid signature, will not load player data.");
            callback?.Invoke(false, false, null);
            yield break;
        }


        // Here "playerData" holds an array of profile objects, unlike the single-record endpoint
        // where it holds one object.
        ArrayList profiles = response["playerData"] as ArrayList;
        List<SmurfsPlayerData> parsedProfiles = new List<SmurfsPlayerData>();

        for (int i = 0; i < profiles.Count; i++)
        {
            Hashtable individualPlayerProfile = profiles[i] as Hashtable;
            // Entries without a "playerData" key are skipped rather than failing the whole load.
            if (!individualPlayerProfile.ContainsKey("playerData"))
            {
                continue;
            }

            // Each entry's "playerData" is taken as JSON text, not a decoded object, and is
            // deserialized straight into a PlayerDataContainer, so it must have a "playerdata"
            // member.
            string playerDataJsonString = individualPlayerProfile["playerData"] as string;
            // Entries that deserialize to null or to a container with no record are dropped
            // silently.
            PlayerDataContainer playerDataContainer = FullInspector.SerializationHelpers.DeserializeFromContent<PlayerDataContainer, FullInspector.JsonNetSerializer>(playerDataJsonString);
            if (playerDataContainer != null && playerDataContainer.playerdata != null)
            {
                parsedProfiles.Add(playerDataContainer.playerdata);
            }
        }

        // An array with no usable entries, including an empty array, is reported as a plain
        // failure, not as not-found.
        if (parsedProfiles.Count <= 0)
        {
            UnityEngine.Debug.LogError("Didn't get any valid profiles.");
            callback?.Invoke(false, false, null);
            yield break;
        }

        // Records keep the order in which the service listed them.
        callback?.Invoke(true, false, parsedProfiles.ToArray());
    }

    /// <summary>
    /// Loads one record by player id or Facebook id; the callback carries success, a not-found
    /// flag, a third flag set on unparsable records and on an empty id, and the record. An empty id
    /// returns (false, true, true, null) at once, without a request.
    /// </summary>
    public void LoadPlayerById(Action<bool, bool, bool, SmurfsPlayerData> callback, string idToLoad, bool isFacebookId)
    {
        if (string.IsNullOrEmpty(idToLoad))
        {
            Debug.LogError("idToLoad is null or empty.");
            callback?.Invoke(false, true, true, null);
            return;
        }

        StartCoroutine(LoadPlayerByPlayerIdCoroutine(callback, idToLoad, isFacebookId));
    }
    
    /// <summary>
    /// Outcomes traced through the branches: transport error, unparsable reply, an error message
    /// without "404", a reply with neither key, or a bad signature give (false, false, false,
    /// null); "404" gives (false, true, false, null); a "playerData" value that cannot be read as a
    /// container gives (false, false, true, null); otherwise (true, false, false, record).
    /// </summary>
    IEnumerator LoadPlayerByPlayerIdCoroutine(Action<bool, bool, bool, SmurfsPlayerData> callback, string idToLoad, bool isFacebookId)    {
        string currentTime = curTimeStr;
        string playerdata;

        // The flag only chooses the key name in the body and the endpoint; the same id is signed
        // either way.
        if (isFacebookId)
        {
            playerdata = "{\"time\":\"" + currentTime + "\",\"facebookId\":\"" + idToLoad + "\"}";
        }
        else
        {
            playerdata = "{\"time\":\"" + currentTime + "\",\"playerid\":\"" + idToLoad + "\"}";
        }

        string body = "{\"signature\":\"" + GenerateSignature(idToLoad, currentTime) + "\",\"playerData\":" + playerdata + "}";

        // ASCII encoding turns any non-ASCII character in the id into '?'.
        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        // isFacebookId selects between the Facebook-id and player-id lookup endpoints.
        var webRequest = new UnityWebRequest(Sony.Keys.LAMBDA_INVOC_URL + (isFacebookId ? getPlayerDataFacebookEP : getPlayerDataEP), "POST");
        var customUploadHandlerRaw = new UploadHandlerRaw(encodedBody);
        customUploadHandlerRaw.contentType = "application/json";
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        webRequest.uploadHandler = customUploadHandlerRaw;
        webRequest.timeout = 10; // seconds

        yield return webRequest.Send();

        if (!string.IsNullOrEmpty(webRequest.error))
        {
            Debug.LogError("AWS: WWW error in LoadPlayerByPlayerIdCoroutine. " + webRequest.error);
            webRequest.Dispose();
            callback?.Invoke(false, false, false, null);
            yield break;
        }

        // Unlike the multi-profile load, the request is disposed later on each exit path, since
        // the reply text is only read here.
        Hashtable response = MiniJSON.jsonDecode(webRequest.downloadHandler.text) as Hashtable;
        if (response == null)
        {
            Debug.LogError("Couldn't parse response from Web Request.");
            callback?.Invoke(false, false, false, null);
            yield break;
        }

        SmurfsPlayerData loadedPlayerData = null;

        // A reply holding "playerData" is parsed as a record; a reply without it is checked for an
        // error message.
        if (response.ContainsKey("playerData"))
        {
            string key = "playerData";
            // MiniJSON has already decoded the value into Hashtables, so it is re-encoded to JSON
            // text for the Json.NET deserializer; despite the variable name the target type is
            // PlayerDataContainer, so the value needs a "playerdata" member, the shape
            // SavePlayerCoroutine sends.
            PlayerDataContainer playerDataContainerContainer = FullInspector.SerializationHelpers.DeserializeFromContent<PlayerDataContainer, FullInspector.JsonNetSerializer>(MiniJSON.jsonEncode(response[key]));
            if (playerDataContainerContainer != null && playerDataContainerContainer.playerdata != null)
            {
                loadedPlayerData = playerDataContainerContainer.playerdata;
            }
            else
            {
                Debug.LogError("AWS: Cannot parse...\n" + response["playerData"]);
                callback?.Invoke(false, false, true, null);
                yield break;
            }
        }
        else
        {
            // A service error arrives as an "errorMessage" field in place of "playerData".
            if (response.ContainsKey("errorMessage"))
            {
                webRequest.Dispose();
                // Not-found is detected only by the substring "404" in the message.
                if (response["errorMessage"].ToString().Contains("404"))
                {
                    callback?.Invoke(false, true, false, null);
                }
                else
                {
                    Debug.LogError("Received an error from Lambda while trying to load " + idToLoad + ". Error: " + response["errorMessage"]);
                    callback?.Invoke(false, false, false, null);
                }
                yield break;
            }

            Debug.LogError("SmurfsDynamoDB received an empty response!");
            callback?.Invoke(false, false, false, null);
            yield break;
        }

        // The signature is checked after parsing, so a record that fails the check is discarded
        // after it has been built.
        if (loadedPlayerData != null)
        {
            // Matches only if the service signed the same id that was requested, using its
            // returned time; "time" and "signature" are read without a presence check.
            if (!VerifySignature(response["time"].ToString(), idToLoad, response["signature"].ToString()))
            {
                webRequest.Dispose();
                Debug.LogError("Invalid signature, will not load player data.");
                callback?.Invoke(false, false, false, null);
                yield break;
            }

            webRequest.Dispose();
            // Both flags false on success; the caller receives the deserialized record.
            callback?.Invoke(true, false, false, loadedPlayerData);
            yield break;
        }

        Debug.LogError("AWS: Cannot parse JSON for ID " + idToLoad + "\n" + webRequest.downloadHandler.text);
        webRequest.Dispose();
        callback?.Invoke(false, false, true, null);
    }

    #endregion Load


    #region Delete

    /// <summary>
    /// Rejects an empty id at once with false; otherwise the callback receives true only when the
    /// service answers with exactly "{}".
    /// </summary>
    public void DeletePlayerById(System.Action<bool> callback, string idToDelete)
    {
        if (string.IsNullOrEmpty(idToDelete))
        {
            Debug.LogError("null or empty idToDelete");
            callback?.Invoke(false);
            return;
        }
        StartCoroutine(DeletePlayerByPlayerIdCoroutine(callback, idToDelete));
    }

    /// <summary>
    /// Sends a signed removal request keyed by player id; a transport error or any reply other than
    /// "{}" gives false.
    /// </summary>
    IEnumerator DeletePlayerByPlayerIdCoroutine(System.Action<bool> callback, string idToDelete)
    {
        string currentTime = curTimeStr;
        // The id is sent under "playerid", so this removes by player id even when that id is also
        // a Facebook id.
        string playerdata = "{\"time\":\"" + currentTime + "\",\"playerid\":\"" + idToDelete + "\"}";

        string body = "{\"signature\":\"" + GenerateSignature(idToDelete, currentTime) + "\",\"playerData\":" + playerdata + "}";

        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        var webRequest = new UnityWebRequest(Sony.Keys.LAMBDA_INVOC_URL + removeplayerdataEP, "POST");
        var customUploadHandlerRaw = new UploadHandlerRaw(encodedBody);
        customUploadHandlerRaw.contentType = "application/json";
        webRequest.downloadHandler = new DownloadHandlerBuffer();
        webRequest.uploadHandler = customUploadHandlerRaw;
        webRequest.timeout = 10; // seconds

        yield return webRequest.Send();

        if (!string.IsNullOrEmpty(webRequest.error))
        {
            UnityEngine.Debug.LogError("AWS: WWW error in DeletePlayerByPlayerIdCoroutine. " + webRequest.error);
            webRequest.Dispose();
            callback?.Invoke(false);
            yield break;
        }

        // Only the exact empty-object text counts as a successful removal.
        if (webRequest.downloadHandler.text == "{}")
        {
            callback?.Invoke(true);
        }
        else
        {
            callback?.Invoke(false);
        }
    }

    #endregion Delete


    #region Gifts

    /// <summary>
    /// With debug set, calls back at once with one fabricated gift of 10 COINS and no request;
    /// otherwise the server's gift list arrives through the callback.
    /// </summary>
    public void GetGiftsForPlayer(string playerId, System.Action<bool, PlayerGift[]> callback, bool debug = false)
    {
        if (debug)
        {
            PlayerGift[] tempGift = new PlayerGift[1];
            tempGift[0].amount = 10;
            tempGift[0].type = PlayerGiftType.COINS;
            tempGift[0].description = "debug data";
            tempGift[0].code = "debug";
            // Called directly without a null check, unlike most callbacks in this class, so a null
            // callback throws here.
            callback(true, tempGift);
        }
        else
        {
            StartCoroutine(GetGiftsForPlayerCoroutine(playerId, callback));
        }
    }

    /// <summary>
    /// Fetches pending gifts for one player and accepts them only if the reply's "signature2"
    /// covers the sum of their amounts.
    /// </summary>
    IEnumerator GetGiftsForPlayerCoroutine(string playerId, System.Action<bool, PlayerGift[]> callback)
    {
        // "time" is sent as a bare number here, not a quoted string as in the other requests, and
        // the signed time and the sent time come from two separate reads of curTimeStr.
        string body = "{\"signature\":\"" + GenerateSignature(playerId, curTimeStr) + "\",\"playerid\":\"" + playerId + "\",\"game\":\"" + gamecode + "\",\"time\":" + curTimeStr + "}";

        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + getPlayerGiftsEP, encodedBody, headers);

        yield return request;

        // A transport error is not checked separately; its reply text fails to decode or lacks
        // "gifts", which leads to the (false, null) branch.
        Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;

        bool receivedGift = false;
        if (response != null && response.ContainsKey("gifts"))
        {
            ArrayList gifts = response["gifts"] as ArrayList;
            // An empty array means no gifts and is reported as failure with no array.
            if (gifts != null && gifts.Count == 0)//sometimes if there are no gifts, we still get into this, but we should check if there are any gifts or not
            {
                callback(false, null);
                yield break;
            }
            else if (gifts != null)
            {
                // One slot per array entry, filled in the same order as the server's list.
                PlayerGift[] parsedGifts = new PlayerGift[gifts.Count];
                int totalGift = 0;
                for (int i = 0; i < gifts.Count; i++)
                {
                    // Becomes true as soon as any entry exists, whether or not that entry parses.
                    receivedGift = true;
                    parsedGifts[i] = new PlayerGift();

                    Hashtable giftData = gifts[i] as Hashtable;
                    if (giftData != null && giftData.ContainsKey("description"))
                    {
                        parsedGifts[i].description = giftData["description"].ToString();
                    }
                    if (giftData != null && giftData.ContainsKey("analyticsCode"))
                    {
                        parsedGifts[i].code = giftData["analyticsCode"].ToString();
                    }
                    if (giftData != null)
                    {
                        // The kind and amount come from a nested "gift" object; entries without it
                        // keep the default type and amount.
                        Hashtable actualGift = giftData["gift"] as Hashtable;
                        if (actualGift != null)
                        {
                            // The unit is upper-cased before parsing, so "coins" maps to COINS;
                            // Enum.Parse throws for a unit naming no PlayerGiftType member, which
                            // ends the coroutine without a callback.
                            parsedGifts[i].type = (PlayerGiftType)Enum.Parse(typeof(PlayerGiftType), actualGift["unit"].ToString().ToUpper());
                            // Convert.ToInt32 accepts the numeric type MiniJSON produced for
                            // "quantity".
                            parsedGifts[i].amount = System.Convert.ToInt32(actualGift["quantity"]);
                        }
                    }
                    // The running total feeds the signature check; e.g. gifts of 10 and 5 give 15.
                    totalGift += parsedGifts[i].amount;
                }

                // When a Facebook session is active, the Facebook user id, not the requested
                // playerId, is the id the signature must cover.
                string facebookId = FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : playerId;
                // For id "42" and a total of 15, the expected signature hashes "4215", then the
                // signing constant, then the returned time, and is compared with "signature2".
                if (!VerifySignature2(response["time"].ToString(), facebookId, response["signature2"].ToString(), totalGift))
                {
                    LogIt.Warn("Invalid signature, will not process gifts.");
                    callback(false, null);
                }
                else
                {
                    // Gifts are handed over only after the signature check passes.
                    callback(receivedGift, parsedGifts);
                }
            }
        }
        else
        {
            callback(false, null);
        }

        request.Dispose();
    }

    /// <summary>
    /// Starts the gift grant; the callback argument is passed along to the coroutine.
    /// </summary>
    public void GiveGiftsToPlayer(string playerId, PlayerGift gift, System.Action<bool> callback)
    {
        StartCoroutine(GiveGiftsToPlayerCoroutine(playerId, gift, callback));
    }

    /// <summary>
    /// Posts one signed gift grant and logs the reply text; the reply is not parsed.
    /// </summary>
    IEnumerator GiveGiftsToPlayerCoroutine(string playerId, PlayerGift gift, System.Action<bool> callback)
    {
        // Signed with GenerateSignature2, whose input order differs from the plain signature: the
        // constant, then time, lower-cased unit, quantity and player id, e.g. COINS and 10 sign
        // "coins" then "10".
        string body = "{\"signature\":\"" + GenerateSignature2(playerId, curTimeStr, gift.type.ToString().ToLower(), gift.amount.ToString()) + "\",\"playerid\":\"" + playerId
               + "\",\"units\":\"" + gift.type.ToString().ToLower() + "\",\"quantity\":"
               + gift.amount + ",\"game\":\"" + gamecode + "\",\"time\":" + curTimeStr + "}";

        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + givePlayerGiftsEP, encodedBody, headers);

        // Waits for the reply only so it can be logged and the request disposed.
        yield return request;
        LogIt.Log(request.text);
        request.Dispose();
    }

    #endregion Gifts


    #region Leaderboards

    /// <summary>
    /// Rejects an empty challenge id at once; otherwise the callback receives the parsed
    /// leaderboard entries or (false, null).
    /// </summary>
    public void GetChallengeTopNPlayers(string challengeId, System.Action<bool, List<LeaderboardData>> callback)
    {
        if (string.IsNullOrEmpty(challengeId))
        {
            LogIt.Error("SmurfsDynamoDB", "null or empty challengeId");
            callback?.Invoke(false, null);
            return;
        }

        StartCoroutine(GetChallengeTopNPlayersCoroutine(challengeId, callback));
    }

    /// <summary>
    /// Requests the top entries of one challenge, signed with the challenge id rather than a player
    /// id, and maps each reply entry to a LeaderboardData.
    /// </summary>
    IEnumerator GetChallengeTopNPlayersCoroutine(string challengeId, System.Action<bool, List<LeaderboardData>> callback)
    {
        string currentTime = curTimeStr;

        // The challenge id is sent under the "playerData" envelope key used by every signed
        // request in this class.
        string playerdata = "{\"time\":\"" + currentTime + "\",\"challengeid\":\"" + challengeId + "\"}";

        string body = "{\"signature\":\"" + GenerateSignature(challengeId, currentTime) + "\",\"playerData\":" + playerdata + "}";

        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + getChallengeTopNPlayersEP, encodedBody, headers);

        yield return request;

        // A reply with neither error nor text is only logged; processing continues and ends in the
        // no-"players" branch.
        if (string.IsNullOrEmpty(request.error) && string.IsNullOrEmpty(request.text))
        {
            LogIt.Error(this, "request has no error or text");
        }

        if (!string.IsNullOrEmpty(request.error))
        {
            LogIt.Warn("AWS: WWW error in GetChallengeTopNPlayersCoroutine. " + request.error);
            request.Dispose();
            callback?.Invoke(false, null);
            yield break;
        }

        // A zero-byte reply is likewise only logged, not treated as a failure.
        if (request.bytesDownloaded <= 0)
        {
            LogIt.Error(this, "Received response with bytesDownloaded " + request.bytesDownloaded);
        }

        LogIt.Log("Received response with text: " + request.text);

        Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;
        // The reply must carry a "players" array; its absence or a non-array value gives (false,
        // null).
        if (response != null && response.ContainsKey("players"))
        {
            ArrayList entryList = response["players"] as ArrayList;

            if (entryList != null)
            {
                List<LeaderboardData> parsedLeaderboardList = new List<LeaderboardData>();
                // Entries that are not objects still add a default LeaderboardData, so the list
                // length and order match the server's array.
                for (int i = 0; i < entryList.Count; i++)
                {
                    LeaderboardData parsedLeaderboard = new LeaderboardData();
                    Hashtable leaderInfo = entryList[i] as Hashtable;
                    if (leaderInfo != null)
                    {
                        parsedLeaderboard.playerId = leaderInfo["playerId"].ToString();
                        parsedLeaderboard.playerRank = System.Convert.ToInt32(leaderInfo["playerRank"]);
                        parsedLeaderboard.playerScore = System.Convert.ToInt32(leaderInfo["playerScore"]);
                        // The reply's "crownCount" field fills playerCrowns and "facebookid" fills
                        // facebookId; each field is read without a presence check.
                        parsedLeaderboard.playerCrowns = System.Convert.ToInt32(leaderInfo["crownCount"]);
                        parsedLeaderboard.facebookId = leaderInfo["facebookid"].ToString();
                    }
                    parsedLeaderboardList.Add(parsedLeaderboard);
                }
                callback?.Invoke(true, parsedLeaderboardList);
            }
            else
            {
                LogIt.Warn("AWS: Cannot parse...\n" + response["playerData"]);
                callback?.Invoke(false, null);
            }
        }
        else
        {
            LogIt.Warn("AWS: No 'player' object found in response");
            callback?.Invoke(false, null);
        }

        LogIt.Log(Time.frameCount + " reached end of coroutine.");
    }

    /// <summary>
    /// Rejects an empty challenge or player id at once; otherwise the callback receives one
    /// player's rank, score and crowns.
    /// </summary>
    public void GetChallengeRankForPlayer(string challengeId, string playerId, System.Action<bool, LeaderboardData> callback)
    {
        if (string.IsNullOrEmpty(challengeId) || string.IsNullOrEmpty(playerId))
        {
            LogIt.Error("SmurfsDynamoDB", "null or empty challengeId or playerId");
            callback?.Invoke(false, null);
            return;
        }

        StartCoroutine(GetChallengeRankForPlayerCoroutine(challengeId, playerId, callback));
    }

    /// <summary>
    /// Requests one player's standing in a challenge and reports success only if the reply holds
    /// both "playerRank" and "playerScore".
    /// </summary>
    IEnumerator GetChallengeRankForPlayerCoroutine(string challengeId, string playerId, System.Action<bool, LeaderboardData> callback)
    {
        string currentTime = curTimeStr;

        string playerdata = "{\"time\":\"" + currentTime + "\",\"challengeid\":\"" + challengeId + "\",\"playerid\":\"" + playerId + "\"}";

        // Signed with the player id; the challenge id is sent but not signed.
        string body = "{\"signature\":\"" + GenerateSignature(playerId, currentTime) + "\",\"playerData\":" + playerdata + "}";

        byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + getChallengeRankForPlayerEP, encodedBody, headers);

        yield return request;

        if (string.IsNullOrEmpty(request.error) && string.IsNullOrEmpty(request.text))
        {
            LogIt.Error(this, "request has no error or text");
        }

        if (!string.IsNullOrEmpty(request.error))
        {
            LogIt.Warn("AWS: WWW error in GetChallengeRankForPlayerCoroutine. " + request.error);
            request.Dispose();
            callback?.Invoke(false, null);
            yield break;
        }

        if (request.bytesDownloaded <= 0)
        {
            LogIt.Error(this, "Received response with bytesDownloaded " + request.bytesDownloaded);
        }

        LogIt.Log("Received response with text: " + request.text);

        Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;
        // "totalCrowns" is not among the required keys; Convert.ToInt32 of a missing value's null
        // gives 0 crowns.
        if (response != null && response.ContainsKey("playerRank") && response.ContainsKey("playerScore"))
        {
            LeaderboardData parsedLeaderboard = new LeaderboardData();
            parsedLeaderboard.playerRank = System.Convert.ToInt32(response["playerRank"]);
            parsedLeaderboard.playerScore = System.Convert.ToInt32(response["playerScore"]);
            // Only rank, score and crowns are filled; playerId and facebookId keep their defaults.
            parsedLeaderboard.playerCrowns = System.Convert.ToInt32(response["totalCrowns"]);

            callback?.Invoke(true, parsedLeaderboard);

        }
        else
        {
            LogIt.Warn("AWS: No 'player' object found in response");
            callback?.Invoke(false, null);
        }

        LogIt.Log(Time.frameCount + " reached end of coroutine.");
    }

    /// <summary>
    /// Logs the score, then rejects an empty challenge or player id at once; facebookId and
    /// playerName may be empty.
    /// </summary>
    public void SetChallengeScoreForPlayer(string challengeId, string playerId, string playerName, string facebookId, int score, System.Action<bool> callback)
    {
        LogIt.Mukul("Saving score for playerId:" + playerId + " FacebookId:" + facebookId + " ChallengeId:" + challengeId + " Score:" + score);
        if (string.IsNullOrEmpty(challengeId) || string.IsNullOrEmpty(playerId))
        {
            LogIt.Error("SmurfsDynamoDB", "null or empty challengeId or playerId");
            callback?.Invoke(false);
            return;
        }

        StartCoroutine(SetChallengeScoreForPlayerCoroutine(challengeId, playerId, playerName, facebookId, score, callback));
    }

    /// <summary>
    /// Posts one signed score and reports success only when the reply contains a "result" key,
    /// whatever its value.
    /// </summary>
    IEnumerator SetChallengeScoreForPlayerCoroutine(string challengeId, string playerId, string playerName, string facebookId, int score, System.Action<bool> callback)
    {
        string currentTime = curTimeStr;

        // JsonConvert.ToString escapes the name and adds its surrounding quotes, so names with
        // quotes or backslashes still form valid JSON; the score is sent as a quoted string.
        string playerdata = "{\"time\":\"" + currentTime + "\",\"challengeid\":\"" + challengeId + "\",\"playerid\":\"" + playerId + "\",\"facebookid\":\"" + facebookId + "\",\"playerName\":" + Newtonsoft.Json.JsonConvert.ToString(playerName) + ",\"score\":\"" + score + "\"}";

        string body = "{\"signature\":\"" + GenerateSignature(playerId, currentTime) + "\",\"playerData\":" + playerdata + "}";

        // UTF-8 keeps non-ASCII characters in the player name intact.
        byte[] encodedBody = System.Text.Encoding.UTF8.GetBytes(body);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        WWW request = new WWW(Sony.Keys.LAMBDA_INVOC_URL + setChallengeScoreForPlayerEP, encodedBody, headers);

        yield return request;

        if (string.IsNullOrEmpty(request.error) && string.IsNullOrEmpty(request.text))
        {
            LogIt.Error(this, "request has no error or text");
        }

        if (!string.IsNullOrEmpty(request.error))
        {
            LogIt.Warn("AWS: WWW error in SetChallengeScoreForPlayerCoroutine. " + request.error);
            request.Dispose();
            callback?.Invoke(false);
            yield break;
        }

        if (request.bytesDownloaded <= 0)
        {
            LogIt.Error(this, "Received response with bytesDownloaded " + request.bytesDownloaded);
        }

        LogIt.Log("Received response with text: " + request.text);

        Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;
        // Only the presence of "result" is checked, not its content.
        if (response != null && response.ContainsKey("result"))
        {
            callback?.Invoke(true);
        }
        else
        {
            LogIt.Warn("AWS: No 'player' object found in response");
            callback?.Invoke(false);
        }

        LogIt.Log(Time.frameCount + " reached end of coroutine.");
    }
    
    #endregion Leaderboards


    #region Extras and Privates

    /// <summary>
    /// Recomputes the plain signature from the supplied id and the server's time and compares it
    /// case-sensitively with the received hex string.
    /// </summary>
    private bool VerifySignature(string time, string playerId, string receivedSignature)
    {
        // A time shorter than five characters, such as "1234", is rejected before hashing.
        if (time.Length < 5)
        {
            return false;
        }

        string currentSignature = GenerateSignature(playerId, time);

        return (currentSignature == receivedSignature);
    }

    /// <summary>
    /// Same check as VerifySignature, but the total gift amount is appended to the id before
    /// hashing, so the signature also pins the sum of the gifts.
    /// </summary>
    private bool VerifySignature2(string time, string playerId, string receivedSignature, int totalGift)
    {
        if (time.Length < 5)
        {
            return false;
        }

        // The integer is appended as decimal text, e.g. id "42" and total 15 give "4215".
        string currentSignature = GenerateSignature(playerId + totalGift.ToString(), time);

        return (currentSignature == receivedSignature);
    }

    /// <summary>
    /// Hashes the id, the shared signing constant and the time in that order; the service must
    /// concatenate them the same way for signatures to match.
    /// </summary>
    private string GenerateSignature(string playerid, string time)
    {
        // UTF-8 bytes of the concatenation; a null argument concatenates as an empty string.
        byte[] b1 = System.Text.Encoding.UTF8.GetBytes(playerid + Sony.Keys.LAMBDA_SEC_SIG + time);
        byte[] b2 = new MD5CryptoServiceProvider().ComputeHash(b1);
        // BitConverter gives dash-separated upper-case pairs such as "9F-0A-…"; removing the
        // dashes and lower-casing yields a 32-character lowercase hex string.
        return System.BitConverter.ToString(b2).Replace("-", string.Empty).ToLower();
    }

    /// <summary>
    /// Gift-grant signature: the constant comes first, then time, unit, quantity and finally the
    /// player id; changing the order changes the hash.
    /// </summary>
    private string GenerateSignature2(string playerid, string time, string units, string quantity)
    {
        // Units and quantity arrive already converted to text by the caller.
        byte[] b1 = System.Text.Encoding.UTF8.GetBytes(Sony.Keys.LAMBDA_SEC_SIG + time + units + quantity + playerid);
        byte[] b2 = new MD5CryptoServiceProvider().ComputeHash(b1);
        return System.BitConverter.ToString(b2).Replace("-", string.Empty).ToLower();
    }

    /// <summary>
    /// Reverses a string by UTF-16 code units, so "abc" becomes "cba"; a null argument throws on
    /// ToCharArray.
    /// </summary>
    public static string Reverse(string s)
    {
        char[] charArray = s.ToCharArray();
        Array.Reverse(charArray);
        return new string(charArray);
    }

    #endregion Extras and Privates

    /// <summary>
    /// Wrapper whose field name gives the serialized JSON its "playerdata" key, the key
    /// SavePlayerCoroutine extracts and the load methods deserialize from.
    /// </summary>
    public class PlayerDataContainer
    {
        public SmurfsPlayerData playerdata;
    }

    /// <summary>
    /// Nests a PlayerDataContainer one level deeper, under another "playerdata" field.
    /// </summary>
    public class PlayerDataContainerContainer
    {
        public PlayerDataContainer playerdata;
    }

    /// <summary>
    /// Declares a delegate taking five arguments; since it has five type parameters, it does not
    /// hide the one- to four-argument System.Action forms the callbacks here use.
    /// </summary>
    public delegate void Action<T1, T2, T3, T4, T5>(T1 arg, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
}
