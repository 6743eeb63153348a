/*
 * Builds the display data for a popup that announces a newly unlocked collection location: its
 * localized name, a subtext naming the location's theme, and a thumbnail sprite. All three values
 * are set once in the constructor from the location data and the collection database.
 */
using UnityEngine;
using QuameVio.Windowing;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;

namespace QuameVio.Lannodex
{
    public class NewLocationPopupViewModel : BaseViewModel, INewLocationPopupViewModel
    {
        private string _mLocalizedPrettyName;
        public string LocalizedPrettyName
        {
            get { return _mLocalizedPrettyName;}
            private set {SetProperty(ref _mLocalizedPrettyName, value);}
        }
        private string m_localizedSubText;
        public string LocalizedSubText
        {
            get { return m_localizedSubText;}
            private set { SetProperty(ref m_localizedSubText, value);}
        }

        public Sprite LocationThumbnailSprite { get; set; }

        public NewLocationPopupViewModel(CollectionLocationData newLocation)
        {
            LocalizedPrettyName = Localization.GetText(newLocation.NameLocalizationId);

            string themeId = CollectionLocationDatabase.Instance.GetThemeByLocationId(newLocation.Id);
            // If no theme data is found for the location's theme id, the subtext stays empty
            // instead of being formatted.
            CollectionThemeData? themeData = CollectionLocationDatabase.Instance.GetThemeData(themeId);
            if (themeData != null) {
                string themeName = Localization.GetText(themeData.Value.NameLocalizationId);
                // The localized "NewLocation_subtext" template receives the theme's localized name
                // as its {0} argument.
                LocalizedSubText = string.Format(Localization.GetText("NewLocation_subtext"), themeName);
            } else {
                LocalizedSubText = string.Empty;
            }
            // The Resources path is the thumbnail folder plus the location's filename, and
            // Resources.Load returns null when no sprite exists there.
            LocationThumbnailSprite = Resources.Load<Sprite>("CollectionBackgrounds_Thumbs/" + newLocation.ThumbnailFilename);
        }
    }
}
