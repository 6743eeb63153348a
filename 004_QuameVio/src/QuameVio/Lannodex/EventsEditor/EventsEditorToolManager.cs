/*
 * Switches the events editor between its main pane and the minimap events pane, keeping exactly
 * one of them visible. Start hides both, shows the main pane and wires the open and close buttons
 * to OpenPanel, which hides everything before activating the requested pane.
 */
using UnityEngine;
using UnityEngine.UI;
namespace QuameVio.Lannodex.EventsEditor
{
    public class EventsEditorToolManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_mainPane;
        [SerializeField]
        private MinimapEventsPaneManager m_minimapPaneManager;
        [SerializeField]
        private Button m_minimapPaneButton;
        [SerializeField]
        private Button m_minimapPaneCloseButton;

        private enum PaneType
        {
            MainPane,
            MinimapEventsPane
        }


        private void Start()
        {
            Initialize();
        }


        private void Initialize()
        {
            HideAllPanes();

            m_mainPane.SetActive(true);

            // The buttons are optional and checked before use. The main pane and the minimap pane
            // manager are used without checks and must be assigned.
            if (m_minimapPaneButton)
            {
                m_minimapPaneButton.onClick.AddListener(() => { OpenPanel(PaneType.MinimapEventsPane); });
            }

            if (m_minimapPaneCloseButton)
            {
                m_minimapPaneCloseButton.onClick.AddListener(() => { OpenPanel(PaneType.MainPane); });
            }
        }

        private void HideAllPanes()
        {
            m_mainPane.SetActive(false);
            m_minimapPaneManager.gameObject.SetActive(false);
        }

        private void OpenPanel(PaneType paneType)
        {
            HideAllPanes();

            switch (paneType)
            {
                case PaneType.MainPane:
                    {
                        m_mainPane.SetActive(true);
                        break;
                    }
                case PaneType.MinimapEventsPane:
                    {
                        // The pane is activated before InitializeData runs, so its data is
                        // reloaded every time the pane opens.
                        m_minimapPaneManager.gameObject.SetActive(true);
                        m_minimapPaneManager.InitializeData();
                        break;
                    }
            }
        }

    }
}
