/*
 * Maps named minimap themes, configured in the inspector, to the download data of a minimap event
 * and back again. ModifyEventDataBasedOnTheme copies a theme's seven file names into fixed
 * dictionary keys and sets its image id and preload list on the event.
 * GetThemeNameBasedOnEventData goes the other way, finding the theme whose file names and image id
 * equal the event's. That lookup compares file names as unordered collections with duplicates
 * counted, because the order of a dictionary's values cannot be relied on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace QuameVio.Lannodex.EventsEditor
{
    public class MinimapEventThemes : MonoBehaviour
    {
        [SerializeField]
        private MinimapThemeData[] m_minimapThemes;

        /// <summary>
        /// filesToDownload is read by position, so its order must follow the keys used in
        /// ModifyEventDataBasedOnTheme.
        /// </summary>
        [System.Serializable]
        private class MinimapThemeData
        {
            public string name;
            public List<string> filesToDownload;
            public string facebookWinImageId;
            public List<string> loadFilesBeforeSceneLoad;
        }

        public List<string> GetAllThemeNames()
        {
            var themeNames = new List<string>();

            for (int i = 0; i < m_minimapThemes.Length; i++)
            {
                themeNames.Add(m_minimapThemes[i].name);
            }

            return themeNames;
        }

        public void ModifyEventDataBasedOnTheme(string themeName, MinimapEvent.MinimapEventData eventDataToUpdate)
        {
            MinimapThemeData selectedMinimapTheme = null;
            for (int i = 0; i < m_minimapThemes.Length; i++)
            {
                // The loop does not stop at a match, so with duplicate names the last theme wins;
                // an unknown name leaves the event untouched.
                if (m_minimapThemes[i].name == themeName)
                {
                    selectedMinimapTheme = m_minimapThemes[i];
                }
            }

            if (selectedMinimapTheme != null)
            {
                // Only a log message: with fewer than seven entries the indexing below throws
                // ArgumentOutOfRangeException, and entries past the seventh are ignored.
                if (selectedMinimapTheme.filesToDownload.Count != 7)
                {
                    Debug.LogError("The number of files to download for minimap theme : "+themeName+" seems incorrect");
                }

                // The whole dictionary is replaced, so any keys the event had beyond these seven
                // are dropped.
                eventDataToUpdate.filesToDownload = new Dictionary<string, string>{
                        { "ContentAtlas",selectedMinimapTheme.filesToDownload[0]},
                        { "ContentTxt",selectedMinimapTheme.filesToDownload[1]},
                        { "UIAtlas", selectedMinimapTheme.filesToDownload[2]},
                        { "UITxt", selectedMinimapTheme.filesToDownload[3]},
                        { "BGAtlas", selectedMinimapTheme.filesToDownload[4]},
                        { "BGTxt", selectedMinimapTheme.filesToDownload[5]},
                        { "PostCard_Boosters.png", selectedMinimapTheme.filesToDownload[6]}};

                eventDataToUpdate.facebookWinImage_id = selectedMinimapTheme.facebookWinImageId;
                // The theme's own list object is stored, not a copy, so later changes to either
                // one show in both.
                eventDataToUpdate.loadFilesBeforeSceneLoad = new Dictionary<string, List<string>> { { "SmurfsMiniMap", selectedMinimapTheme.loadFilesBeforeSceneLoad } };
                
            }
        }

        public string GetThemeNameBasedOnEventData(MinimapEvent.MinimapEventData eventData)
        {
            string themeName = string.Empty;
            // Throws if the event has no filesToDownload dictionary.
            var files = eventData.filesToDownload.Values.ToList();

            for (int i = 0; i < m_minimapThemes.Length; i++)
            {
                // Both the file names and the image id must match. With several matches the last
                // one wins, and no match returns string.Empty.
                if (CompareLists(files, m_minimapThemes[i].filesToDownload) && eventData.facebookWinImage_id == m_minimapThemes[i].facebookWinImageId)
                {
                    themeName = m_minimapThemes[i].name;
                }
            }

            return themeName;
        }

        private bool CompareLists<T>(List<T> aListA, List<T> aListB)
        {
            // Two null lists count as different, and two empty lists as equal.
            if (aListA == null || aListB == null || aListA.Count != aListB.Count)
                return false;
            if (aListA.Count == 0)
                return true;
            // Counts each value of A, then removes one count for each value of B; the lists are
            // equal only if every count reaches zero. Example: A = [x, x, y] and B = [x, y, y]
            // give counts x:2, y:1, then x:1 and y removed, so the second y is missing and the
            // result is false.
            Dictionary<T, int> lookUp = new Dictionary<T, int>();
            // create index for the first list
            for (int i = 0; i < aListA.Count; i++)
            {
                int count = 0;
                if (!lookUp.TryGetValue(aListA[i], out count))
                {
                    lookUp.Add(aListA[i], 1);
                    continue;
                }
                lookUp[aListA[i]] = count + 1;
            }
            for (int i = 0; i < aListB.Count; i++)
            {
                int count = 0;
                if (!lookUp.TryGetValue(aListB[i], out count))
                {
                    // early exit as the current value in B doesn't exist in the lookUp (and not in ListA)
                    return false;
                }
                count--;
                if (count <= 0)
                    lookUp.Remove(aListB[i]);
                else
                    lookUp[aListB[i]] = count;
            }
            // if there are remaining elements in the lookUp, that means ListA contains elements that do not exist in ListB
            return lookUp.Count == 0;
        }
    }
}
