/*
 * Maps location names to RectTransform anchors on a map and drives a location banner.
 * GetLocationTransform turns a name into a slot number through a static dictionary built on first
 * use, then returns the serialized transform for that slot. DisplayLocationName puts the localized
 * name in the banner text. ResetMap and DoFadeIn set the alpha of the banner image and its text
 * together, and DoFadeIn ramps it from 0 to 1 over the given time.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfMapLocations : MonoBehaviour
    {
        [SerializeField] private RectTransform m_smurfVillageLocation;
        [SerializeField] private RectTransform m_gargamelCastleLocation;
        [SerializeField] private RectTransform m_forbiddenFlowerPatchLocation;
        [SerializeField] private RectTransform m_rabbitWarrenLocation;
        [SerializeField] private RectTransform m_smurfyGroveLocation;
        [SerializeField] private RectTransform m_dragonFlyDenLocation;
        [SerializeField] private RectTransform m_swampOfNoReturnLocation;
        [SerializeField] private RectTransform m_floatingRiverLocation;
        public RectTransform smurfMap;
        public Image banner;
        public Text bannerText;

        public void ResetMap()
        {
            SetAlpha(0.0f);
        }

        /// <summary>
        /// Only alpha changes; the color channels keep their values.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            Color tempColor = banner.color;
            tempColor.a = alpha;
            banner.color = tempColor;

            tempColor = bannerText.color;
            tempColor.a = alpha;
            bannerText.color = tempColor;
        }

        public void DoFadeIn(float fadeTime)
        {
            // Alpha is set to 0 first so that the fade always starts from transparent.
            SetAlpha(0.0f);
            StartCoroutine(FadeInOverTime(fadeTime));
        }

        private IEnumerator FadeInOverTime(float fadeTime)
        {
            float timer = 0.0f;
            
            // The do-while runs at least once, so alpha is written before the first wait even when
            // fadeTime is zero or less.
            do
            {
                // With fadeTime 0.5 and timer 0.2, the alpha is 0.4.
                SetAlpha(Mathf.Clamp01(timer / fadeTime));
                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime;


            } while (timer < fadeTime);

            // The loop exits once timer reaches fadeTime, usually before alpha hits 1, so full
            // opacity is set here.
            SetAlpha(1.0f);
        }
        
        /// <summary>
        /// Static, so it is built on the first lookup and shared by every instance.
        /// </summary>
        private static Dictionary<string, int> s_valueLabelMap;
        
        public RectTransform GetLocationTransform(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                LogIt.Error(this, "Cannot get location transform or a null or empty locationId");
                return null;
            }

            if (s_valueLabelMap == null)
            {
                s_valueLabelMap = new Dictionary<string, int>(10);

                s_valueLabelMap.Add("Smurf Village", 0);
                s_valueLabelMap.Add("Gargamel's Castle", 1);
                // Three names share slot 1 and all resolve to the castle transform;
                // DisplayLocationName shows the two lairs under the castle's name too.
                s_valueLabelMap.Add("Azrael's Lair", 1);
                s_valueLabelMap.Add("Monty's Lair", 1);
                s_valueLabelMap.Add("Forbidden Flower Patch", 2);
                // Glow Bunny Underpass resolves to the field named for the rabbit warren.
                s_valueLabelMap.Add("Glow Bunny Underpass", 3);
                s_valueLabelMap.Add("Dragonfly Den", 4);
                s_valueLabelMap.Add("Smurfy Grove", 5);
                s_valueLabelMap.Add("Swamp of No Return", 6);
                s_valueLabelMap.Add("Floating River", 7);
            }
            
            int value;
            // The lookup is exact and case-sensitive, and names it doesn't know fall through to
            // the warning below.
            if (s_valueLabelMap.TryGetValue(locationId, out value))
            {
                switch (value)
                {
                    case 0:
                        return m_smurfVillageLocation;
                    case 1:
                        return m_gargamelCastleLocation;
                    case 2:
                        return m_forbiddenFlowerPatchLocation;
                    case 3:
                        return m_rabbitWarrenLocation;
                    case 4:
                        return m_dragonFlyDenLocation;
                    case 5:
                        return m_smurfyGroveLocation;
                    case 6:
                        return m_swampOfNoReturnLocation;
                    case 7:
                        return m_floatingRiverLocation;
                }
            }

            LogIt.Warn(this, "GetLocationTransform does not recognize locationId " + locationId);
            // Unknown names fall back to the village rather than null; only a null or empty id
            // returns null.
            return m_smurfVillageLocation;
        }

        public void DisplayLocationName(string locationId)
        {
            if (string.IsNullOrEmpty(locationId))
            {
                LogIt.Error(this, "Cannot display location name of a null or empty locationId");
                return;
            }

            // The two lair names are shown as the castle's localized name.
            if (locationId == "Azrael's Lair" || locationId == "Monty's Lair")
            {
                locationId = "Gargamel's Castle";
            }
            
            // When the text id is missing, the banner keeps whatever text it already had.
            if (Localization.HasTextId(locationId))
            {
                bannerText.text = Localization.GetText(locationId);
            }
            else
            {
                LogIt.Error(this, "Unable to find localized name for locationId " + locationId);
            }
        }
    }
}
