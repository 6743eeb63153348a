using UnityEngine;

public static class RendererExtensions
{
    /// <summary>
    /// Counts how many of the rect's four world corners fall inside the full screen rectangle.
    /// </summary>
    private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // A camera with a partial viewport is still measured against the whole screen.
        Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height); // Screen space bounds (assumes camera renders across the entire screen)
         
        Vector3[] objectCorners = new Vector3[4];
        rectTransform.GetWorldCorners(objectCorners);
         
        int visibleCorners = 0;
        Vector3 tempScreenSpaceCorner; // Cached
        for (var i = 0; i < objectCorners.Length; i++) // For each corner in rectTransform
        {
            tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[i]); // Transform world space position of corner to screen space
            // Contains ignores z, so corners behind the camera can still count as visible.
            if (screenBounds.Contains(tempScreenSpaceCorner)) // If the corner is inside the screen
            {
                visibleCorners++;
            }
        }
        return visibleCorners;
    }
     
    public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        return rectTransform.CountCornersVisibleFrom(camera) == 4; // True if all 4 corners are visible
    }
     
    public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
    {
        // Any visible corner is enough, so a rect that covers the screen with all corners outside
        // reports not visible.
        return rectTransform.CountCornersVisibleFrom(camera) > 0; // True if any corners are visible
    }
}
