/*
 * Connects six counter attack editor widgets to the boss counter attack array of the level held by
 * a level editor component on the same object. When a level loads, the array is created or grown
 * to six slots and each widget displays its own slot. When a widget reports a changed setting, its
 * handler writes that setting into the matching slot. Subscriptions are added in OnEnable and
 * removed in OnDisable, and both rely on the editor that Awake fetches.
 */
using QuameVio.BubbleShooter;

using UnityEngine;

namespace QuameVio.Lannodex
{
    public class CounterAttackPresenter : MonoBehaviour
    {
        /// <summary>
        /// The six fields map in order to array slots 0 through 5.
        /// </summary>
        [SerializeField]
        private CounterAttackPlaceable m_counterAttackPlaceableZero;

        [SerializeField]
        private CounterAttackPlaceable m_counterAttackPlaceableOne;

        [SerializeField]
        private CounterAttackPlaceable m_counterAttackPlaceableTwo;

        [SerializeField]
        private CounterAttackPlaceable m_counterAttackPlaceableThree;

        [SerializeField]
        private CounterAttackPlaceable m_counterAttackPlaceableFour;

        [SerializeField]
        private CounterAttackPlaceable m_counterAttackPlaceableFive;

        SmurfsLevelEditor m_levelEditor;
        /// <summary>
        /// The size the array is created or grown to; the widgets cover exactly this many slots.
        /// </summary>
        const int maxCounterAttacks = 6;

        void Awake()
        {
            m_levelEditor = GetComponent<SmurfsLevelEditor>();
        }

        void OnEnable()
        {
            m_counterAttackPlaceableZero.CounterAttackSettingChanged += HandleCounterAttackZero;
            m_counterAttackPlaceableOne.CounterAttackSettingChanged += HandleCounterAttackOne;
            m_counterAttackPlaceableTwo.CounterAttackSettingChanged += HandleCounterAttackTwo;
            m_counterAttackPlaceableThree.CounterAttackSettingChanged += HandleCounterAttackThree;
            m_counterAttackPlaceableFour.CounterAttackSettingChanged += HandleCounterAttackFour;
            m_counterAttackPlaceableFive.CounterAttackSettingChanged += HandleCounterAttackFive;
            // Widgets are filled only through the load event, so a level loaded while this
            // component is disabled is not shown.
            m_levelEditor.LoadEvent += HandleLoadEvent;
        }

        private void HandleLoadEvent(ILevelData loadingData)
        {
            // Reads the editor's current level data rather than the loadingData argument.
            var levelData = m_levelEditor.levelData;
            if (levelData.SmurfsData.BossCounterAttacks == null)
            {
                levelData.SmurfsData.BossCounterAttacks = new CounterAttackSetting[maxCounterAttacks];
            }
            else if (levelData.SmurfsData.BossCounterAttacks.Length < maxCounterAttacks)
            {
                // A shorter saved array is copied into a new six-slot array: a level with 4
                // entries keeps slots 0 to 3 and gets default values in slots 4 and 5.
                var oldData = levelData.SmurfsData.BossCounterAttacks;
                levelData.SmurfsData.BossCounterAttacks = new CounterAttackSetting[maxCounterAttacks];
                oldData.CopyTo(levelData.SmurfsData.BossCounterAttacks, 0);
            }
            // An array longer than six is left as it is; only its first six slots are shown.
            m_counterAttackPlaceableZero.Display(levelData.SmurfsData.BossCounterAttacks[0]);
            m_counterAttackPlaceableOne.Display(levelData.SmurfsData.BossCounterAttacks[1]);
            m_counterAttackPlaceableTwo.Display(levelData.SmurfsData.BossCounterAttacks[2]);
            m_counterAttackPlaceableThree.Display(levelData.SmurfsData.BossCounterAttacks[3]);
            m_counterAttackPlaceableFour.Display(levelData.SmurfsData.BossCounterAttacks[4]);
            m_counterAttackPlaceableFive.Display(levelData.SmurfsData.BossCounterAttacks[5]);
        }

        void OnDisable()
        {
            m_counterAttackPlaceableZero.CounterAttackSettingChanged -= HandleCounterAttackZero;
            m_counterAttackPlaceableOne.CounterAttackSettingChanged -= HandleCounterAttackOne;
            m_counterAttackPlaceableTwo.CounterAttackSettingChanged -= HandleCounterAttackTwo;
            m_counterAttackPlaceableThree.CounterAttackSettingChanged -= HandleCounterAttackThree;
            m_counterAttackPlaceableFour.CounterAttackSettingChanged -= HandleCounterAttackFour;
            m_counterAttackPlaceableFive.CounterAttackSettingChanged -= HandleCounterAttackFive;
            m_levelEditor.LoadEvent -= HandleLoadEvent;
        }

        private void HandleCounterAttackFive(CounterAttackSetting obj)
        {
            // Each handler passes its own fixed index, so the Five widget writes slot 5.
            SetLevelData(5, obj);
        }

        private void HandleCounterAttackFour(CounterAttackSetting obj)
        {
            SetLevelData(4, obj);
        }

        private void HandleCounterAttackThree(CounterAttackSetting obj)
        {
            SetLevelData(3, obj);
        }

        private void HandleCounterAttackTwo(CounterAttackSetting obj)
        {
            SetLevelData(2, obj);
        }

        private void HandleCounterAttackOne(CounterAttackSetting obj)
        {
            SetLevelData(1, obj);
        }

        private void HandleCounterAttackZero(CounterAttackSetting obj)
        {
            SetLevelData(0, obj);
        }

        void SetLevelData(int index, CounterAttackSetting obj)
        {
            var levelData = m_levelEditor.levelData;
            // Only a missing array is created here; growing a short array is left to
            // HandleLoadEvent.
            if (levelData.SmurfsData.BossCounterAttacks == null)
            {
                levelData.SmurfsData.BossCounterAttacks = new CounterAttackSetting[maxCounterAttacks];
            }
            // Stores the widget's setting straight into the level data the editor holds.
            levelData.SmurfsData.BossCounterAttacks[index] = obj;
        }
    }
}
