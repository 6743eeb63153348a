/*
 * View model for the editor board. It tracks the world points where a selection drag started and
 * last was, plus the mouse position, and offers copy, cut and paste through a clipboard, with undo
 * and redo.
 */
using System.ComponentModel;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface ILevelEditorBoardViewModel : QuameVio.Windowing.IViewModel, INotifyPropertyChanged
    {
	    ILevelEditor LevelEditor { get; }

	    bool SelectionToolActive { get; }

	    bool PasteNegativeSpace { get; }

	    /// <summary>
	    /// A nullable Vector2, so it can be left unset.
	    /// </summary>
	    Vector2? SelectionStartWorldPosition { get; set; }

	    Vector2? SelectionLastWorldPosition { get; set; }

	    Vector3 CurrentMouseWorldPosition { get; set; }

	    void CopySelection();
	    void CutSelection();
	    void PasteSelection();

	    LevelEditorSelection Clipboard { get; }

	    void Undo();

	    void Redo();
    }
}
