/*
 * Lists every gym level file found under Resources as a button in a grid. Clicking a button loads
 * that file through LevelLoader and, if the load succeeds, stores the level configuration before
 * starting the gameplay level. The grid is built each time the intro starts.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;


namespace QuameVio.Lannodex
{
    public class GymLevelsPopup : ClosePopup
    {
        [SerializeField]
        ContentSizeFitter m_contentSizeFitter;

        [SerializeField]
        RectTransform m_gridParent;

        [SerializeField]
        GameObject m_gymItem;

        TextAsset[] m_gymLevels;

        private const string GYMLEVELSPATH = "LevelData/GymLevels";

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            InitPopup();
        }


        void InitPopup()
        {
            // Keeping the array matters because each button's index looks its file up in it when
            // clicked.
            m_gymLevels = Resources.LoadAll<TextAsset>(GYMLEVELSPATH);
            for (int i = 0; i < m_gymLevels.Length; i++)
            {
                GameObject item = GameObject.Instantiate(m_gymItem, Vector3.zero, Quaternion.identity, m_gridParent);
                item.transform.localPosition = Vector3.zero;
                // The copy is needed because the lambda would otherwise capture the shared loop
                // variable. With three levels, every button would then pass 3 and index past the
                // end of the array.
                int tempIndex = i;
                item.GetComponentInChildren<Text>().text = m_gymLevels[i].name;
                item.GetComponentInChildren<Button>().onClick.AddListener(() =>
                {
                    HandleGymButtonClick(tempIndex);
                });

            }

            // Turning the fitter off and on again makes it recalculate, so the grid resizes to fit
            // the new items.
            if (m_contentSizeFitter)
            {
                m_contentSizeFitter.enabled = false;
                m_contentSizeFitter.enabled = true;
            }
        }

        void HandleGymButtonClick(int index)
        {
            ILevelData gymData;
            // The click does nothing if the load fails or returns null data.
            if (LevelLoader.Instance.TryLoad(m_gymLevels[index], out gymData))
            {
                if (gymData != null)
                {
                    // All configuration values are set before PlayLevel so the gameplay scene can
                    // read them when it starts.
                    BaseGameInitializer.SetLevelConfiguration("levelIndex", 65);
                    BaseGameInitializer.SetLevelConfiguration("gymDataKey", gymData);
                    BaseGameInitializer.SetLevelConfiguration("isGymLevel", true);
                    BaseGameInitializer.SetLevelConfiguration("replayLevel", false);
                    BaseGameInitializer.PlayLevel("SmurfsGameplay");
                    Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_GAME);

                }
            }

        }


    }
}
