/*
 * Opens a serialized URI through Application.OpenURL whenever the Button on the same object is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ClickToUri : MonoBehaviour {

	[SerializeField]
	private string m_uriToOpen;

	private Button m_button;

	void Awake()
	{
		m_button = GetComponent<Button>();
	}

	/// <summary>
	/// Paired with OnDisable, so the listener is attached only while enabled and is never added
	/// twice.
	/// </summary>
	void OnEnable () 
	{
		if(m_button != null)
		{
			m_button.onClick.AddListener(HandleButtonClick);
		}

	}

	void OnDisable () 
	{
		if(m_button != null)
		{
			m_button.onClick.RemoveListener(HandleButtonClick);
		}	
	}

	private void HandleButtonClick()
	{
		if(!string.IsNullOrEmpty(m_uriToOpen))
        {
			Application.OpenURL(m_uriToOpen);
        }
	}
}
