/*
 * Passes input to the level editor board's view model each frame, but only while its selection
 * tool is active. The cursor's world position, the drag's start and latest points, and the C, X
 * and V keys for copy, cut and paste all go to the view model. RefreshView hands the same view
 * model to the child selection box view, so both share its state.
 */
using FullInspector;
using QuameVio.Windowing;
using QuameVio.BubbleShooter.LevelEditor;
using UnityEngine;

namespace QuameVio.Lannodex.LevelEditor {
    public class LevelEditorBoardView : BaseView<ILevelEditorBoardViewModel> {
        [SerializeField]
        private SelectionBoxView SelectionBoxView;

        private void Update() {
            if (!ViewModel.SelectionToolActive) {
                return;
            }
            
            CheckMouseInput();
            
            CheckKeyboardInput();
        }

        private void CheckKeyboardInput() {
            var copyKeyDown = Input.GetKeyDown(KeyCode.C);
            var cutKeyDown = Input.GetKeyDown(KeyCode.X);
            var pasteKeyDown = Input.GetKeyDown(KeyCode.V);

            var inputCount = 0;
            inputCount += copyKeyDown ? 1 : 0;
            inputCount += cutKeyDown ? 1 : 0;
            inputCount += pasteKeyDown ? 1 : 0;

            // Exactly one of the three keys must go down in a frame. With none, the method returns
            // silently. With two or three it warns and ignores them all, so pressing C and V
            // together neither copies nor pastes.
            if (inputCount != 1) {
                if (inputCount > 1) {
                    LogIt.Warn(this, "You hit multiple keys in the same frame. Impressive! Ignoring cut/copy/paste commands.");
                }
                return;
            }

            if (copyKeyDown) {
                ViewModel.CopySelection();
            } else if (cutKeyDown) {
                ViewModel.CutSelection();
            } else if (pasteKeyDown) {
                ViewModel.PasteSelection();
            }
        }
        
        private void CheckMouseInput() {
            // Positions are in the main camera's world space. On the frame the button is released,
            // neither selection position is updated.
            ViewModel.CurrentMouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            
            if (Input.GetMouseButtonDown(0)) {
                ViewModel.SelectionStartWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            } else if (Input.GetMouseButtonUp(0)) {
                
            } else if (Input.GetMouseButton(0)) {
                ViewModel.SelectionLastWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }
            
        }

        protected override void RefreshView() {
            SelectionBoxView.ViewModel = ViewModel;
        }

        protected override void RefreshProperty(string key) {

        }
    }
}
