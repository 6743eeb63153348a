/*
 * Picks a quality tier from system memory when InitService runs, clamps it to the LOW to HIGH
 * range, applies it to Unity's QualitySettings and keeps it in a static field that the static
 * device-class properties read. Until InitService runs, those properties report the HIGH default.
 */
using UnityEngine;
using QuameVio.ServerService;

public class QualitySettingsService : MonoBehaviour, IService
{
    [SerializeField]private int m_editorQualitySetting = 0;
    private static int m_qualitySetting = QualityLevels.HIGH;

    public static bool IsAwesomeDevice { get { return m_qualitySetting >= QualityLevels.HIGH; } }

    public static bool IsNormalDevice { get { return m_qualitySetting == QualityLevels.NORMAL; } }

    public static bool IsLowEndDevice { get { return m_qualitySetting < QualityLevels.NORMAL; } }

    public static bool IsAtLeastNormalDevice { get { return m_qualitySetting >= QualityLevels.NORMAL; } }

    public void InitService()
    {
        int quality = 0;
        // Memory is in megabytes: 512 gives LOW, 1536 gives NORMAL and 4096 gives HIGH.
        if (SystemInfo.systemMemorySize < 1024){
            quality = QualitySettingsService.QualityLevels.LOW;
        }else if (SystemInfo.systemMemorySize < 2048){
            quality = QualitySettingsService.QualityLevels.NORMAL;
        }
        else
        {
            quality = QualitySettingsService.QualityLevels.HIGH;
        }

        LogIt.Warn(this, "Final Quality setting is set to - " + quality);

        SetQuality(quality);
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update () {
	
	}

    /// <summary>
    /// Clamps out-of-range values, so -1 becomes LOW and 5 becomes HIGH, then passes the tier
    /// directly as Unity's quality level index.
    /// </summary>
    private void SetQuality(int quality)
    {
        if (quality < QualityLevels.LOW)
        {
            quality = QualityLevels.LOW;
        }

        if (quality > QualityLevels.HIGH)
        {
            quality = QualityLevels.HIGH;
        }
        m_qualitySetting = quality;
        QualitySettings.SetQualityLevel(quality);
        // Vertical sync and anti-aliasing are switched off whatever tier was chosen.
        QualitySettings.vSyncCount = 0;
        QualitySettings.antiAliasing = 0;
    }

    static class QualityLevels
    {
        public const int LOW = 0;
        public const int NORMAL = 1;
        public const int HIGH = 2;
    }
};
