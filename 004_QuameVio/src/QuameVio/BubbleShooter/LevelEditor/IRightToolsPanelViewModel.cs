/*
 * View model for the editor's right tool panel: the selection tool and paste-negative-space flags,
 * row number display, rotating and flipping a selection, and taking screenshots.
 */
using System.ComponentModel;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface IRightToolsPanelViewModel : QuameVio.Windowing.IViewModel, INotifyPropertyChanged
    {
	    bool SelectionToolActive { get; }

	    bool PasteNegativeSpace { get; }

	    bool RowNumbersActive { get; }

	    /// <summary>
	    /// The selection tool has a toggle, while the other two flags take explicit bool setters.
	    /// </summary>
	    void ToggleSelectionTool();
	    void SetPasteNegativeSpace(bool shouldPasteNegativeSpace);
	    void SetRowNumbersActive(bool rowNumbersActive);
	    void RotateSelectionClockwise();
	    void RotateSelectionCounterClockwise();
	    void FlipSelectionVertically();
	    void FlipSelectionHorizontally();
	    void TakeScreenshot();
    }
}
