/*
 * Connects the level editor's tool panel to its view model. Clicks on the panel's buttons and
 * toggles call view model commands, and each refresh copies view model state back into the
 * controls. Listeners are attached to one cached view model at a time, so when the view model is
 * swapped the old bindings are removed first. Row-number visibility is applied to the board by a
 * coroutine that waits for a Board to exist, and keyboard shortcuts in Update call the same
 * commands as the buttons.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class RightToolsPanelView : QuameVio.Windowing.BaseView<IRightToolsPanelViewModel>
    {
        [SerializeField] private Button mSelectionToolButton = null;
        [SerializeField] private Button mTakeScreenshotButton = null;
        [SerializeField] private Button mRotateClockwiseButton = null;
        [SerializeField] private Button mRotateCounterClockwiseButton = null;
        [SerializeField] private Button mHorizontalFlipButton = null;
        [SerializeField] private Button mVerticalFlipButton = null;
        [SerializeField] private Toggle mRowNumbersToggle = null;
        [SerializeField] private Toggle mNegSpaceToggle = null;
        [SerializeField] private ColorBlock mNormalColorBlock;
        [SerializeField] private ColorBlock mHighlightedColorBlock;

        /// <summary>
        /// The view model the listeners are currently attached to, compared with ViewModel on each
        /// refresh to detect a swap.
        /// </summary>
        private IRightToolsPanelViewModel _mCachedViewModel;

        /// <summary>
        /// The pairs here must match Unbind exactly, because RemoveListener only removes a delegate
        /// with the same target and method; a pair added here but not removed there leaves a stale
        /// listener on the old view model.
        /// </summary>
        private void Bind(IRightToolsPanelViewModel vm)
        {
            mSelectionToolButton.onClick.AddListener(vm.ToggleSelectionTool);
            mTakeScreenshotButton.onClick.AddListener(vm.TakeScreenshot);
            mRotateClockwiseButton.onClick.AddListener(vm.RotateSelectionClockwise);
            mRotateCounterClockwiseButton.onClick.AddListener(vm.RotateSelectionCounterClockwise);
            mHorizontalFlipButton.onClick.AddListener(vm.FlipSelectionHorizontally);
            mVerticalFlipButton.onClick.AddListener(vm.FlipSelectionVertically);
            mNegSpaceToggle.onValueChanged.AddListener(vm.SetPasteNegativeSpace);
            mRowNumbersToggle.onValueChanged.AddListener(vm.SetRowNumbersActive);
        }

        private void Unbind(IRightToolsPanelViewModel vm)
        {
            mSelectionToolButton.onClick.RemoveListener(vm.ToggleSelectionTool);
            mTakeScreenshotButton.onClick.RemoveListener(vm.TakeScreenshot);
            mRotateClockwiseButton.onClick.RemoveListener(vm.RotateSelectionClockwise);
            mRotateCounterClockwiseButton.onClick.RemoveListener(vm.RotateSelectionCounterClockwise);
            mHorizontalFlipButton.onClick.RemoveListener(vm.FlipSelectionHorizontally);
            mVerticalFlipButton.onClick.RemoveListener(vm.FlipSelectionVertically);
            mNegSpaceToggle.onValueChanged.RemoveListener(vm.SetPasteNegativeSpace);
            mRowNumbersToggle.onValueChanged.RemoveListener(vm.SetRowNumbersActive);
        }

        protected override void RefreshView()
        {
            // Binding again only when the view model changes keeps repeated refreshes from adding
            // duplicate listeners. The old model is unbound before the cache is overwritten.
            if (_mCachedViewModel != ViewModel)
            {
                if (_mCachedViewModel != null)
                {
                    Unbind(_mCachedViewModel);
                }

                _mCachedViewModel = ViewModel;
                if (_mCachedViewModel != null)
                {
                    Bind(_mCachedViewModel);
                }
            }

            // With no view model assigned there is nothing to show once unbinding is done.
            if (ViewModel == null)
            {
                return;
            }

            // While the selection tool is active, the rotate and flip buttons become clickable and
            // the selection button takes the highlighted colours.
            mSelectionToolButton.colors = ViewModel.SelectionToolActive
                ? mHighlightedColorBlock
                : mNormalColorBlock;
            // Assigning isOn raises onValueChanged only when the value differs, so copying the
            // view model's own value back does not call SetPasteNegativeSpace again.
            mNegSpaceToggle.isOn = ViewModel.PasteNegativeSpace;
            mRotateClockwiseButton.interactable = ViewModel.SelectionToolActive;
            mRotateCounterClockwiseButton.interactable = ViewModel.SelectionToolActive;
            mHorizontalFlipButton.interactable = ViewModel.SelectionToolActive;
            mVerticalFlipButton.interactable = ViewModel.SelectionToolActive;
            mRowNumbersToggle.isOn = ViewModel.RowNumbersActive;
        }

        protected override void RefreshProperty(string key)
        {
            RefreshView();

            if (key == "RowNumbersActive") {
                // The board may not exist yet when the toggle changes, so spawning or clearing is
                // deferred to the coroutine.
                StartCoroutine(WaitForBoardSpawn());
            }
        }

        IEnumerator WaitForBoardSpawn ()
        {
            // Polls once per frame until a Board is in the scene. The flag is read after the wait,
            // so the latest value wins.
            Board board = FindObjectOfType<Board>();

            while (board == null)
            {
                board = FindObjectOfType<Board>();

                yield return null;
            }

            if (ViewModel.RowNumbersActive) {
                board.SpawnRowNumbers();
            } else {
                board.ClearRowNumbers();
            }
        }

        void Start ()
        {
            // Applies the row-number state at startup too, not only when the property changes.
            StartCoroutine(WaitForBoardSpawn());
        }

        void Update ()
        {
            // Shortcuts: L toggles the selection tool, A rotates clockwise (counter-clockwise with
            // Shift), and D flips horizontally (vertically with Shift).
            if (Input.GetKeyDown(KeyCode.L))
            {
                ViewModel.ToggleSelectionTool();
            }

            if (Input.GetKeyDown(KeyCode.A))
            {
                if (InputHelper.Shift)
                {
                    ViewModel.RotateSelectionCounterClockwise();
                }
                else
                {
                    ViewModel.RotateSelectionClockwise();
                }
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                if (InputHelper.Shift)
                {
                    ViewModel.FlipSelectionVertically();
                }
                else
                {
                    ViewModel.FlipSelectionHorizontally();
                }
            }
        }
    }
}
