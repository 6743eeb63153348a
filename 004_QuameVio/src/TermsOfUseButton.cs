/*
 * Opens a terms-of-use page when the attached button is clicked. The Button is fetched in Awake,
 * and the click handler is added on enable and removed on disable. The page depends on
 * GDPRCompliance's EU flag and country.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TermsOfUseButton : MonoBehaviour
{
    private Button m_button;

    /// <summary>
    /// Keyed by exact country code; an EU user whose country has no entry gets the EU default link.
    /// </summary>
    private readonly Dictionary<string, string> m_countryTermsOfUseLinks = new Dictionary<string, string>
    {
        { "GB", "http://uk.filmstudio.example/terms-of-service" },
        { "FR", "http://fr.filmstudio.example/conditionsutilisation.php" },
        { "DE", "https://de.filmstudio.example/home_nutzung.html" },
        { "ES", "http://es.filmstudio.example/termsofuse" },
        { "IT", "https://it.gamesite.example/condizioni-dutilizzo-del-sito" }
    };
    private readonly string m_defaultTermsOfUseLink = "http://www.filmstudio.example/corp/tos.html";
    private readonly string m_defaultEUTermsOfUseLink = "http://uk.filmstudio.example/terms-of-service";

    private void Awake()
    {
        m_button = GetComponent<Button>(); 
    }

    private void OnEnable()
    {
        if (m_button != null)
        {
            // Paired with the removal in OnDisable, so repeated enable cycles never stack
            // duplicate handlers.
            m_button.onClick.AddListener(HandleButtonClick);
        }
    }

    private void OnDisable()
    {
        if (m_button != null)
        {
            m_button.onClick.RemoveListener(HandleButtonClick);
        }
    }

    private void HandleButtonClick()
    {
        // Non-EU users always get the general link, whatever their country.
        if (GDPRCompliance.IsInEU)
        {
            Application.OpenURL(m_countryTermsOfUseLinks.ContainsKey(GDPRCompliance.UserCountry) ? m_countryTermsOfUseLinks[GDPRCompliance.UserCountry] : m_defaultEUTermsOfUseLink);
        }
        else
        {
            Application.OpenURL(m_defaultTermsOfUseLink);
        }

    }
}
