/*
 * Setting ViewModel copies its localized name, sub text and thumbnail sprite into the popup. Each
 * missing UI reference is logged and skipped, so the other fields still fill.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Windowing;
using QuameVio.Lannodex;

public class NewLocationPopupView : ExtraClosePopup, IView<INewLocationPopupViewModel> {
	// INSPECTOR
	[SerializeField]
	private Text m_locationPrettyNameText;
	[SerializeField]
	private Text m_subText;
	[SerializeField]
	private Image m_locationThumbnailImage;

	// MODULE
	private INewLocationPopupViewModel m_viewModel;

	public INewLocationPopupViewModel ViewModel {
		private get {
			return m_viewModel;
		}
		set {
			m_viewModel = value;
			RefreshView();
		}
	}

	private void RefreshView() {
		if (m_locationPrettyNameText == null) {
			LogIt.Error(this, "null m_locationPrettyNameText");
		} else {
			m_locationPrettyNameText.text = ViewModel.LocalizedPrettyName;
		}

		if (m_locationThumbnailImage == null) {
			LogIt.Error(this, "null m_locationThumbnailImage");
		} else {
			m_locationThumbnailImage.sprite = ViewModel.LocationThumbnailSprite;
		}

		if (m_subText == null) {
			LogIt.Error(this, "null m_subText");
		} else {
			m_subText.text = ViewModel.LocalizedSubText;
		}
	}
}
