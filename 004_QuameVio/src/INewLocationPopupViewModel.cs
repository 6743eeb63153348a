/*
 * Declares a new-location popup view model: a read-only localized name and subtext, and a settable
 * thumbnail sprite.
 */
using System.ComponentModel;
using QuameVio.Windowing;
using UnityEngine;

public interface INewLocationPopupViewModel : IViewModel, INotifyPropertyChanged
{
    string LocalizedPrettyName {
        get;
    }

    string LocalizedSubText {
        get;
    }

    Sprite LocationThumbnailSprite {
        get;
        set;
    }
}
