/*
 * Hosts three panes in one popup and switches between them with three buttons; each handler
 * enables its own pane and disables the other two. Awake builds the contents of the second and
 * third panes once. Each intro opens the mission pane, rebuilds the unlocked lists and shows a
 * badge for each pane that has more unlocked entries than the player has seen. On outro, the
 * unlocked list of each pane opened since creation is stored as seen, and the save data is written
 * once.
 */
using DG.Tweening;
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsInventoryPopup : ClosePopup
    {
        /// <summary>
        /// Subscribers go to m_playEvent, which is handed to the mission pane each time that pane
        /// opens.
        /// </summary>
        public event Action PlayEvent
        {
            add
            {
                m_playEvent += value;
            }
            remove
            {
                m_playEvent -= value;
            }
        }

        private SmurfsSaveService SaveService { get { return SmurfsSaveService.Instance; } }
        [SerializeField]
        private GameObject m_smurfsBadgeObject;
        [SerializeField]
        private GameObject m_decorationsBadgeObject;
        [SerializeField]
        private Button m_missionPaneButton;
        [SerializeField]
        private Button m_smurfsPaneButton;
        [SerializeField]
        private Button m_decorationsPaneButton;

        [SerializeField]
        private MissionPanePopup m_missionPanePopup;
        [SerializeField]
        private SmurfsPanePopup m_smurfsPanePopup;
        [SerializeField]
        private DecorationsPanePopup m_decorationsPanePopup;

        private MissionPopupData m_missionPopupData;

        private bool m_objectsCreated = false;
        private bool m_smurfsPaneClicked = false;
        private bool m_decorationsPaneClicked = false;

        void Awake()
        {
            // m_objectsCreated limits pane creation to one run; nothing is built if either pane is
            // unassigned.
            if (m_smurfsPanePopup && m_decorationsPanePopup && m_objectsCreated == false)
            {
                m_smurfsPanePopup.CreateSmurfs();
                m_decorationsPanePopup.CreateDecorations();
                m_objectsCreated = true;
            }
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Invoking the click runs HandleOnClickedMissionPane, so SetupInventoryPopup should
            // already have supplied the mission data.
            m_missionPaneButton.onClick.Invoke();
            m_smurfsPanePopup.CreateUnlockedSmurfsList();
            m_decorationsPanePopup.CreateUnlockedSmurfsList();

            // A badge shows when fewer entries are stored as seen than are unlocked; for example,
            // 5 seen of 7 unlocked shows it.
            m_smurfsBadgeObject.SetActive(SaveService.playerData.smurfsSeenInventory.Count < m_smurfsPanePopup.UnlockedSmurfsList.Count);
            m_decorationsBadgeObject.SetActive(SaveService.playerData.decorationsSeenInventory.Count < m_decorationsPanePopup.UnlockedDecorationsList.Count);

            // A request from GoToMivilinPaneWhenOpen then switches to the Smurfs pane, after the
            // default mission pane.
            if (m_goToInventoryOnIntroEnd == true)
            {
                m_smurfsPaneButton.onClick.Invoke();
            }
        }

        private bool m_goToInventoryOnIntroEnd = false;

        protected override void OnOutroStart()
        {
            base.OnOutroStart();

            // Clears the request from GoToMivilinPaneWhenOpen so the next opening starts on the
            // mission pane.
            m_goToInventoryOnIntroEnd = false;

            if (m_smurfsPaneClicked == true)
            {
                // Records the current unlocked list as seen; the clicked flags are never reset, so
                // once a pane has been opened this runs on every later outro.
                SaveService.playerData.smurfsSeenInventory = m_smurfsPanePopup.UnlockedSmurfsList;
            }
            if (m_decorationsPaneClicked == true)
            {
                SaveService.playerData.decorationsSeenInventory = m_decorationsPanePopup.UnlockedDecorationsList;
            }

            if (m_smurfsPaneClicked == true || m_decorationsPaneClicked == true)
            {
                SaveService.Save();
            }

            m_smurfsPanePopup.DisableActualPane();
        }

        protected override void OnEnable()
        {
            // Listeners are added before base.OnEnable and removed in OnDisable, keeping one
            // listener per button while the popup is enabled.
            if (m_missionPaneButton)
            {
                m_missionPaneButton.onClick.AddListener(HandleOnClickedMissionPane);
            }
            if (m_smurfsPaneButton)
            {
                m_smurfsPaneButton.onClick.AddListener(HandleOnClickedSmurfsPane);
            }
            if (m_decorationsPaneButton)
            {
                m_decorationsPaneButton.onClick.AddListener(HandleOnClickedDecorationsPane);
            }

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (m_missionPaneButton)
            {
                m_missionPaneButton.onClick.RemoveListener(HandleOnClickedMissionPane);
            }
            if (m_smurfsPaneButton)
            {
                m_smurfsPaneButton.onClick.RemoveListener(HandleOnClickedSmurfsPane);
            }
            if (m_decorationsPaneButton)
            {
                m_decorationsPaneButton.onClick.RemoveListener(HandleOnClickedDecorationsPane);
            }

            base.OnDisable();
        }

        public void SetupInventoryPopup(MissionPopupData data)
        {
            m_missionPopupData = data;
        }

        void HandleOnClickedMissionPane()
        {
            // Passes m_playEvent as it stands at this click, so subscribers added afterwards are
            // not in the delegate the pane received.
            m_missionPanePopup.PopulateMissionData(m_missionPopupData, m_playEvent);

            m_missionPanePopup.EnableActualPane();
            m_smurfsPanePopup.DisableActualPane();
            m_decorationsPanePopup.DisableActualPane();
        }

        void HandleOnClickedSmurfsPane()
        {
            // Marks the pane as opened so that OnOutroStart saves its unlocked list as seen.
            m_smurfsPaneClicked = true;

            m_smurfsPanePopup.InitPane();

            m_smurfsPanePopup.EnableActualPane();
            m_missionPanePopup.DisableActualPane();
            m_decorationsPanePopup.DisableActualPane();

            m_smurfsPanePopup.CenterOnLastUnlocked();
        }

        void HandleOnClickedDecorationsPane()
        {
            // Marks the decorations pane for the same save-as-seen step in OnOutroStart.
            m_decorationsPaneClicked = true;

            m_decorationsPanePopup.InitPane();

            m_decorationsPanePopup.EnableActualPane();
            m_smurfsPanePopup.DisableActualPane();
            m_missionPanePopup.DisableActualPane();

            m_decorationsPanePopup.CenterOnLastUnlocked();
        }

        //MISSION COMPLETION
        private event Action m_playEvent;

        public void GoToMivilinPaneWhenOpen()
        {
            // Only sets a flag that OnIntroStart reads, so this must be called before the popup's
            // intro starts.
            m_goToInventoryOnIntroEnd = true;
        }
    }
}
