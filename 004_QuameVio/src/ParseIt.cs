/*
 * Holds references to a header text and a version input field, and turns a dictionary of messages
 * and counts into a text listing, highest count first, one "count: message" per line.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ParseIt : MonoBehaviour
{
  [SerializeField]
  Text m_headerText;
  [SerializeField]
  InputField m_versionInputField;
  string cachedVersionString;

  public void OpenLog()
  {
  }

  void Process(string lastLastSplit, string lastSplit)
  {
  }

  string GetSortedErrorList(Dictionary<string, int> errors)
  {
    // Sort

    List<KeyValuePair<string, int>> sorted = new List<KeyValuePair<string, int>>();
    foreach (var item in errors)
    {
      bool inserted = false;
      for (int i = 0; i < sorted.Count; i++)
      {
        KeyValuePair<string, int> it = sorted[i];
        // Strict less-than puts ties after existing entries, so {a:2, b:5, c:2} becomes "5: b\n2:
        // a\n2: c"; an empty dictionary gives an empty string.
        if (it.Value < item.Value)
        {
          sorted.Insert(i, item);
          inserted = true;
          break;
        }
      }

      if (inserted == false)
        sorted.Add(item);
    }

    // Present

    string r = string.Empty;

    for (int i = 0; i < sorted.Count; i++)
    {
      r += sorted[i].Value + ": " + sorted[i].Key;
      if (i < sorted.Count - 1)
        r += "\n";
    }

    return r;
  }
}
