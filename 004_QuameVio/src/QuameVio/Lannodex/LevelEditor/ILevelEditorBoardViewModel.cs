/*
 * Declares two view model contracts for a bubble level editor, and both raise property change
 * notifications. The board model exposes selection start and last positions in world space and the
 * mouse position. It also offers copy, cut and paste over a clipboard of bubble type and data
 * pairs, plus undo and redo. The right tools panel model toggles the selection tool and sets
 * whether pasting includes negative space.
 */
using System.Collections.Generic;
using System.ComponentModel;
using QuameVio.BubbleShooter;
using QuameVio.Windowing;
using UnityEngine;


namespace QuameVio.Lannodex.LevelEditor
{
    public interface ILevelEditorBoardViewModel : IViewModel, INotifyPropertyChanged
    {
        SmurfsLevelEditor LevelEditor { get; }

        bool SelectionToolActive { get; }

        Vector2? SelectionStartWorldPosition { get; set; }
        Vector2? SelectionLastWorldPosition { get; set; }
        Vector3 CurrentMouseWorldPosition { get; set; }

        void CopySelection();
        void CutSelection();
        void PasteSelection();
        List<BubbleTypeBubbleDataPair> Clipboard { get; }

        void Undo();
        void Redo();
    }

    public interface IRightToolsPanelViewModel : IViewModel, INotifyPropertyChanged
    {
        bool SelectionToolActive { get; }

        bool PasteNegativeSpace { get; }

        void ToggleSelectionTool();
        /// <summary>
        /// PasteNegativeSpace has only a getter, so this method is the way to change it.
        /// </summary>
        void SetPasteNegativeSpace(bool shouldPasteNegativeSpace);
    }
}
