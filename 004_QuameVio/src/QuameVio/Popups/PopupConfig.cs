/*
 * Serializable settings for each popup: key, resource path, caching and the scenes it is cached
 * on, hide behaviour, and muting of the generic open and close sounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace QuameVio.Popups
{
  [Serializable]
  public struct PopupConfig
  {
    /// <summary>
    /// FormerlySerializedAs lets Unity read data saved under the old lowercase names, so keep these
    /// attributes when renaming.
    /// </summary>
    [FormerlySerializedAs("key")]
    public string Key;

    [FormerlySerializedAs("resourcePath")]
    public string ResourcePath;

    [FormerlySerializedAs("cache")]
    public bool Cache;

    [FormerlySerializedAs("cacheOnScenes")]
    public List<string> CacheOnScenes;

    [FormerlySerializedAs("destroyOnHide")]
    public bool DestroyOnHide;

    [FormerlySerializedAs("hideDim")]
    public bool HideDim;

    public bool muteGenericOpenSFX;
    public bool muteGenericCloseSFX;
  }
}
