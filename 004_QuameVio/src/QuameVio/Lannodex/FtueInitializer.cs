using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Fills a tutorial popup for the tutorial it shows: the message text is the localized text
	/// whose id is the tutorial's name.
	/// </summary>
	public class FtueInitializer : MonoBehaviour
	{
		[SerializeField]
		Text m_messageText;

		public void Initialize(Ftue ftue)
		{
			if (m_messageText != null)
			{
				m_messageText.text = Localization.GetText(ftue.name);
			}
		}
	}
}
