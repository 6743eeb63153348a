/*
 * Creates one persistent manager object when the game loads, and reports a device as low-end when
 * its system memory is 512 MB or less.
 */
using UnityEngine;

public class QualitySettingsManager : MonoBehaviour {
    private static QualitySettingsManager m_instance;

    [RuntimeInitializeOnLoadMethod]
    private static void CreateInstance() {
        GameObject managerObject = new GameObject("QualitySettingsManager");
        m_instance = managerObject.AddComponent<QualitySettingsManager>();
        DontDestroyOnLoad(managerObject);
    }

    public static bool IsLowEndDevice {
        get { return SystemInfo.systemMemorySize <= 512; }
    }
}
