/*
 * Destroys its GameObject on Awake when the loaded scene's name contains the search string,
 * compared case-insensitively. By default that string is LevelEditor.
 */
using System;
using UnityEngine;

public class DestroyIfLevelEditor : MonoBehaviour
{
    [SerializeField]
    private string m_levelEditorNameSearchString = "LevelEditor";

    void Awake()
    {
        bool shouldDestroy = false;

        shouldDestroy = Application.loadedLevelName.ToLower().Contains(m_levelEditorNameSearchString.ToLower());

        if (shouldDestroy)
        {
            Destroy(this.gameObject);
        }
    }
}
