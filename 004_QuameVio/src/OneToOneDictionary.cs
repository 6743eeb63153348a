/*
 * Keeps a forward and a reverse Dictionary in step, so lookup works from key to value and from
 * value to key. Adding rejects nulls and any key or value already present on either side, so no
 * entry is ever overwritten. Removal by key or by value first checks that both maps point at each
 * other, then deletes from both. Keys, Values and Count are read from the forward map.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// A dictionary that provides O(1) access to its stored objects for both key
/// *and* value lookup.
///
/// If used properly, there is only ever a 1:1 relationship of keys to values.
/// </summary>
public class OneToOneDictionary<TKey, TValue>
{
    /// <summary>
    /// Every entry here must have its mirror in the reverse map; each method that writes changes
    /// both maps together.
    /// </summary>
    private readonly Dictionary<TKey, TValue> m_keyLookupDictionary = new Dictionary<TKey, TValue>();
    private readonly Dictionary<TValue, TKey> m_valueLookupDictionary = new Dictionary<TValue, TKey>();

    [PublicAPI]
    public bool TryAddKeyValuePair(KeyValuePair<TKey, TValue> kvp)
    {
        return TryAddKeyValue(kvp.Key, kvp.Value);
    }
    
    [PublicAPI]
    public bool TryAddKeyValue(TKey keyToAdd, TValue valueToAdd)
    {
        // Both sides are checked because the value also becomes a key in the reverse map, and a
        // Dictionary key cannot be null.
        if (keyToAdd == null || valueToAdd == null)
        {
            LogIt.Error(this, "Cannot add a null key or a null value.");
            return false;
        }

        // Checking both maps keeps the pairing one-to-one: with (a, 1) stored, adding (b, 1) or
        // (a, 2) returns false and changes nothing.
        if (m_keyLookupDictionary.ContainsKey(keyToAdd) || m_valueLookupDictionary.ContainsKey(valueToAdd))
        {
            LogIt.Warn(this, "key or value already exists. Cannot add to OneToOneDictionary.");
            return false;
        }

        m_keyLookupDictionary[keyToAdd] = valueToAdd;
        m_valueLookupDictionary[valueToAdd] = keyToAdd;

        return true;
    }

    [PublicAPI]
    public bool TryGetValue(TKey key, out TValue value)
    {
        return m_keyLookupDictionary.TryGetValue(key, out value);
    }

    [PublicAPI]
    public bool TryGetKey(TValue value, out TKey key)
    {
        return m_valueLookupDictionary.TryGetValue(value, out key);
    }

    [PublicAPI]
    public void Clear()
    {
        m_keyLookupDictionary.Clear();
        m_valueLookupDictionary.Clear();
    }

    [PublicAPI]
    public ICollection<TKey> Keys {  get { return m_keyLookupDictionary.Keys; } }

    [PublicAPI]
    public ICollection<TValue> Values {  get { return m_keyLookupDictionary.Values; } }

    [PublicAPI]
    public int Count
    {
        get {
            // A size mismatch is only logged; the forward count is still returned.
            if (m_keyLookupDictionary.Count != m_valueLookupDictionary.Count)
            {
                LogIt.Error(this, "Bad dictionary state!");
            }
            return m_keyLookupDictionary.Count;
        }
    }

    [PublicAPI]
    public bool TryRemoveKey(TKey keyToRemove)
    {
        if (keyToRemove == null)
        {
            LogIt.Error(this, "Cannot remove a null keyToRemove");
            return false;
        }

        TValue value;
        if (!m_keyLookupDictionary.TryGetValue(keyToRemove, out value))
        {
            LogIt.Error(this, "Could not find keyToRemove " + keyToRemove);
            return false;
        }

        TKey testKey;
        // The reverse entry must point back to this exact key; if it does not, false is returned
        // and neither map is touched.
        if (!m_valueLookupDictionary.TryGetValue(value, out testKey) || !testKey.Equals(keyToRemove))
        {
            LogIt.Error(this, "Dictionary is in a bad state!");
            return false;
        }

        m_keyLookupDictionary.Remove(keyToRemove);
        m_valueLookupDictionary.Remove(value);

        return true;
    }

    [PublicAPI]
    public bool TryRemoveValue(TValue valueToRemove)
    {
        if (valueToRemove == null)
        {
            LogIt.Error(this, "Cannot remove a null keyToRemove");
            return false;
        }

        TKey keyToRemove;
        if (!m_valueLookupDictionary.TryGetValue(valueToRemove, out keyToRemove))
        {
            LogIt.Error(this, "Could not find valueToRemove " + valueToRemove);
            return false;
        }

        TValue testValue;
        // This mirrors the key check: the forward entry must hold this same value before both
        // entries are removed.
        if (!m_keyLookupDictionary.TryGetValue(keyToRemove, out testValue) || !testValue.Equals(valueToRemove))
        {
            LogIt.Error(this, "Dictionary is in a bad state!");
            return false;
        }

        m_valueLookupDictionary.Remove(valueToRemove);
        m_keyLookupDictionary.Remove(keyToRemove);

        return true;
    }

    public bool ContainsKey(TKey keyToCheck)
    {
        return m_keyLookupDictionary.ContainsKey(keyToCheck);
    }

    [PublicAPI]
    public bool ContainsValue(TValue valueToCheck)
    {
        return m_valueLookupDictionary.ContainsKey(valueToCheck);
    }
}
