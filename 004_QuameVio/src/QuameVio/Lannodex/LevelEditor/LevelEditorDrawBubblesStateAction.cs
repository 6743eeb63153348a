/*
 * Runs each frame of a PlayMaker state so the level editor can paint bubbles with the mouse. It
 * maps the cursor to a hex grid position and, on valid positions, applies the left-button paint
 * (activePaint1) or right-button paint (activePaint2). It drives hover enter, stay and exit calls
 * for activePaint1 only. Any click sets a flag so that one undo snapshot is taken once both
 * buttons are up. OnEnter must run first, as OnUpdate reads the editor it fetches.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using QuameVio.Frameworks;
using UnityEngine;

namespace QuameVio.Lannodex.LevelEditor
{
    public class LevelEditorDrawBubblesStateAction : FsmStateAction
    {
        SmurfsLevelEditor levelEditor;
        /// <summary>
        /// Paint from the last frame, used to send it a hover exit once the editor switches to
        /// another paint.
        /// </summary>
        public IPaintable previousActivePaint1 { get; private set; }

        bool needToTakeUndoSnapshot = false;

        IBoard board
        {
            get
            {
                return levelEditor == null ? null : levelEditor.board;
            }
        }

        public override void OnEnter()
        {
            levelEditor = Owner.GetComponent<SmurfsLevelEditor>();
        }

        public override void OnUpdate()
        {
            // Nothing is painted, hovered or snapshotted while the selection tool is active or
            // drawing is disabled.
            if (levelEditor.ViewModel.SelectionToolActive)
            {
                return;
            }
            // Handle bubble Painting
            if (!levelEditor.CanDrawBubbles)
            {
                return;
            }

            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            var gridPosition = board.GetIndexFromWorldPoint(mouseWorldPos);

            var hoveringValidGridPosition = board.IsValidGridPosition(gridPosition);
            if (previousActivePaint1 != null && previousActivePaint1 != levelEditor.activePaint1 && previousActivePaint1.isHovering)
            {
                OnPaintableHoverExit(previousActivePaint1);
            }

            if (hoveringValidGridPosition)
            {
                if (levelEditor.activePaint1 != null)
                {
                    // clickOnly paints apply only on the press frame; others repeat on every frame
                    // the button is held, so a drag paints each cell crossed.
                    if (Input.GetMouseButtonDown(0) || (Input.GetMouseButton(0) && !levelEditor.activePaint1.clickOnly))
                    {
                        OnPaintableClicked(levelEditor.activePaint1, gridPosition);
                    }
                }

                if (levelEditor.activePaint2 != null)
                {
                    if (Input.GetMouseButtonDown(1) || (Input.GetMouseButton(1) && !levelEditor.activePaint2.clickOnly))
                    {
                        OnPaintableClicked(levelEditor.activePaint2, gridPosition);
                    }
                }

                if (levelEditor.activePaint1 != null)
                {
                    // The paint's own isHovering flag chooses between enter and stay.
                    if (!levelEditor.activePaint1.isHovering)
                    {
                        OnPaintableHoverEnter(levelEditor.activePaint1, gridPosition);
                    }
                    else
                    {
                        OnPaintableHoverStay(levelEditor.activePaint1, gridPosition);
                    }
                }
            }
            else if (levelEditor.activePaint1 != null && levelEditor.activePaint1.isHovering)
            {
                OnPaintableHoverExit(levelEditor.activePaint1);
            }

            if (levelEditor.activePaint1 != null)
            {
                previousActivePaint1 = levelEditor.activePaint1;

                // One undo snapshot is taken after both mouse buttons are released, so a whole drag
                // stroke undoes as one step; the flag also covers right-button paints.
                if (needToTakeUndoSnapshot && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
                {
                    needToTakeUndoSnapshot = false;
                    // A snapshot is taken only when the editor implements IUndo.
                    var undoImplementor = levelEditor as IUndo;
                    if (undoImplementor != null)
                    {
                        undoImplementor.TakeSnapshot();
                    }
                }
            }
        }

        private void OnPaintableHoverExit(IPaintable paintable)
        {
            paintable.OnHoverExit(levelEditor);
        }

        private void OnPaintableClicked(IPaintable paintable, VectorHex gridPosition)
        {
            // Marks the stroke for the single snapshot taken after both buttons are released.
            needToTakeUndoSnapshot = true;
            paintable.OnClick(levelEditor, gridPosition);
        }

        void OnPaintableHoverEnter(IPaintable paintable, VectorHex gridPosition)
        {
            paintable.OnHoverEnter(levelEditor, gridPosition);
        }

        void OnPaintableHoverStay(IPaintable paintable, VectorHex gridPosition)
        {
            paintable.OnHoverStay(levelEditor, gridPosition);
        }
    }
}
