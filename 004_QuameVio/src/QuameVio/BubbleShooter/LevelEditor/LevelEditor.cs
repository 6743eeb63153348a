/*
 * Runs a Unity level-editing scene. Awake caches the scene's paintable tools and gets the level
 * data from the subclass's InitializeLevelData. It then spawns the board and its grid drawer under
 * boardPlacement and wires buttons, input fields and data events in Bind. Start applies default
 * settings, then reloads the path remembered in PlayerPrefs if there is one. Level state is split
 * between levelData (bubble count, starting bubbles, color weights, randomizers) and the board's
 * bubbles: Save copies the board into levelData before handing it to LevelLoader, and Load pushes
 * loaded bubbles back through a BoardMemento. colorWeightPair indexes the ColorWeightPair objects
 * of levelData.colorWeights by color and is rebuilt from that array in Awake,
 * SetDefaultLevelSettings and Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Bubbles;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static QuameVio.BubbleShooter.BubbleColorMaskExtensions;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Abstract base for an editor scene. A subclass must supply InitializeLevelData and may
	/// override the load hooks, Bind/Unbind, Redraw, Randomize, Test and TestLevel.
	/// </summary>
	public abstract class LevelEditor : MonoBehaviour, ILevelEditor
	{
		public event Action<ILevelData> LoadEvent;
		public event Action SaveEvent;
		public event Action<IPaintable> ActivePaint1Changed;
		public event Action<IPaintable> ActivePaint2Changed;

		/// <summary>
		/// Setting the name also sets levelIndex from the second underscore-separated token, which
		/// is one-based in the name and zero-based in the property. For example, "level_7" gives
		/// levelIndex 6, "level" or an empty string gives 0, and "level_x" gives -1 because a
		/// failed int.TryParse writes 0. The value must not be null, since Split is called on it.
		/// </summary>
		public string fileNameWithoutExt
		{
			get { return m_fileNameWithoutExt; }
			protected set
			{
				m_fileNameWithoutExt = value;
				var tokens = m_fileNameWithoutExt.Split('_');
				int i = 1;
				if (tokens.Length >= 2)
				{
					int.TryParse(tokens[1], out i);
				}
				levelIndex = i - 1;
			}
		}

		/// <summary>
		/// Written only through the fileNameWithoutExt setter.
		/// </summary>
		public int levelIndex { get; private set; }

		[SerializeField] private Board boardPrefab;
		[SerializeField] private Transform boardPlacement;

		public IBubbleDatabase bubbleDatabase { get { return m_bubbleDatabase; } }

		/// <summary>
		/// FormerlySerializedAs keeps scene values saved under the old field name; bubbleDatabase
		/// exposes this field through its interface.
		/// </summary>
		[FormerlySerializedAs("bubbleDatabase")]
		public BubbleDatabase m_bubbleDatabase;
		public LevelEditorIconDatabase iconDatabase;

		public IBoard board { get; private set; }

		public BoardGridDrawer boardGridDrawer { get; set; }

		[SerializeField]
		private BoardGridDrawer boardGridDrawerPrefab;

		[SerializeField] protected Camera m_backgroundCamera;
		/// <summary>
		/// Scene that TestLevel asks BaseGameInitializer.PlayLevel to open.
		/// </summary>
		public string gameplaySceneName = "SmurfsGameplay";
		public Button saveButton;
		public Button saveAsButton;
		public Button loadButton;
		public Button newButton;
		public Button clearButton;
		public Button topButton;
		public Button bottomButton;
		public Button randomizeButton;
		public Button redrawButton;
		public Button trimButton;
		public Button playButton;
		public InkSlots inkSlots;
		public Text versionLabel;
		public Text levelName;
		public InputField blueWeightInputField;
		public InputField greenWeightInputField;
		public InputField redWeightInputField;
		public InputField yellowWeightInputField;
		public InputField purpleWeightInputField;
		public InputField tealWeightInputField;
		public StartingBubbleButton[] startingBubbleButtons;
		public BubbleCounter bubbleCounterUI;
	

		public Toggle obstaclesPanelTab;
		public Toggle randomsPanelTab;
		public Toggle tuningPanelTab;
		public RectTransform obstaclesPanel;
		public RectTransform randomsPanel;
		public RectTransform tuningPanel;
		/// <summary>
		/// Maps each single color to its ColorWeightPair in levelData.colorWeights. Because the
		/// entries are shared objects, setting a weight here also changes levelData. Load and the
		/// input-field text depend on all six colors being present as keys.
		/// </summary>
		private Dictionary<BubbleColorMask, ColorWeightPair> colorWeightPair;

		/// <summary>
		/// Created once in Awake and never replaced; Load copies loaded values into this object
		/// field by field instead.
		/// </summary>
		private ILevelData levelData;

		/// <summary>
		/// Built in Awake over the board and the bubble database; Load resets it after replacing
		/// the board contents.
		/// </summary>
		protected BoardTimeLord UndoTimeLord { get; private set; }

	
		/// <summary>
		/// Raises ActivePaint1Changed only when the reference actually changes, so re-clicking the
		/// same tool is silent.
		/// </summary>
		public IPaintable activePaint1
		{
			get { return m_activePaint1; }
			set
			{
				if (m_activePaint1 == value)
					return;

				m_activePaint1 = value;
				if (this.ActivePaint1Changed != null)
					this.ActivePaint1Changed(m_activePaint1);
			}
		}

		/// <summary>
		/// Same change-only notification as activePaint1, but the new value is stored before the
		/// comparison with the old one.
		/// </summary>
		public IPaintable activePaint2
		{
			get { return m_activePaint2; }
			set
			{
				var oldValue = m_activePaint2;

				m_activePaint2 = value;
				if (oldValue != m_activePaint2 && this.ActivePaint2Changed != null)
					this.ActivePaint2Changed(m_activePaint2);
			}
		}

		private IPaintable m_activePaint1;

		private IPaintable m_activePaint2;

		protected string m_fileNameWithoutExt;

		private BasePaintable[] m_paintables;
		private RandomBubblePaintable[] m_randomPaintables;
		private string m_lastLoadedLevelPath;

		/// <summary>
		/// Lazy caches. Awake fills both eagerly, so these getters only search the scene if read
		/// before Awake has run.
		/// </summary>
		public BasePaintable[] paintables
		{
			get
			{
				if (m_paintables == null)
					CachePaintables ();

				return m_paintables;
			}
		}

		public RandomBubblePaintable[] randomPaintables
		{
			get
			{
				if (m_randomPaintables == null)
					CacheRandomPaintables ();

				return m_randomPaintables;
			}
		}

		/// <summary>
		/// Finds the first GameObject carrying a RandomBubblePaintable and collects that object's
		/// parent's direct children that carry one too, in sibling order. Random paintables placed
		/// under any other parent are not collected. When none is found, an error is logged and an
		/// empty array is cached, so the getter does not search again. Awake pairs the result with
		/// levelData.colorRandomizers by index, so sibling order decides which randomizer each
		/// paintable edits.
		/// </summary>
		private void CacheRandomPaintables ()
		{
			// FindObjectsOfType returns only active objects, so paintables on inactive GameObjects
			// are not found here.
			var gameObjects = FindObjectsOfType<GameObject> ();
			var randomPaintablesList = new List<RandomBubblePaintable> ();

			RandomBubblePaintable root = null;
			foreach (var go in gameObjects)
			{
				var pm = go.GetComponent<RandomBubblePaintable> ();
				if (pm != null)
				{
					root = pm;
					break;
				}
			}

			if (!root)
			{
				Debug.LogError ("Can't find RandomBubblePaintable");
				m_randomPaintables = randomPaintablesList.ToArray ();
				return;
			}

			foreach (Transform child in root.transform.parent)
			{
				var paintable = child.GetComponent<RandomBubblePaintable>();
				if (paintable != null)
				{
					randomPaintablesList.Add (paintable);
				}
			}

			m_randomPaintables = randomPaintablesList.ToArray ();
		}

		/// <summary>
		/// Collects one BasePaintable per active GameObject, since GetComponent returns the first
		/// match; Bind subscribes to the click events of every collected paintable.
		/// </summary>
		private void CachePaintables ()
		{
			var gameObjects = FindObjectsOfType<GameObject> ();
			var paintablesList = new List<BasePaintable> ();

			foreach (var go in gameObjects)
			{
				var pm = go.GetComponent<BasePaintable> ();
				if (pm != null)
				{
					paintablesList.Add (pm);
				}
			}

			m_paintables = paintablesList.ToArray ();
		}

		/// <summary>
		/// Persisted in PlayerPrefs under "lastLoadedLevelKey" so that Start can reopen it in a
		/// later session. The getter rereads the preference only while the cached value is null or
		/// empty, and returns null if the key was never set.
		/// </summary>
		protected string LastLoadedLevelPath
		{
			get
			{
				if (string.IsNullOrEmpty (m_lastLoadedLevelPath))
				{
					m_lastLoadedLevelPath = PlayerPrefs.GetString ("lastLoadedLevelKey", null);
				}
				return m_lastLoadedLevelPath;
			}

			set
			{
				m_lastLoadedLevelPath = value;
				PlayerPrefs.SetString ("lastLoadedLevelKey", m_lastLoadedLevelPath);
			}
		}

		/// <summary>
		/// Deletes any existing file at filePath, then copies the board into levelData. The row
		/// count spans first to last occupied row inclusive, so rows 2 through 9 give 8. Bubbles
		/// come from a board memento and weights from colorWeightPair. The name is set (which
		/// updates levelIndex) before writing, then the path is remembered and SaveEvent is raised.
		/// It returns true whenever no exception escapes.
		/// </summary>
		protected bool Save (string filePath)
		{
			if (File.Exists (filePath))
			{
				File.Delete (filePath);
			}

			levelData.rowCount = board.lastOccupiedRow - board.firstOccupiedRow + 1;
			levelData.bubbles = board.CreateMemento().Bubbles;
			// Weights are taken in dictionary enumeration order, not the previous array order.
			levelData.colorWeights = colorWeightPair.Values.ToArray ();
			fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);

			SaveLevelDataToFile (filePath);

			LastLoadedLevelPath = filePath;

			RaiseSaveEvent ();

			return true;
		}

		private void SaveLevelDataToFile (string filePath)
		{
			var lData = GetLevelData ();
			LevelLoader.Instance.Save (filePath, lData);
		}

		/// <summary>
		/// The two paths are joined with no separator, so resourcesLoadPath must end with one; for
		/// example "Levels/" + "level_3". Returns null when LevelLoader cannot load the level.
		/// </summary>
		protected virtual ILevelData LoadLevelDataFromFile(string fileNameWithoutExt, string resourcesLoadPath)
		{
			var filepath = resourcesLoadPath + fileNameWithoutExt;
			ILevelData data;
			if (LevelLoader.Instance.TryLoadFromResourcesPath(filepath, out data))
			{
				return data;
			}

			return null;
		}

		/// <summary>
		/// Reads from an absolute file path and returns null on failure; used by the public
		/// Load(string).
		/// </summary>
		protected virtual ILevelData LoadLevelDataFromPath(string filePath)
		{
			ILevelData data;
			if (LevelLoader.Instance.TryLoadFromAbsolutePath(filePath, out data))
			{
				return data;
			}

			return null;
		}

		/// <summary>
		/// Reads the file, then applies it through the protected Load. Only on success are the
		/// name, remembered path and label updated and LoadEvent raised; the event receives the
		/// loaded object, not the editor's own levelData. A read failure logs a warning and leaves
		/// editor state unchanged.
		/// </summary>
		public void Load(string filePath)
		{
			LogIt.Log("Attempting to load " + filePath);

			// Computed up front but assigned only after a successful apply, so a failed load keeps
			// the current levelIndex.
			var fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
			var levelDataToLoad = LoadLevelDataFromPath(filePath);

			if (levelDataToLoad == null)
			{
				Debug.LogWarning("LevelEditor got a null " + levelDataToLoad);
				return;
			}

			if (this.Load(levelDataToLoad))
			{
				this.fileNameWithoutExt = fileNameWithoutExt;
				LastLoadedLevelPath = filePath;
				this.levelName.text = fileNameWithoutExt;

				Debug.Log("Successfully loaded level " + fileNameWithoutExt + " Announcing.");
				if (LoadEvent != null)
				{
					this.LoadEvent(levelDataToLoad);
				}

			}
			else
			{
				Debug.LogError("Failed to load levelData " + levelDataToLoad.GetType());
			}
		}

		/// <summary>
		/// Copies the loaded values into the existing levelData rather than swapping objects, which
		/// keeps the startingBubbles.Changed and BubbleCountChangedEvent subscriptions made in Bind
		/// attached. Arrays and lists are copied index by index up to the shorter length. The board
		/// is then cleared and refilled from a memento, and the weight fields are refreshed. Past
		/// the null check it returns true.
		/// </summary>
		protected virtual bool Load(ILevelData levelDataToLoad)
		{
			if (levelDataToLoad == null)
			{
				Debug.LogWarning("Cannot read level data.");
				return false;
			}

			levelData.bubbleCount = levelDataToLoad.bubbleCount;
			this.levelData.targetWinRate = levelDataToLoad.targetWinRate;

			if (levelDataToLoad.startingBubbles != null)
			{
				// Slots beyond the shorter of the two lists keep their current colors.
				for (int i = 0; i < levelData.startingBubbles.Count && i < levelDataToLoad.startingBubbles.Count; i++)
				{
					levelData.startingBubbles[i] = levelDataToLoad.startingBubbles[i];
				}
			}

			// Validation leaves both weight arrays with one entry per single color. Copying color
			// together with weight keeps each pair intact even if the two arrays list the colors
			// in different orders.
			ValidateAllColorsAreInColorWeights(levelData);
			ValidateAllColorsAreInColorWeights(levelDataToLoad);

			if (levelDataToLoad.colorWeights != null)
			{
				for (int i = 0; i < levelData.colorWeights.Length && i < levelDataToLoad.colorWeights.Length; i++)
				{
					levelData.colorWeights[i].color = levelDataToLoad.colorWeights[i].color;
					levelData.colorWeights[i].weight = levelDataToLoad.colorWeights[i].weight;
				}

				// Dictionary.Add throws on a repeated key; the validation above leaves at most one
				// entry per color.
				this.colorWeightPair = new Dictionary<BubbleColorMask, ColorWeightPair>();
				foreach (var colorWeight in levelData.colorWeights)
				{
					this.colorWeightPair.Add(colorWeight.color, colorWeight);
				}
			}


			// Keyed by randomType and filled with levelData's own randomizer objects, so the board
			// refers to the editor's randomizers. Two loaded randomizers with the same randomType
			// make Add throw. If the file has no randomizers, the memento gets an empty
			// dictionary.
			var colorRandomizations = new Dictionary<RandomType, ColorRandomizer>();
			if (levelDataToLoad.colorRandomizers != null)
			{
				// load new ones
				for (int i = 0; i < levelData.colorRandomizers.Length && i < levelDataToLoad.colorRandomizers.Length; i++)
				{
					levelData.colorRandomizers[i].randomType = levelDataToLoad.colorRandomizers[i].randomType;
					levelData.colorRandomizers[i].randomMethod = levelDataToLoad.colorRandomizers[i].randomMethod;
					levelData.colorRandomizers[i].blueRandomWeight = levelDataToLoad.colorRandomizers[i].blueRandomWeight;
					levelData.colorRandomizers[i].redRandomWeight = levelDataToLoad.colorRandomizers[i].redRandomWeight;
					levelData.colorRandomizers[i].greenRandomWeight = levelDataToLoad.colorRandomizers[i].greenRandomWeight;
					levelData.colorRandomizers[i].yellowRandomWeight = levelDataToLoad.colorRandomizers[i].yellowRandomWeight;
					levelData.colorRandomizers[i].purpleRandomWeight = levelDataToLoad.colorRandomizers[i].purpleRandomWeight;
					levelData.colorRandomizers[i].tealRandomWeight = levelDataToLoad.colorRandomizers[i].tealRandomWeight;
					colorRandomizations.Add(levelData.colorRandomizers[i].randomType, levelData.colorRandomizers[i]);
				}
			}

			Debug.Log("Clearing existing board.");
			board.ClearAndDestroyBubbles();

			var memento = new BoardMemento();
			memento.Bubbles = levelDataToLoad.bubbles;
			memento.ColorRandomizers = colorRandomizations;

			board.LoadMemento(memento, bubbleDatabase);

			// The dictionary indexer throws if a color is missing; validation adds any of the six
			// colors that are absent, with weight 0.
			blueWeightInputField.text = colorWeightPair[BubbleColorMask.blue].weight.ToString();
			greenWeightInputField.text = colorWeightPair[BubbleColorMask.green].weight.ToString();
			redWeightInputField.text = colorWeightPair[BubbleColorMask.red].weight.ToString();
			yellowWeightInputField.text = colorWeightPair[BubbleColorMask.yellow].weight.ToString();
			purpleWeightInputField.text = colorWeightPair[BubbleColorMask.purple].weight.ToString();
			tealWeightInputField.text = colorWeightPair[BubbleColorMask.teal].weight.ToString();

			UndoTimeLord.Reset();

			return true;
		}

		/// <summary>
		/// Resets levelData to defaults. Every color weight becomes 1 and the first 50 starting
		/// bubbles become colorless, which requires at least 50 slots. Each randomizer gets method
		/// "each", with blue, red, green and yellow at 1 and purple and teal at 0. The bubble count
		/// becomes 30 and the target win rate 50. Randomizer types and the board are left
		/// untouched.
		/// </summary>
		protected void SetDefaultLevelSettings()
		{
			ValidateAllColorsAreInColorWeights(this.levelData);

			// Rebuilt here because validation has just replaced colorWeights with new objects.
			this.colorWeightPair = new Dictionary<BubbleColorMask, ColorWeightPair>();
			foreach (var colorWeight in levelData.colorWeights)
			{
				colorWeight.weight = 1f;
				this.colorWeightPair.Add(colorWeight.color, colorWeight);
			}

			for (var i = 0; i < 50; i++)
			{
				levelData.startingBubbles[i] = BubbleColorMask.colorless;
			}

			for (int i = 0; i < levelData.colorRandomizers.Length; i++)
			{
				levelData.colorRandomizers[i].randomMethod = RandomMethod.each;
				levelData.colorRandomizers[i].blueRandomWeight = 1f;
				levelData.colorRandomizers[i].redRandomWeight = 1f;
				levelData.colorRandomizers[i].greenRandomWeight = 1f;
				levelData.colorRandomizers[i].yellowRandomWeight = 1f;
				levelData.colorRandomizers[i].purpleRandomWeight = 0f;
				levelData.colorRandomizers[i].tealRandomWeight = 0f;
			}

			levelData.bubbleCount = 30;
			levelData.targetWinRate = 50;
		}

		/// <summary>
		/// Rewrites lData.colorWeights to hold one entry per single color. For a repeated color the
		/// later weight wins and an error is logged. Any of the six colors that is missing is added
		/// with weight 0, and keys that fail IsSingleColor are dropped. For example, [blue 2, blue
		/// 3, red 1] becomes blue 3, red 1, and green, purple, teal and yellow at 0. The result is
		/// a new array of new ColorWeightPair objects, so earlier entries are no longer referenced
		/// by lData.
		/// </summary>
		private void ValidateAllColorsAreInColorWeights(ILevelData lData)
		{
			//something is not right at this point
			if (lData == null || lData.colorWeights == null)
			{
				LogIt.Error(this, "null colorWeights");
				return;
			}

			Dictionary<BubbleColorMask, float> colorsAndWeights = new Dictionary<BubbleColorMask, float>();
			foreach (var oldWeightPair in lData.colorWeights)
			{
				if (colorsAndWeights.ContainsKey(oldWeightPair.color))
				{
					var msg = "Double colorweight for color " + oldWeightPair.color + ". Ignoring value " +
						colorsAndWeights[oldWeightPair.color] + " and using " + oldWeightPair.weight + " instead.";
					LogIt.Error(this, msg);
				}
				colorsAndWeights[oldWeightPair.color] = oldWeightPair.weight;
			}

			//validate each color is used
			if (!colorsAndWeights.ContainsKey(BubbleColorMask.blue))
			{
				LogIt.Error(this, "How did we miss blue?");
				colorsAndWeights[BubbleColorMask.blue] = 0;
			}
			if (!colorsAndWeights.ContainsKey(BubbleColorMask.green))
			{
				LogIt.Error(this, "How did we miss green?");
				colorsAndWeights[BubbleColorMask.green] = 0;
			}
			if (!colorsAndWeights.ContainsKey(BubbleColorMask.purple))
			{
				LogIt.Error(this, "How did we miss purple?");
				colorsAndWeights[BubbleColorMask.purple] = 0;
			}
			if (!colorsAndWeights.ContainsKey(BubbleColorMask.red))
			{
				LogIt.Error(this, "How did we miss red?");
				colorsAndWeights[BubbleColorMask.red] = 0;
			}
			if (!colorsAndWeights.ContainsKey(BubbleColorMask.teal))
			{
				LogIt.Error(this, "How did we miss teal?");
				colorsAndWeights[BubbleColorMask.teal] = 0;
			}
			if (!colorsAndWeights.ContainsKey(BubbleColorMask.yellow))
			{
				LogIt.Error(this, "How did we miss yellow?");
				colorsAndWeights[BubbleColorMask.yellow] = 0;
			}

			// see if any key in the Dictionary is bad
			var badKeys = new HashSet<BubbleColorMask>();
			// Removal happens in a second loop because changing a Dictionary while enumerating it
			// throws InvalidOperationException.
			foreach (var colorAndWeight in colorsAndWeights.Keys)
			{
				if (!colorAndWeight.IsSingleColor())
				{
					LogIt.Error(this, "Somehow colorsAndWeights had key " + colorAndWeight + ". Removing it.");
					badKeys.Add(colorAndWeight);
				}
			}
			foreach (var badKey in badKeys)
			{
				colorsAndWeights.Remove(badKey);
			}

			// now validate we have 6 colors
			if (colorsAndWeights.Count != 6)
			{
				LogIt.Error(this, "We only support 6 colors. Something is wrong.");
			}


			// now rebuild ILevelData.colorWeights
			var colorWeights = new ColorWeightPair[colorsAndWeights.Count];
			int cnt = 0;

			foreach (var colorAndWeight in colorsAndWeights)
			{
				colorWeights[cnt++] = new ColorWeightPair(colorAndWeight.Key, colorAndWeight.Value);
			}

			lData.colorWeights = colorWeights;
		}

		/// <summary>
		/// Flags a test run and passes LastLoadedLevelPath rather than the in-memory levelData
		/// before opening the gameplay scene; Test saves first for that reason.
		/// </summary>
		protected virtual void TestLevel()
		{
			BaseGameInitializer.SetLevelConfiguration("isTesting", true);
			BaseGameInitializer.SetLevelConfiguration("levelAbsoluteFilepathKey", LastLoadedLevelPath);
			BaseGameInitializer.SetLevelConfiguration("replayLevel", false);
			BaseGameInitializer.PlayLevel(gameplaySceneName);
		}

		/// <summary>
		/// The new size values are ignored; row numbers are respawned after waiting one frame.
		/// </summary>
		protected virtual void UpdateBoardSize (int x, int y)
		{
			StartCoroutine (UpdateBoardSizeAfterAFrame ());
		}

		private System.Collections.IEnumerator UpdateBoardSizeAfterAFrame ()
		{
			// yield return null resumes the coroutine on the next frame.
			yield return null;

			this.board.ClearRowNumbers ();
			this.board.SpawnRowNumbers ();
		}

		/// <summary>
		/// Order matters here. Paintables are cached before Bind subscribes to them, and levelData
		/// exists before the board setup and Bind read it. The board is created before UndoTimeLord
		/// and the grid drawer, which both reference it. colorWeightPair is built from the
		/// colorWeights array present at this point.
		/// </summary>
		public virtual void Awake()
		{
			CachePaintables();
			CacheRandomPaintables();

			this.levelData = InitializeLevelData();

			this.board = Instantiate(boardPrefab);
			// Parenting this way keeps the world position, so the local position is zeroed
			// afterwards to sit exactly on boardPlacement.
			board.Transform.parent = boardPlacement;
			board.Transform.localPosition = Vector3.zero;
			board.Init();

			UndoTimeLord = new BoardTimeLord(board, bubbleDatabase);

			this.boardGridDrawer = Instantiate(boardGridDrawerPrefab);
			boardGridDrawer.transform.parent = boardPlacement;
			boardGridDrawer.transform.localPosition = Vector3.zero;
			this.boardGridDrawer.board = this.board;
			this.boardGridDrawer.Init();

			// Pairs randomizers and random paintables by index, up to the shorter of the two.
			for (int i = 0; i < levelData.colorRandomizers.Length && i < this.randomPaintables.Length; i++)
			{
				this.randomPaintables[i].Init(levelData.colorRandomizers[i]);
			}

			versionLabel.text = this.levelData.version;

			this.Bind();

			this.colorWeightPair = new Dictionary<BubbleColorMask, ColorWeightPair>();
			foreach (var colorWeight in levelData.colorWeights)
			{
				this.colorWeightPair.Add(colorWeight.color, colorWeight);
			}

			return;
		}

		protected abstract ILevelData InitializeLevelData();

		/// <summary>
		/// Defaults are applied first, so a remembered level overwrites them and a fresh session
		/// keeps them. The panels are then synced to their tabs' current state, because
		/// onValueChanged fires only on later changes.
		/// </summary>
		protected virtual void Start()
		{
			SetDefaultLevelSettings();

			if (!string.IsNullOrEmpty(this.LastLoadedLevelPath))
			{
				this.Load(this.LastLoadedLevelPath);
			}

			Bottom();

			OnObstacleTabValueChanged(this.obstaclesPanelTab.isOn);
			OnRandomsTabValueChanged(this.randomsPanelTab.isOn);
			OnTuningTabValueChanged(this.tuningPanelTab.isOn);
		}


		/// <summary>
		/// Returns the live object, so changes made by callers affect what Save writes.
		/// </summary>
		protected ILevelData GetLevelData()
		{
			return this.levelData;
		}

		private void RaiseSaveEvent()
		{
			this.levelName.text = this.fileNameWithoutExt;
			if (this.SaveEvent != null)
			{
				this.SaveEvent();
			}
		}

		/// <summary>
		/// Every subscription here is mirrored in Unbind, and the two lists must be changed
		/// together. Paint events attach only to the paintables cached at this point. Weight-change
		/// handlers are picked by color, so entries with other colors get none. Data-to-UI updates
		/// come from levelData events and UI-to-data updates from the button, counter and
		/// input-field listeners.
		/// </summary>
		protected virtual void Bind()
		{
			this.saveButton.onClick.AddListener(this.OnSaveButtonClicked);
			this.saveAsButton.onClick.AddListener(this.OnSaveAsButtonClicked);
			this.loadButton.onClick.AddListener(this.OnLoadButtonClicked);
			this.newButton.onClick.AddListener(OnNewButtonClicked);
			this.clearButton.onClick.AddListener(OnClearButtonClicked);
			this.topButton.onClick.AddListener(OnTopButtonClicked);
			this.bottomButton.onClick.AddListener(OnBottomButtonClicked);
			this.randomizeButton.onClick.AddListener(OnRandomizeButtonClicked);
			this.redrawButton.onClick.AddListener(OnRedrawButtonClicked);
			this.trimButton.onClick.AddListener(OnTrimButtonClicked);
			this.playButton.onClick.AddListener(OnPlayButtonClicked);

			foreach (var it in this.paintables)
			{
				it.LeftClickEvent += this.OnBasePaintableLeftClick;
				it.RightClickEvent += this.OnBasePaintableRightClick;
			}

			this.blueWeightInputField.onEndEdit.AddListener(this.OnBlueWeightInputWeightEditEnd);
			this.greenWeightInputField.onEndEdit.AddListener(this.OnGreenWeightInputWeightEditEnd);
			this.redWeightInputField.onEndEdit.AddListener(this.OnRedWeightInputWeightEditEnd);
			this.yellowWeightInputField.onEndEdit.AddListener(this.OnYellowWeightInputWeightEditEnd);
			this.purpleWeightInputField.onEndEdit.AddListener(this.OnPurpleWeightInputWeightEditEnd);
			this.tealWeightInputField.onEndEdit.AddListener(this.OnTealWeightInputWeightEditEnd);
			foreach (var startingBubbleButton in this.startingBubbleButtons)
			{
				if (startingBubbleButton)
				{
					startingBubbleButton.ColorChangedEvent += this.OnStartingBubbleButtonChanged;
				}
			}

			this.bubbleCounterUI.ValueChanged += this.OnBubbleCounterGUIChanged;

			foreach (var colorWeight in this.levelData.colorWeights)
			{
				if (colorWeight.color == BubbleColorMask.blue)
				{
					colorWeight.WeightChangedEvent += this.OnBlueWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.green)
				{
					colorWeight.WeightChangedEvent += this.OnGreenWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.red)
				{
					colorWeight.WeightChangedEvent += this.OnRedWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.yellow)
				{
					colorWeight.WeightChangedEvent += this.OnYellowWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.purple)
				{
					colorWeight.WeightChangedEvent += this.OnPurpleWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.teal)
				{
					colorWeight.WeightChangedEvent += this.OnTealWeightChanged;
				}

			}
			this.levelData.startingBubbles.Changed += OnStartingBubbleChanged;
			this.levelData.BubbleCountChangedEvent += OnBubbleCountChanged;

			this.obstaclesPanelTab.onValueChanged.AddListener(OnObstacleTabValueChanged);
			this.randomsPanelTab.onValueChanged.AddListener(OnRandomsTabValueChanged);
			this.tuningPanelTab.onValueChanged.AddListener(OnTuningTabValueChanged);

			this.board.BoardSizeChanged += UpdateBoardSize;
		}

		/// <summary>
		/// Removes what Bind added. Destroyed paintables are skipped, since Unity's overloaded ==
		/// makes a destroyed component compare equal to null.
		/// </summary>
		protected virtual void Unbind()
		{
			this.saveButton.onClick.RemoveListener(this.OnSaveButtonClicked);
			this.saveAsButton.onClick.RemoveListener(this.OnSaveAsButtonClicked);
			this.loadButton.onClick.RemoveListener(this.OnLoadButtonClicked);
			this.newButton.onClick.RemoveListener(OnNewButtonClicked);
			this.clearButton.onClick.RemoveListener(OnClearButtonClicked);
			this.topButton.onClick.RemoveListener(OnTopButtonClicked);
			this.bottomButton.onClick.RemoveListener(OnBottomButtonClicked);
			this.randomizeButton.onClick.RemoveListener(OnRandomizeButtonClicked);
			this.redrawButton.onClick.RemoveListener(OnRedrawButtonClicked);
			this.trimButton.onClick.RemoveListener(OnTrimButtonClicked);
			this.playButton.onClick.RemoveListener(OnPlayButtonClicked);

			foreach (var it in this.paintables)
			{
				if (it == null) continue;
				it.LeftClickEvent -= this.OnBasePaintableLeftClick;
				it.RightClickEvent -= this.OnBasePaintableRightClick;
			}

			this.blueWeightInputField.onEndEdit.RemoveListener(this.OnBlueWeightInputWeightEditEnd);
			this.greenWeightInputField.onEndEdit.RemoveListener(this.OnGreenWeightInputWeightEditEnd);
			this.redWeightInputField.onEndEdit.RemoveListener(this.OnRedWeightInputWeightEditEnd);
			this.yellowWeightInputField.onEndEdit.RemoveListener(this.OnYellowWeightInputWeightEditEnd);
			this.purpleWeightInputField.onEndEdit.RemoveListener(this.OnPurpleWeightInputWeightEditEnd);
			this.tealWeightInputField.onEndEdit.RemoveListener(this.OnTealWeightInputWeightEditEnd);
			foreach (var startingBubbleButton in this.startingBubbleButtons)
			{
				if (startingBubbleButton)
				{
					startingBubbleButton.ColorChangedEvent -= this.OnStartingBubbleButtonChanged;
				}
			}

			this.bubbleCounterUI.ValueChanged -= this.OnBubbleCounterGUIChanged;

			foreach (var colorWeight in this.levelData.colorWeights)
			{
				if (colorWeight.color == BubbleColorMask.blue)
				{
					colorWeight.WeightChangedEvent -= this.OnBlueWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.green)
				{
					colorWeight.WeightChangedEvent -= this.OnGreenWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.red)
				{
					colorWeight.WeightChangedEvent -= this.OnRedWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.yellow)
				{
					colorWeight.WeightChangedEvent -= this.OnYellowWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.purple)
				{
					colorWeight.WeightChangedEvent -= this.OnPurpleWeightChanged;
				}
				else if (colorWeight.color == BubbleColorMask.teal)
				{
					colorWeight.WeightChangedEvent -= this.OnTealWeightChanged;
				}
			}
			this.levelData.startingBubbles.Changed -= OnStartingBubbleChanged;
			this.levelData.BubbleCountChangedEvent -= OnBubbleCountChanged;

			this.obstaclesPanelTab.onValueChanged.RemoveListener(OnObstacleTabValueChanged);
			this.randomsPanelTab.onValueChanged.RemoveListener(OnRandomsTabValueChanged);
			this.tuningPanelTab.onValueChanged.RemoveListener(OnTuningTabValueChanged);

			this.board.BoardSizeChanged -= UpdateBoardSize;
		}

		private void OnBasePaintableLeftClick(BasePaintable paintable)
		{
			this.activePaint1 = paintable;
		}

		private void OnBasePaintableRightClick(BasePaintable paintable)
		{
			this.activePaint2 = paintable;
		}

		/// <summary>
		/// Detaches all listeners when the editor object is destroyed.
		/// </summary>
		protected virtual void OnDestroy()
		{
			this.Unbind();
		}

		public bool SaveAs()
		{
			return false;
		}

		/// <summary>
		/// Trims empty rows and scrolls to the bottom before writing. With a file name set, it
		/// writes to LastLoadedLevelPath; with none, it returns SaveAs's result. Test plays only
		/// when this returns true.
		/// </summary>
		public bool Save()
		{
			this.Trim();
			this.Bottom();

			if (string.IsNullOrEmpty(this.fileNameWithoutExt))
			{
				return this.SaveAs();
			}
			else
			{
				return this.Save(this.LastLoadedLevelPath);
			}
		}

		/// <summary>
		/// Sets an absolute y of board.maxY, keeping x and z.
		/// </summary>
		public void Top()
		{
			var newPosition = board.bubbleContainer.position;
			newPosition.y = board.maxY;
			board.bubbleContainer.position = newPosition;
		}

		/// <summary>
		/// Relative move: the board's scroll amount is added to the current position rather than
		/// replacing it.
		/// </summary>
		public void Bottom()
		{
			board.bubbleContainer.position += Vector3.up * board.GetScrollAmount(10,false);
		}

		/// <summary>
		/// Removes empty rows above the first bubble in an even count and all empty rows below the
		/// last bubble; boards with one row or fewer are untouched. For example, a first occupied
		/// row of 3 is rounded down to 2, so rows 0 and 1 go and one empty row stays on top. A
		/// first occupied row of 1 removes nothing at the top.
		/// </summary>
		public void Trim()
		{
			if (board.rowCount <= 1)
				return;

			var firstRow = board.firstOccupiedRow;

			// shoot for multiples of 2
			if (firstRow >= 2)
			{
				if (firstRow % 2 != 0)
					firstRow--;

				board.RemoveRows(0, firstRow);
			}

			// The last row and last occupied row are read after the top removal, so they reflect
			// the shortened board.
			var lastRow = board.rowCount - 1;
			var difference = lastRow - board.lastOccupiedRow;
			board.RemoveRows(board.lastOccupiedRow + 1, difference);
		}

		/// <summary>
		/// Calls Normalize on every cell that is IRandomizable and, separately, on every
		/// DoubleColorBubble; a cell that is both is normalized twice.
		/// </summary>
		public virtual void Redraw()
		{
			var cells = board.cells;
			foreach (var it in cells)
			{
				var randomizable = it as IRandomizable;
				if (randomizable != null)
				{
					randomizable.Normalize();
				}

				var doubleColorBubble = it as QuameVio.Lannodex.Bubbles.DoubleColorBubble;
				if (doubleColorBubble != null)
				{
					doubleColorBubble.Normalize();
				}
			}
		}

		/// <summary>
		/// Each randomizer's active random bubble is reset before any cell randomizes; after that,
		/// every IRandomizable cell is randomized.
		/// </summary>
		public virtual void Randomize()
		{
			foreach (var colorRandomizer in this.levelData.colorRandomizers)
			{
				colorRandomizer.ResetActiveRandomBubble();
			}

			var cells = board.cells;
			foreach (var it in cells)
			{
				var randomizable = it as IRandomizable;
				if (randomizable != null)
				{
					randomizable.Randomize();
				}
			}
		}

		public virtual void Test()
		{
			if (this.Save())
			{
				TestLevel();
			}
		}

		private void OnSaveButtonClicked()
		{
			this.Save();
		}

		private void OnSaveAsButtonClicked()
		{
			this.SaveAs();
		}

		private void OnLoadButtonClicked()
		{
		}

		private void OnNewButtonClicked()
		{
			this.New();
		}

		/// <summary>
		/// Clears the board, restores defaults and clears the file name, which sets levelIndex to
		/// 0. LastLoadedLevelPath is left unchanged.
		/// </summary>
		private void New()
		{
			ClearBoard();

			SetDefaultLevelSettings();

			this.fileNameWithoutExt = string.Empty;
			this.levelName.text = this.fileNameWithoutExt;
		}

		private void OnClearButtonClicked()
		{
			ClearBoard();
		}

		/// <summary>
		/// cells is read before board.Clear, and the bubble GameObjects are destroyed afterwards.
		/// Unity's Destroy takes effect at the end of the frame.
		/// </summary>
		private void ClearBoard ()
		{
			var cells = board.cells;
			board.Clear();

			foreach (var it in cells)
			{
				GameObject.Destroy(it.gameObject);
			}
		}

		private void OnTopButtonClicked()
		{
			this.Top();
		}

		private void OnBottomButtonClicked()
		{
			this.Bottom();
		}

		private void OnRandomizeButtonClicked()
		{
			this.Randomize();
		}

		private void OnRedrawButtonClicked()
		{
			this.Redraw();
		}

		/// <summary>
		/// Same trim-then-scroll sequence that Save runs before writing.
		/// </summary>
		private void OnTrimButtonClicked()
		{
			this.Trim();
			this.Bottom();
		}

		private void OnPlayButtonClicked()
		{
			this.Test();
		}

		/// <summary>
		/// float.TryParse uses the current culture, so whether "1,5" or "1.5" parses depends on the
		/// system locale. A parsed value goes into the shared pair object and so also into
		/// levelData.
		/// </summary>
		private void OnBlueWeightInputWeightEditEnd(string text)
		{
			float newWeight;
			if (float.TryParse(text, out newWeight))
			{
				colorWeightPair[BubbleColorMask.blue].weight = newWeight;
			}
			else
			{
				colorWeightPair[BubbleColorMask.blue].weight = colorWeightPair[BubbleColorMask.blue].weight;
			}
		}

		/// <summary>
		/// The green, red, yellow, purple and teal handlers follow the blue one, each keyed by its
		/// own color.
		/// </summary>
		private void OnGreenWeightInputWeightEditEnd(string text)
		{
			float newWeight;
			if (float.TryParse(text, out newWeight))
			{
				colorWeightPair[BubbleColorMask.green].weight = newWeight;
			}
			else
			{
				colorWeightPair[BubbleColorMask.green].weight = colorWeightPair[BubbleColorMask.green].weight;
			}
		}

		private void OnRedWeightInputWeightEditEnd(string text)
		{
			float newWeight;
			if (float.TryParse(text, out newWeight))
			{
				colorWeightPair[BubbleColorMask.red].weight = newWeight;
			}
			else
			{
				colorWeightPair[BubbleColorMask.red].weight = colorWeightPair[BubbleColorMask.red].weight;
			}
		}

		private void OnYellowWeightInputWeightEditEnd(string text)
		{
			float newWeight;
			if (float.TryParse(text, out newWeight))
			{
				colorWeightPair[BubbleColorMask.yellow].weight = newWeight;
			}
			else
			{
				colorWeightPair[BubbleColorMask.yellow].weight = colorWeightPair[BubbleColorMask.yellow].weight;
			}
		}

		private void OnPurpleWeightInputWeightEditEnd(string text)
		{
			float newWeight;
			if (float.TryParse(text, out newWeight))
			{
				colorWeightPair[BubbleColorMask.purple].weight = newWeight;
			}
			else
			{
				colorWeightPair[BubbleColorMask.purple].weight = colorWeightPair[BubbleColorMask.purple].weight;
			}
		}

		private void OnTealWeightInputWeightEditEnd(string text)
		{
			float newWeight;
			if (float.TryParse(text, out newWeight))
			{
				colorWeightPair[BubbleColorMask.teal].weight = newWeight;
			}
			else
			{
				colorWeightPair[BubbleColorMask.teal].weight = colorWeightPair[BubbleColorMask.teal].weight;
			}
		}

		/// <summary>
		/// Indices outside startingBubbles are ignored.
		/// </summary>
		private void OnStartingBubbleButtonChanged(int index, BubbleColorMask color)
		{
			if (levelData.startingBubbles.Count > index && index >= 0)
			{
				levelData.startingBubbles[index] = color;
			}
		}

		private void OnBubbleCounterGUIChanged(int value)
		{
			// The cast truncates values outside the short range; for example, 40000 becomes
			// -25536.
			this.levelData.bubbleCount = (short)value;
		}

		/// <summary>
		/// WeightChangedEvent handlers write the new weight back into the matching field as text,
		/// formatted with the current culture.
		/// </summary>
		private void OnBlueWeightChanged(float value)
		{
			this.blueWeightInputField.text = value.ToString();
		}

		private void OnGreenWeightChanged(float value)
		{
			this.greenWeightInputField.text = value.ToString();
		}
		private void OnRedWeightChanged(float value)
		{
			this.redWeightInputField.text = value.ToString();
		}

		private void OnYellowWeightChanged(float value)
		{
			this.yellowWeightInputField.text = value.ToString();
		}

		private void OnPurpleWeightChanged(float value)
		{
			this.purpleWeightInputField.text = value.ToString();
		}

		private void OnTealWeightChanged(float value)
		{
			this.tealWeightInputField.text = value.ToString();
		}

		private void OnStartingBubbleChanged(int index)
		{
			// Only the button index is range-checked, so startingBubbles must hold at least as
			// many entries as there are buttons.
			if (index >= 0 && index < this.startingBubbleButtons.Length)
			{
				this.startingBubbleButtons[index].activeColorMask = this.levelData.startingBubbles[index];
			}
		}

		private void OnBubbleCountChanged(int value)
		{
			this.bubbleCounterUI.value = value;
		}

		/// <summary>
		/// Each tab toggle shows or hides its own panel.
		/// </summary>
		private void OnObstacleTabValueChanged(bool isOn)
		{
			this.obstaclesPanel.gameObject.SetActive(isOn);
		}
		private void OnRandomsTabValueChanged(bool isOn)
		{
			this.randomsPanel.gameObject.SetActive(isOn);
		}
		private void OnTuningTabValueChanged(bool isOn)
		{
			this.tuningPanel.gameObject.SetActive(isOn);
		}
	}
}
