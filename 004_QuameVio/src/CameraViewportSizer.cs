/*
 * Narrows a camera's viewport to a centered horizontal strip after the scene starts: a coroutine
 * waits a frame, resets the camera aspect, waits again, then sizes the strip from that aspect.
 */
using System.Collections;
using UnityEngine;

public class CameraViewportSizer : MonoBehaviour
{
    [SerializeField]
    private Camera m_camera;

    private void Start()
    {
        StartCoroutine(AdjustRoutine());
    }

    private IEnumerator AdjustRoutine()
    {
        yield return null;
        m_camera.ResetAspect();
        yield return null;
        AdjustCameraViewportWidth();
    }

    private void AdjustCameraViewportWidth()
    {
        if (m_camera == null)
        {
            LogIt.Error("CameraViewportSizer", "null camera");
            return;
        }

        float cameraAspect = m_camera.aspect;
        float screenAspect = (float)Screen.width / Screen.height;
        if (Mathf.Abs(cameraAspect - screenAspect) > 0.0001f)
        {
            LogIt.Warn("CameraViewportSizer", "Camera aspect is not as expected! camera: " + cameraAspect + ", screen: " + screenAspect);
        }

        // With an aspect of 16:9 (about 1.778), width is 0.5733333 / 1.778 ≈ 0.3225 and x becomes
        // ≈ 0.339; any aspect below the constant clamps width to 1 and x to 0.
        float viewportWidth = 0.5733333f / cameraAspect;
        viewportWidth = Mathf.Clamp(viewportWidth, 0f, 1f);

        Rect cameraRect = m_camera.rect;
        cameraRect.width = viewportWidth;
        cameraRect.x = (1f - viewportWidth) / 2f;
        m_camera.rect = cameraRect;
    }
}
