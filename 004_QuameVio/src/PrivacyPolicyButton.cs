/*
 * Sets a button's label and opens a privacy policy page on click, choosing both through
 * GDPRCompliance. EU users get the EU label key and a link looked up by their country code; other
 * users get a single default link.
 */
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PrivacyPolicyButton : MonoBehaviour
{
	/// <summary>
	/// Keyed by the two-letter country code from GDPRCompliance.UserCountry; a code that is not
	/// listed falls back to m_defaultEUPrivacyLink.
	/// </summary>
	private readonly Dictionary<string, string> m_countryPrivacyLinks = new Dictionary<string, string>()
	{
	    {"GB", "http://www.studio-uk.example/privacy-policy"},
		{"FR", "http://www.studio-fr.example/charte.php"},
		{"DE", "https://www.studio-de.example/home_datenschutz.html"},
		{"ES", "http://www.studio-es.example/privacidad"},
		{"IT", "https://www.games-it.example/informativa-sulla-privacy"}
	};
	
	private readonly string m_defaultPrivacyLink = "https://www.studio.example/corp/childrensprivacy.html";
	private readonly string m_defaultEUPrivacyLink = "http://www.studio-uk.example/privacy-policy";

    [SerializeField] private Text m_buttonText;

    [SerializeField] private string m_textKey;
    [SerializeField] private string m_euTextKey;

    private Button m_button;
    private bool IsInEU { get { return GDPRCompliance.IsInEU; } }

    void Awake()
    {
        m_button = GetComponent<Button>();
    }

    void OnEnable()
    {
        if (m_button != null)
        {
            m_button.onClick.AddListener(HandleButtonClick);
        }

        // The label is re-chosen on each enable, so a change in IsInEU shows the next time the
        // button appears.
        m_buttonText.text = Localization.GetText(IsInEU ? m_euTextKey : m_textKey, null);
    }

    void OnDisable()
    {
        if (m_button != null)
        {
            m_button.onClick.RemoveListener(HandleButtonClick);
        }
    }

    void HandleButtonClick()
    {
        // IsInEU is read at click time rather than cached, so the link follows the current
        // compliance state.
        if (IsInEU)
        {
            Application.OpenURL(
                (m_countryPrivacyLinks.ContainsKey(GDPRCompliance.UserCountry)
                ? m_countryPrivacyLinks[GDPRCompliance.UserCountry]
                : m_defaultEUPrivacyLink));
        }
        else
        {
            Application.OpenURL(m_defaultPrivacyLink);
        }
    }
}
