using UnityEngine;

/// <summary>
/// The screen shake's tuning, from the Resources asset "ScreenShakeConstants" (all zero, so no
/// shake, when the asset is missing).
/// </summary>
public class ScreenShakeConstants : ScriptableObject
{
    private static ScreenShakeConstants s_instance;

    public float decayPerSecond;
    public float maxScreenPunch;
    public float shakeSpeed;
    public float intensityPower;
    public float maxOffset;
    public Vector3 maxRotation;

    public static ScreenShakeConstants Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = Resources.Load<ScreenShakeConstants>("ScreenShakeConstants");
                if (s_instance == null)
                {
                    s_instance = CreateInstance<ScreenShakeConstants>();
                }
            }
            return s_instance;
        }
    }
}
