/*
 * Describes one booster in a reward, which is its type and either a fixed quantity or a random
 * range, and caches the quantity once it has been rolled. GetRolledQuantity rolls on its first
 * call and then returns the same number until Roll is called again. A caller that wants a fresh
 * value calls Roll first.
 */
using System;
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BoosterTouple : IComparer<BoosterTouple>
{
  public BoosterType booster;
  public int quantity;
  public bool isQuantityRandom;
  public int minQuantity;
  public int maxQuantity;
  public string iconOverride;
  [System.NonSerialized]
  public string NPCID;

  
  
  public BoosterTouple()
  {}

  public BoosterTouple(BoosterTouple other)
  {
    this.booster = other.booster;
    this.quantity = other.quantity;
    this.isQuantityRandom = other.isQuantityRandom;
    this.minQuantity = other.minQuantity;
    this.maxQuantity = other.maxQuantity;
    this.NPCID = other.NPCID;
  }

  public BoosterTouple(BoosterType _booster, int _quantity, string _npcId = null)
  {
    isQuantityRandom = false;
    booster = _booster;
    quantity = _quantity;
    NPCID = _npcId;
  }

  public BoosterTouple(BoosterType _booster, bool _isQuantityRandom, int _minQuantity, int _maxQuantity, string _npcId)
  {
    isQuantityRandom = _isQuantityRandom;
    minQuantity = _minQuantity;
    maxQuantity = _maxQuantity;
    booster = _booster;
    NPCID = _npcId;
  }

  /// <summary>
  /// Orders by the booster enum's underlying value. If either side is null, the pair counts as
  /// equal.
  /// </summary>
  public int Compare(BoosterTouple a, BoosterTouple b)
  {
	  if(a != null && b != null) {
	      return a.booster.CompareTo(b.booster);
	  }
	  else
	  {
	      return 0;
	  }
  }
  
  private int? m_rolledQuantity;
  
  public void Roll() {
    if (isQuantityRandom) 
    {
      // Random.Range with int arguments excludes the upper bound, hence the +1. With min 2 and max
      // 4 the result is 2, 3 or 4.
      m_rolledQuantity = UnityEngine.Random.Range(minQuantity, maxQuantity + 1);
    }
    else
    {
      m_rolledQuantity = quantity;
    }
  }
  
  public int GetRolledQuantity() {
    if(m_rolledQuantity == null) {
      Roll();
    }
    return (int)m_rolledQuantity;
  }
}
