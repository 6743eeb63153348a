using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Hands the editor's view model to its board views and tool panel views.
	/// </summary>
	public class LevelEditorView : MonoBehaviour
	{
		[SerializeField]
		private MonoBehaviour[] m_views = new MonoBehaviour[0];

		public LevelEditorViewModel ViewModel
		{
			set
			{
				foreach (MonoBehaviour view in m_views)
				{
					IView<ILevelEditorBoardViewModel> boardView = view as IView<ILevelEditorBoardViewModel>;
					if (boardView != null)
					{
						boardView.ViewModel = value;
					}

					IView<IRightToolsPanelViewModel> toolsView = view as IView<IRightToolsPanelViewModel>;
					if (toolsView != null)
					{
						toolsView.ViewModel = value;
					}
				}
			}
		}
	}
}
