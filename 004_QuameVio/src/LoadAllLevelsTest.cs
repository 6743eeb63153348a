/*
 * Debug helper that, on Ctrl+Shift+keypad multiply, runs through each level file in the loader's
 * data folder. For each file with the loader's extension, it loads the level into the level
 * editor, starts a test play, waits five seconds, reloads the editor scene and waits five more
 * seconds before the next file.
 */
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;
using System.Collections;
using System.IO;
using UnityEngine;

public class LoadAllLevelsTest : MonoBehaviour
{
    void Awake()
    {
        // Keeps this object and its coroutine alive through the scene loads the routine triggers,
        // since a coroutine stops when its object is destroyed.
        DontDestroyOnLoad(gameObject);
    }

	void Update ()
    {
        bool input = InputHelper.Ctrl
            && InputHelper.Shift
            && Input.GetKeyDown(KeyCode.KeypadMultiply);

        if (input)
        {
            StartCoroutine(LoadAllLevelsTestRoutine());
        }
	}

    IEnumerator LoadAllLevelsTestRoutine()
    {
        LogIt.Garth(this, "Starting LoadAllLevelsTestRoutine");

        string pathToLevelDataFolder = Application.dataPath + LevelLoader.Instance.DataPath;
        string[] filePaths = Directory.GetFiles(pathToLevelDataFolder);
        foreach (string filePath in filePaths)
        {
            // Looked up on each pass because the editor scene is reloaded at the end of the
            // previous pass.
            LevelEditor levelEditor = FindObjectOfType<LevelEditor>();
            // Files whose path contains "maxLevel" are skipped, as is anything without the
            // loader's extension.
            if (filePath.EndsWith(LevelLoader.Instance.FileExtension)
                && filePath.Contains("maxLevel") == false
            ) {
                LogIt.Garth(this, "Loading " + filePath);
                levelEditor.Load(filePath);
                // Five yields give the loaded level five frames to settle before testing.
                yield return null;
                yield return null;
                yield return null;
                yield return null;
                yield return null;
            }
            else
            {
                continue;
            }

            LogIt.Garth(this, "Testing.");
            levelEditor = FindObjectOfType<LevelEditor>();
            levelEditor.Test();
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            yield return new WaitForSeconds(5);

            LogIt.Garth(this, "Returning to LevelEditor.");

            // Reloading the editor scene puts a level editor back in place for the next file's
            // lookup.
            LoadingScreen.LoadLevel("SmurfsLevelEditor");

            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            yield return new WaitForSeconds(5);
        }
    }
}
