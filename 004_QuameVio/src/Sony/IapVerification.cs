using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using LitJson;
using System.Security.Cryptography;

// HOW TO USE: Just call Verify() for a purchased product.
// Receive answer with callback parameter [true/false].

namespace Sony
{
	/// <summary>
	/// Checks a purchase against the remote verification endpoint; the callback gets true only for
	/// a signed, validated, purchased state.
	/// </summary>
	public class IapVerification : MonoBehaviour
	{
		public static IapVerification Instance;

        [HideInInspector()]
		public bool DoCancelRequest;

        private const string verifyReceiptURL = "https://iap-verify.example/prod/iap";

        public void Init()
		{
			// The first instance to call Init stays the shared Instance.
			if (Instance == null) Instance = this;
		}

		public void Verify(Product p, Action<bool> callback)
		{
			// This the main function you call to discover
			// if your purchase is valid or not using LAMBDA
			// after you've optained a receipt from the IAP
			// OnPurchaseProcess script.

			Hashtable rootRef = MiniJSON.jsonDecode(p.receipt) as Hashtable;
			// The receipt payload holds another JSON string, and only its purchaseToken is sent.
			string fullPayload = rootRef["Payload"].ToString();
			fullPayload = GetAndroidPurchaseToken(fullPayload);

			StartCoroutine(VerifyCR(p.definition.storeSpecificId, fullPayload, callback));
		}

        public void Verify(string productId, string purchaseData, Action<bool> callback)
        {
            // You can also pass data from restored purchased items from
            // IAP restore

            StartCoroutine(VerifyCR(productId, purchaseData, callback));
        }

		private IEnumerator VerifyCR(string productId, string purchaseData, Action<bool> callback)
		{
			// If IAP VERIFICATION is turned off in playfab
			// it'll return true and not go through the calls

			if (GameConstants.TryGetInt("IAP_VERIFICATION_ENABLED", out int verificationEnabled) && verificationEnabled == 0)
			{
				// Let's inform us on analytics that this game IAP verification
				// is disabled.

				Analytics.Basic_Event("IapValidation_Disabled");	// analytics

				callback(true);
				yield break;
			}
			// Reset before each request; setting it during the wait drops the response without
			// ever calling the callback.
			DoCancelRequest = false;

			string platform = string.Empty;

			platform = "google";

			// Grabbing utc time and ensuring it's in int-format

			DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Whole seconds since the Unix epoch as text; this same string goes into the
			// signature.
			String cur_time = ((int)(System.DateTime.UtcNow - epochStart).TotalSeconds).ToString();

			// Building the body of the request

			string body = "{\"signature\":\"" + GenerateSignature(purchaseData, cur_time) + "\",\"time\":\"" + cur_time + "\",\"platform\":\"" + platform + "\",\"receipt\":\"" + purchaseData + "\",\"productId\":\"" + productId + "\"}";
			byte[] encodedBody = Encoding.ASCII.GetBytes(body);

			Dictionary<string, string> headers = new Dictionary<string, string> ();
			headers.Add("Content-Type", "application/json");
			WWW request = new WWW(verifyReceiptURL, encodedBody, headers);

            // Analytics call to tell us we are trying to verify

			Analytics.Basic_Event("IapValidation_Attempt");

			yield return request;

			if (DoCancelRequest)
			{
                // Analytics call to inform us the IAP verification has been cancelled

				Analytics.Basic_Event("IapValidation_Cancelled");
				yield break;
			}

			// Analytics call to let us know we got back a response
			// from our LAMBDA function.

			Analytics.Basic_Event("IapValidation_Response");

			// Parse the response from JSON to Script objects
			Hashtable rootRef = new Hashtable();
			try
			{
				// On a parse exception rootRef stays an empty table, so the result check below
				// treats it as failed.
				rootRef = MiniJSON.jsonDecode(request.text) as Hashtable;
			}
			catch (Exception)
			{
				// Analytics call to let us know that the response couldn't be parsed on the client

				GarriVan.Error(this, "Could not parse incoming verification JSON response.\nFull response: " + request.text);
				Analytics.Basic_Event("IapValidation_ParseError");
			}

			// Convert.ToInt32 of a missing key gives 0, so an absent "result" also counts as
			// failure.
			if (rootRef == null || Convert.ToInt32(rootRef["result"]) == 0)
			{
                // Analytics call to let us know that a bad verification response
				// arrived from backend

				GarriVan.Warning(this, "Received a failed verification response for product purchase: " + productId + "\nFull response: " + request.text);
				Analytics.Basic_Event("IapValidation_Failed");

				callback(false);
				yield break;
			}
			else
			{
				string rSig = String.Empty; string rTime = String.Empty; string rTransactionId = String.Empty;

				// Missing keys leave empty strings, which the time-length check in VerifySignature
				// then rejects.
				try
				{	
					rSig = rootRef["signature"].ToString();
					rTime = rootRef["time"].ToString();
					rTransactionId = rootRef["transactionId"].ToString();
				}
				catch (Exception)
				{
					// Analytics call to inform us a key from server response couldn't be found

					GarriVan.Error(this, "Could not find a necessary key in verification responsen\nFull response: " + request.text);
					Analytics.Basic_Event("IapValidation_KeyError");
				}

				if (!this.VerifySignature(rTime, rTransactionId, productId, rSig))
				{
					/* Analytics call to inform us an IAP verification message
					has been received, but failed because it did not validate */

					GarriVan.Log(this, "Incoming IAP verification message's signature did not validate.");
					Analytics.Basic_Event("IapValidation_Failed_BadSig");

					callback(false);
					yield break;
				}

				int purchaseState = Convert.ToInt32(rootRef["purchaseState"]);

				// The success event is logged after any signed response, even when purchaseState
				// is not 0.
				callback(purchaseState == 0);

				// Analytics call to let us know that the verification cycle on
				// client side has been successful.

				Analytics.Basic_Event("IapValidation_Success");
			}
		} // End coroutine

        /// <summary>
        /// After receiving a PurchaseProcessResult arg from the event ProcessPurchase
        /// this method receives that payload which is just a raw json string and parses
        /// the purchase token needed to build a request body for the LAMBDA verification.
        /// 
        /// Returns: The purchase token, or null if it cannot be found.
        /// </summary>
		private string GetAndroidPurchaseToken(string receiptPayload)
		{
			Hashtable rootRef = MiniJSON.jsonDecode(receiptPayload) as Hashtable;
			if (rootRef == null)
			{
				return null;
			}
			if (!rootRef.ContainsKey("json"))
			{
				return null;
			}

			string json = rootRef["json"].ToString();
			Hashtable jsonRef = MiniJSON.jsonDecode(json) as Hashtable;
			if (jsonRef != null && jsonRef.ContainsKey("purchaseToken"))
			{
				return jsonRef["purchaseToken"].ToString();
			}

			return null;
		}

		/// <summary>
		/// Lowercase hex MD5 of receipt + shared secret + time: 16 bytes become 32 characters.
		/// </summary>
		private string GenerateSignature(string receipt, string time)
		{
            byte[] buildSource = Encoding.UTF8.GetBytes(receipt + Keys.LAMBDA_SEC_SIG + time);
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(buildSource);
			return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
		}

		private bool VerifySignature(string time, string transactionId, string productId, string receivedSignature)
		{
			// Shorter than 5 characters cannot be an epoch-seconds value; this also catches the
			// empty time left by a key error.
			if (time.Length < 5)
			{
				// Failsafe, in case time comes out discombobulated

				return false;
			}
			// The response is signed over transactionId + productId with the same secret, so both
			// ends must use the same key.
			string verifySignature = GenerateSignature(transactionId + productId, time);
			return verifySignature == receivedSignature;
		}
	}
}
