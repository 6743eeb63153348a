/*
 * Extends the shared level editor with the Smurfs fields: game mode, super type, color and bubble
 * count, boss freeze balls, target win rate and boss counter-attacks. Bind hooks handlers onto the
 * dropdowns, input fields, toggles and the two helper components, and Unbind removes the same
 * ones. Each handler writes straight into the editor's own level data from GetLevelData. Load
 * works the other way: it copies a loaded level's fields into that data and into the widgets, then
 * lets the base class finish. Undo and redo calls are forwarded to UndoTimeLord.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsLevelEditor : QuameVio.BubbleShooter.LevelEditor.LevelEditor, IUndo
    {
        public LevelEditorViewModel ViewModel { get; private set; }
        /// <summary>
        /// Read through GetLevelData on every access rather than cached, so it follows whichever
        /// object the base editor currently holds.
        /// </summary>
        public QuameVio.BubbleShooter.ILevelData levelData { get { return this.GetLevelData(); } }
        public bool CanDrawBubbles { get; set; }

        [SerializeField]
        private LevelEditorView m_view;

        [SerializeField]
        private InputField m_targetWinRateUI;
        
        [SerializeField]
        private Dropdown gameModeDropdown;

        [SerializeField]
        private SuperTurningLevelEditor m_superTuning;
        
        [SerializeField]
        private SuperColorPicker m_superColorPicker;
        
        [SerializeField]
        private RectTransform m_npcBubblesPanel;
        
        [SerializeField]
        private Toggle m_bossOptionsTab;

        [SerializeField]
        private RectTransform m_bossOptionsPanel;

        [SerializeField]
        private InputField m_bossFreezeBallsRequired;
        
        [SerializeField]
        private SegmentSeparator m_segmentSeparator;

        [SerializeField]
        private Toggle m_collectablesTab;
        
        [SerializeField]
        private RectTransform m_collectablesPanel;

        [SerializeField]
        SmurfsLevelStats m_levelStats;

        /// <summary>
        /// Only the game mode dropdown and the two helper components are null-checked. The boss,
        /// collectables, tuning and win rate widgets and the segment separator must be assigned, or
        /// this throws. The separator receives the board before Init, and base.Bind runs last.
        /// </summary>
        protected override void Bind()
        {
            if (this.gameModeDropdown == null)
            {
                Debug.LogWarning("SmurfsLevelEditor should have gameModeDropdown assigned in the editor.");
            }
            else
            {
                this.gameModeDropdown.onValueChanged.AddListener(HandleNewGameMode);
            }

            if (this.m_superTuning == null)
            {
                Debug.LogWarning("SmurfsLevelEditor should have m_superTuning assigned in the inspector.");
            }
            else
            {
                this.m_superTuning.QuantityRequiredChanged += this.HandleSuperQuantityChanged;
                this.m_superTuning.SuperTypeChanged += this.HandleSuperTypeChanged;
            }

            if (this.m_superColorPicker == null)
            {
                Debug.LogWarning("SmurfsLevelEditor should have m_superColorPicker assigned in the inspector.");
            }
            else
            {
                this.m_superColorPicker.NewSuperColorPicked += this.HandleNewSuperColor;
            }

            this.m_bossOptionsTab.onValueChanged.AddListener(HandleBossOptionsTabValueChanged);
            this.m_bossFreezeBallsRequired.onEndEdit.AddListener(HandleBossFreezeBallsRequiredEndEdit);
            
            
            this.m_collectablesTab.onValueChanged.AddListener(HandleCollectablesTabValueChanged);
            
            this.m_segmentSeparator.board = this.board;
            this.m_segmentSeparator.Init();
            
            this.tuningPanelTab.onValueChanged.AddListener(HandleTuningTabClicked);

            this.m_targetWinRateUI.onEndEdit.AddListener(OnTargetWinRateUIEditEnd);
            levelData.TargetWinRateChangedEvent += OnTargetWinRateChanged;

            base.Bind();
        }

        /// <summary>
        /// Removes each listener that Bind added. The win rate field goes through Unity's object
        /// truth check, which is also false for a destroyed field.
        /// </summary>
        protected override void Unbind()
        {
            if (this.gameModeDropdown != null)
            {
                this.gameModeDropdown.onValueChanged.RemoveListener(HandleNewGameMode);
            }

            if (this.m_superTuning != null)
            {
                this.m_superTuning.QuantityRequiredChanged -= this.HandleSuperQuantityChanged;
                this.m_superTuning.SuperTypeChanged -= this.HandleSuperTypeChanged;
            }

            if (this.m_superColorPicker != null)
            {
                this.m_superColorPicker.NewSuperColorPicked -= this.HandleNewSuperColor;
            }

            this.m_bossOptionsTab.onValueChanged.RemoveListener(HandleBossOptionsTabValueChanged);
            this.m_bossFreezeBallsRequired.onEndEdit.RemoveListener(HandleBossFreezeBallsRequiredEndEdit);
            
            this.m_collectablesTab.onValueChanged.RemoveListener(HandleCollectablesTabValueChanged);

            this.tuningPanelTab.onValueChanged.RemoveListener(HandleTuningTabClicked);

            if (this.m_targetWinRateUI)
            {
                this.m_targetWinRateUI.onEndEdit.RemoveListener(OnTargetWinRateUIEditEnd);
            }
            levelData.TargetWinRateChangedEvent -= OnTargetWinRateChanged;

            base.Unbind();
        }

        /// <summary>
        /// A parsed number is clamped to 0..100, so 150 becomes 100 and -5 becomes 0. Text that
        /// does not parse leaves the stored rate in place, clamped, and writes it back into the
        /// field, replacing the typed text.
        /// </summary>
        private void OnTargetWinRateUIEditEnd(string text)
        {
            int newValue;
            if (Int32.TryParse(text, out newValue))
                this.levelData.targetWinRate = Mathf.Clamp(newValue, 0, 100);
            else
            {
                this.levelData.targetWinRate = Mathf.Clamp(this.levelData.targetWinRate, 0, 100);
                m_targetWinRateUI.text = this.levelData.targetWinRate.ToString();
            }
        }

        /// <summary>
        /// Shows the rate read from the level data; the event argument is not used.
        /// </summary>
        private void OnTargetWinRateChanged(int newTargetWinRate)
        {
            m_targetWinRateUI.text = this.levelData.targetWinRate.ToString();
        }

        /// <summary>
        /// Text that isn't a whole number within the short range (-32768 to 32767), e.g. 40000 or
        /// 2.5, is ignored. The stored value stays, while the field keeps the typed text.
        /// </summary>
        private void HandleBossFreezeBallsRequiredEndEdit(string inputFieldString)
        {
            short newFreezeBallsRequiredToKill = -1;
            if (short.TryParse(inputFieldString, out newFreezeBallsRequiredToKill))
            {
                ILevelData mivilinLevelData = this.GetLevelData();
                mivilinLevelData.SmurfsData.FreezeBallsRequired = newFreezeBallsRequiredToKill;
            }
        }

        /// <summary>
        /// The view model is created and given to the view before base.Awake runs; drawing is
        /// enabled after it.
        /// </summary>
        public override void Awake()
        {
            this.ViewModel = new LevelEditorViewModel(this);
            this.m_view.ViewModel = this.ViewModel;
            base.Awake();
            this.CanDrawBubbles = true;
        }

        /// <summary>
        /// Applies each toggle's starting state to its panel once, because the listeners only react
        /// to later changes.
        /// </summary>
        protected override void Start()
        {
            HandleBossOptionsTabValueChanged(this.m_bossOptionsTab.isOn);
            HandleCollectablesTabValueChanged(this.m_collectablesTab.isOn);
            
            base.Start();
        }

        private void HandleNpcBubblesTabValueChanged(bool isOn)
        {
            this.m_npcBubblesPanel.gameObject.SetActive(isOn);
        }

        private void HandleBossOptionsTabValueChanged(bool isOn)
        {
            this.m_bossOptionsPanel.gameObject.SetActive(isOn);
        }

        private void HandleCollectablesTabValueChanged(bool isOn)
        {
            this.m_collectablesPanel.gameObject.SetActive(isOn);
        }

        private void HandleTuningTabClicked(bool isOn)
        {
            if (isOn)
            {
            }
        }

        private void HandleSuperTypeChanged(string newSuperType)
        {
            ILevelData mivilinLevelData = GetLevelData();
            mivilinLevelData.SmurfsData.SuperType = newSuperType;
            Debug.Log("Set superType to " + newSuperType);
        }

        private void HandleNewSuperColor(BubbleColorMask newSuperColor)
        {
            ILevelData mivilinLevelData = GetLevelData();
            mivilinLevelData.SmurfsData.SuperColor = newSuperColor.ToString();
            Debug.Log("Set superColor to " + newSuperColor);
        }

        private void HandleSuperQuantityChanged(short bubblesRequiredForSuper)
        {
            ILevelData mivilinLevelData = GetLevelData();
            mivilinLevelData.SmurfsData.SuperBubblesRequired = bubblesRequiredForSuper;
            Debug.Log("Set superBubblesRequired to " + bubblesRequiredForSuper);
        }
        
        /// <summary>
        /// The index is ignored; the mode is parsed case-insensitively from the caption text, so
        /// each option's text must be a GameMode name or Enum.Parse throws. Boss modes show the
        /// segment separator and the other two supported modes hide it. Any other mode is still
        /// stored but logs an error.
        /// </summary>
        private void HandleNewGameMode(int ignored)
        {
            if (this.gameModeDropdown == null)
            {
                Debug.LogWarning("How did HandleNewGameMode even get called?");
                return;
            }

            GameMode newGameMode = (GameMode)Enum.Parse(typeof(GameMode), this.gameModeDropdown.captionText.text, true);
            ILevelData mivilinLevelData = GetLevelData();
            mivilinLevelData.GameMode = newGameMode.ToString();

            switch (newGameMode)
            {
                case GameMode.BossOnly:
                case GameMode.BossWithNpc:
                    this.m_segmentSeparator.isVisible = true;
                    break;
                case GameMode.PopBubbles:
                case GameMode.RescueSmurf:
                    this.m_segmentSeparator.isVisible = false;
                    break;
                default:
                    Debug.LogError("GameMode " + newGameMode + " is not supported.");
                    break;
            }

            Debug.Log("Changed game mode to " + mivilinLevelData.GameMode);
        }

        private void ValidateLevelData(ILevelData mivilinLevelData)
        {
        }

        /// <summary>
        /// Folder and file name are joined as given, so "Levels/" and "level_3" give
        /// "Levels/level_3" and the folder needs its trailing slash. Returns null when the loader
        /// fails.
        /// </summary>
        protected override ILevelData LoadLevelDataFromFile(string fileNameWithoutExt, string resourcesLoadPath)
        {
            ILevelData parsedLevelData;
            string path = resourcesLoadPath + fileNameWithoutExt;
            if (LevelLoader.Instance.TryLoadFromResourcesPath(path, out parsedLevelData))
            {
                return parsedLevelData;
            }

            return null;
        }

        /// <summary>
        /// Copies the incoming level's fields into the editor's own level data, shows them in the
        /// widgets, then passes the incoming data to base.Load.
        /// </summary>
        protected override Boolean Load(ILevelData iLevelData)
        {
            ILevelData mivilinLevelData = this.GetLevelData();
            var parsedLevelData = iLevelData;
            if (parsedLevelData == null)
            {
                Debug.LogError("Error converting levelData to type SmurfsLevelData. levelData is null.");
                return false;
            }

            if (string.IsNullOrEmpty(parsedLevelData.GameMode))
            {
                Debug.LogWarning("LevelData was missing a game mode! Setting to \"PopBubbles\" as default.");
                parsedLevelData.GameMode = GameMode.PopBubbles.ToString();
            }

            // Selects the dropdown option whose text equals the mode name. If none matches, the
            // dropdown keeps its previous selection.
            var loadedGameMode = (GameMode)Enum.Parse(typeof(GameMode), parsedLevelData.GameMode, true);
            for (int optionIdx = 0; optionIdx < this.gameModeDropdown.options.Count; optionIdx++)
            {
                Dropdown.OptionData dropdownOption = this.gameModeDropdown.options[optionIdx];
                if (dropdownOption.text == loadedGameMode.ToString())
                {
                    this.gameModeDropdown.value = optionIdx;
                    break;
                }
            }

            mivilinLevelData.GameMode = loadedGameMode.ToString();

            // Each chained assignment stores the value in the level data and also shows it in the
            // tuning widget.
            this.m_superTuning.superType = mivilinLevelData.SmurfsData.SuperType = parsedLevelData.SmurfsData.SuperType;
            this.m_superTuning.bubblesRequired = mivilinLevelData.SmurfsData.SuperBubblesRequired = parsedLevelData.SmurfsData.SuperBubblesRequired;
            // The color string is copied even when it is not a BubbleColorMask name. The picker
            // changes only for a defined name, and IsDefined compares names case-sensitively.
            mivilinLevelData.SmurfsData.SuperColor = parsedLevelData.SmurfsData.SuperColor;
            if (!string.IsNullOrEmpty(parsedLevelData.SmurfsData.SuperColor) && Enum.IsDefined(typeof(BubbleColorMask), parsedLevelData.SmurfsData.SuperColor))
            {
                this.m_superColorPicker.color = (BubbleColorMask) System.Enum.Parse(typeof(BubbleColorMask), parsedLevelData.SmurfsData.SuperColor);
            }
                
            mivilinLevelData.SmurfsData.FreezeBallsRequired = parsedLevelData.SmurfsData.FreezeBallsRequired;
            this.m_bossFreezeBallsRequired.text = mivilinLevelData.SmurfsData.FreezeBallsRequired.ToString();
              
            // The counter-attack array always ends up with at least 6 slots. A null array becomes
            // six empty slots. A shorter array is grown to 6. All slots are then emptied before the
            // incoming entries are copied in.
            if (mivilinLevelData.SmurfsData.BossCounterAttacks == null)
            {
                // Starting with a new level that doesn't have any boss counter attacks.
                mivilinLevelData.SmurfsData.BossCounterAttacks = new CounterAttackSetting[6];
            }
            else if (mivilinLevelData.SmurfsData.BossCounterAttacks.Length < 6)
            {
                // The game has added more Boss Counter Attacks. Need to re-size the array to accommodate.
                CounterAttackSetting[] oldBossCounters = mivilinLevelData.SmurfsData.BossCounterAttacks;
                mivilinLevelData.SmurfsData.BossCounterAttacks = new CounterAttackSetting[6];
                oldBossCounters.CopyTo(mivilinLevelData.SmurfsData.BossCounterAttacks, 0);
            }

            Array.Clear(mivilinLevelData.SmurfsData.BossCounterAttacks, 0, mivilinLevelData.SmurfsData.BossCounterAttacks.Length);

            if (parsedLevelData.SmurfsData.BossCounterAttacks != null)
            {
                // Entries are copied from index 0, so the incoming array must fit in the target
                // array or CopyTo throws.
                parsedLevelData.SmurfsData.BossCounterAttacks.CopyTo(mivilinLevelData.SmurfsData.BossCounterAttacks, 0);
            }

            return base.Load(iLevelData);
        }

        /// <summary>
        /// A new level starts as PopBubbles with a red super color.
        /// </summary>
        protected override ILevelData InitializeLevelData()
        {
            SmurfsLevelData levelData =  new SmurfsLevelData();
            levelData.GameMode = GameMode.PopBubbles.ToString();
            levelData.SmurfsData.SuperColor = BubbleColorMask.red.ToString();
            return levelData;
        }

        #region IUndo

        public void TakeSnapshot()
        {
            UndoTimeLord.TakeSnapshot();
        }

        public void Undo()
        {
            UndoTimeLord.Undo();
        }

        public void Redo()
        {
            UndoTimeLord.Redo();
        }

        #endregion
    }
}
