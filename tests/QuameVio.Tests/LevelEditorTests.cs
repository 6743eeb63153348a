using System.IO;
using System.Linq;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Lannodex;
using QuameVio.Lannodex.LevelEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The level editor scene: the editor with its board, a paintable a colour, and the editor's FSM
    /// drawing where the mouse paints.</summary>
    public class LevelEditorTests : GameplayTest
    {
        readonly SmurfsLevelEditor m_editor;
        readonly Camera m_camera;

        public LevelEditorTests()
        {
            BubblePrefab<ColoredBubble>(BubbleType.NormalColored);
            m_camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            foreach (var color in new[] { red, blue })
            {
                var paintable = new GameObject(color + "Paint").AddComponent<ColoredBubblePaintable>();
                paintable.color = color;
                Set(paintable, "m_bubbleType", BubbleType.NormalColored);
            }
            var go = new GameObject("LevelEditor", typeof(RectTransform));
            go.SetActive(false);
            m_editor = MetaTest.Wire(go.AddComponent<SmurfsLevelEditor>(), "boardPrefab", BoardPrefab().GetComponent<SmurfBoard>(), "m_bubbleDatabase", Database,
                "boardGridDrawerPrefab", MetaTest.Wire(Prefab("Grid", typeof(BoardGridDrawer)).GetComponent<BoardGridDrawer>(), "m_cellMarkerPrefab", Prefab("Marker")), "m_view", MetaTest.Wired<LevelEditorView>("View"),
                "m_segmentSeparator", MetaTest.Wired<SegmentSeparator>("Segments"), "inkSlots", MetaTest.Wired<InkSlots>("Ink"),
                "bubbleCounterUI", MetaTest.Wired<BubbleCounter>("Counter"), "m_superTuning", MetaTest.Wired<SuperTurningLevelEditor>("Super"),
                "m_superColorPicker", MetaTest.Wired<SuperColorPicker>("SuperColor"));
            var fsm = go.AddComponent<PlayMakerFSM>();
            go.SetActive(true);
            PlayerLoop.Frame();
            fsm.Fsm.EnterState(new LevelEditorDrawBubblesStateAction());
        }

        /// <summary>Picks the paintable of the colour, as a click on its button does.</summary>
        static void Pick(BubbleColorMask color)
        {
            var paintable = Object.FindObjectsOfType<ColoredBubblePaintable>().Single(p => p.color == color);
            paintable.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        }

        /// <summary>Presses the left button over the cell and lets go.</summary>
        void Paint(int col, int row)
        {
            Input.SetMousePosition(m_camera.WorldToScreenPoint(m_editor.board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, row))));
            Input.SetMouseButton(0, true);
            PlayerLoop.Frame();
            Input.SetMouseButton(0, false);
            PlayerLoop.Frame();
        }

        string Row(int row)
        {
            return new string(Enumerable.Range(0, 4).Select(col =>
            {
                var b = m_editor.board.GetCell(col, row, 0);
                return b == null ? '.' : b.bubbleColorMask == red ? 'r' : b.bubbleColorMask == blue ? 'b' : '?';
            }).ToArray());
        }

        public override void Dispose()
        {
            Input.SetMouseButton(0, false);
            base.Dispose();
        }

        [Fact]
        public void PaintingPutsThePickedColourUnderTheMouseAndEachStrokeCanBeUndoneAndRedone()
        {
            Pick(red);
            Paint(0, 0);
            Paint(1, 0);
            Pick(blue);
            Paint(2, 0);
            Paint(0, 0);
            Assert.Equal("brb.", Row(0));

            m_editor.ViewModel.Undo();
            Assert.Equal("rrb.", Row(0));
            m_editor.ViewModel.Undo();
            m_editor.ViewModel.Undo();
            Assert.Equal("r...", Row(0));
            m_editor.ViewModel.Redo();
            Assert.Equal("rr..", Row(0));

            Paint(3, 0);
            m_editor.ViewModel.Redo();
            Assert.Equal("rr.b", Row(0));
            m_editor.ViewModel.Undo();
            Assert.Equal("rr..", Row(0));
        }

        [Fact]
        public void ALoadedLevelIsShownWithItsSettingsSavingTrimsItsEmptyTopRowsNewStartsOverAndTheSavedFileLoadsAndTestPlays()
        {
            string path = Path.Combine(DataPath, "level_7.bytes");
            var level = Level(25, "....", "....", "rr", ".b");
            level.colorWeights.Single(w => w.color == red).weight = 2f;
            Assert.True(LevelLoader.Instance.TryToBytes(level, out byte[] bytes));
            File.WriteAllBytes(path, bytes);
            m_editor.Load(path);
            Assert.Equal(new[] { "....", "rr..", ".b.." }, new[] { Row(1), Row(2), Row(3) });
            Assert.Equal(25, m_editor.levelData.bubbleCount);
            Assert.Equal("2", m_editor.redWeightInputField.text);
            Assert.Equal("level_7", m_editor.levelName.text);

            Pick(blue);
            Paint(3, 2);
            m_editor.saveButton.onClick.Invoke();
            Assert.Equal(new[] { "rr.b", ".b.." }, new[] { Row(0), Row(1) });

            m_editor.newButton.onClick.Invoke();
            Assert.Equal("....", Row(0));
            Assert.Equal(30, m_editor.levelData.bubbleCount);

            m_editor.Load(path);
            Assert.Equal(new[] { "rr.b", ".b.." }, new[] { Row(0), Row(1) });
            Assert.Equal(25, m_editor.levelData.bubbleCount);
            m_editor.playButton.onClick.Invoke();
            PlayerLoop.Frame();
            GameplayScene();
            PlayerLoop.Frame();
            Assert.NotNull(Object.FindObjectOfType<SmurfsTestGame>());
            Shooter = Object.FindObjectOfType<SmurfsBubbleShooter>();
            Assert.Equal(new[] { "rr.b", ".b" }, Rows());
            Assert.Equal(25, Queue.bubbleCount);
        }

        [Fact]
        public void UndoRestoresEachLayerOfTheSnapshotAndARandomBubbleDrawingFromItsLevelsRandomizer()
        {
            BubblePrefab<CoverBubble>(BubbleType.CoverBubble);
            string path = Path.Combine(DataPath, "level_8.bytes");
            var level = Level(20, "rb");
            level.bubbles.Add(Bubble(BubbleType.CoverBubble, 0, 0));
            level.bubbles.Add(Bubble(BubbleType.NormalColored, 2, 0, ("isRandomizable", true), ("randomType", "r3")));
            level.colorRandomizers[2] = new ColorRandomizer(RandomType.r3, RandomMethod.each, 0, 0, 0, 0, 1, 0);
            Assert.True(LevelLoader.Instance.TryToBytes(level, out byte[] bytes));
            File.WriteAllBytes(path, bytes);
            m_editor.Load(path);

            Pick(blue);
            Paint(0, 1);
            Paint(2, 0);
            m_editor.ViewModel.Undo();
            m_editor.ViewModel.Undo();
            var board = m_editor.board;
            Assert.Equal(("rb?.", "....", typeof(CoverBubble)), (Row(0), Row(1), board.GetCell(0, 0, 1)?.GetType()));
            var random = (ColoredBubble)board.GetCell(2, 0, 0);
            Assert.Equal(colorless, random.bubbleColorMask);
            random.Randomize();
            Assert.Equal(purple, random.bubbleColorMask);
        }
    }
}
