/*
 * Shows messages raised through LogIt.LogEvent in the attached Text, newest at the top. Each
 * message and the whole history are cut to fixed lengths. It listens only while enabled, and keeps
 * its canvas alive across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LogItDisplay : MonoBehaviour
{
    private Text AttachedText;

    [SerializeField]
    private int maxLengthPerMessage = 250;

    private string pastLogs = string.Empty;

    private void Awake()
    {
        AttachedText = GetComponent<Text>();
    }

    private void Start()
    {
        DontDestroyOnLoad(AttachedText.canvas.gameObject);
    }

    private void OnEnable()
    {
        // Removing the handler before adding it keeps a repeated enable from subscribing it twice.
        LogIt.LogEvent -= HandleLogEvent;
        LogIt.LogEvent += HandleLogEvent;
    }

    void OnDisable()
    {
        LogIt.LogEvent -= HandleLogEvent;
    }

    void HandleLogEvent(string obj)
    {
        // truncate if passed our max
        if (obj.Length > maxLengthPerMessage)
        {
            obj = obj.Substring(0, maxLengthPerMessage);
        }

        // last log row goes at the top
        pastLogs = obj + "\n\n" + pastLogs;

        // overflows
        if (pastLogs.Length > 5000)
        {
            // New messages are prepended, so cutting from the end drops the oldest text first.
            pastLogs = pastLogs.Substring(0, 5000);
        }

        AttachedText.text = pastLogs;
    }
}
