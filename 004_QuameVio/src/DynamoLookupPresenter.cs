/*
 * Debug lookup panel: the typed text goes to SmurfsDynamoDB as a player id or, with the flag set,
 * a Facebook id. The callback writes the player's dump or a failure note, decided by wasSuccessful
 * alone.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;

public class DynamoLookupPresenter : MonoBehaviour
{
	[SerializeField]
	InputField m_idInputField;

	[SerializeField]
	Text m_outputText;

	SmurfsDynamoDB m_dynamoDb
	{
		get{ return SmurfsDynamoDB.Instance; }
	}

	public DynamoLookupPresenter()
	{
	}

	public void LookupViaPlayerId()
	{
		var playerId = m_idInputField.text;
		m_dynamoDb.LoadPlayerById(DynamoCallback, playerId, false);
	}

	public void LookupViaFacebookId()
	{
		var facebookId = m_idInputField.text;
		m_dynamoDb.LoadPlayerById(DynamoCallback, facebookId, true);
	}

	void DynamoCallback(bool wasSuccessful, bool notFound, bool wasCorrupted, SmurfsPlayerData playerData)
	{
		if(wasSuccessful)
		{
			m_outputText.text = playerData.Dump();
		}
		else
			m_outputText.text = "Not successful.";

	}
}
