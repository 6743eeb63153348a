using UnityEngine;

public class LogItMute : MonoBehaviour
{
  /// <summary>
  /// Automatically mute all non-errors for builds marked with TT_LOCKED.
  /// </summary>
  [SerializeField]
  private bool MuteForLockedBuilds = true;

  /// <summary>
  /// Automatically mute all non-errors for builds marked with TT_AUTORUN.
  /// </summary>
  [SerializeField]
  private bool MuteForCheatBuilds;

  /// <summary>
  /// Automatically mute all non-errors inside the Unity editor. Useful for prototype scenes.
  /// </summary>
  [SerializeField]
  private bool MuteInEditor;

  /// <summary>
  /// Start runs once per enabled instance. If several instances exist, the shared
  /// LogIt.MuteNonErrors keeps the value set by the last one to start.
  /// </summary>
  private void Start()
  {
    LogIt.MuteNonErrors = MuteForLockedBuilds;

    // The startup message is written only while non-errors stay unmuted.
    if (LogIt.MuteNonErrors == false)
      LogIt.Log(this, "LogIt is initialized. Using settings MuteForLockedBuilds: " + MuteForLockedBuilds + ", MuteForCheatBuilds: " + MuteForCheatBuilds + ", MuteInEditor: " + MuteInEditor);
  }
}
