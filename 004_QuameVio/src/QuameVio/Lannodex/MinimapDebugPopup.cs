/*
 * Declares the text fields, dropdowns and panels of a debug popup for the minimap event, plus a
 * private shortcut to the MinimapEventManager singleton; no shown method fills or reads them.
 */
using QuameVio.BubbleShooter;
using QuameVio.MinimapEvent;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class MinimapDebugPopup : ClosePopup
	{
		public Text isInitializedText;
		public Text serverTimeFetchedText;
		public Text cdnMinimapDownloadedText;
		public Text SwrveValuesLoadedText;

		public GameObject eventSelectionPanel;

		public Dropdown cohortDropdown;
		public Dropdown eventsDropdown;

		public GameObject minimapStatusPanel;

		public Text requiredLevelText;
		public Text downloadedRequiredFilesText;

		public GameObject missingFilesLabel;
		public GameObject missingFilesPanel;
		public Text missingFilesText;

        /// <summary>
        /// Reads the singleton on every access instead of caching it.
        /// </summary>
        private MinimapEventManager minimapEventManager
        {
            get
            {
                return MinimapEventManager.Instance;
            }
        }
	}
}
