/*
 * Serializable booster record: its type, localization ids for name and description, and the level
 * to complete to unlock it.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
  /// <summary>
  /// POJSO for booster data. 
  /// </summary>
  [Serializable]
  public struct BoosterData
  {
      public BoosterType boosterType;
      public string nameLocalizationId;
      public string descriptionLocalizationId;
      public int levelNumberCompletedToUnlock;
  }
}
