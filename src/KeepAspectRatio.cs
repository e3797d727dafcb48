/*
 * Letterboxes or pillarboxes the attached camera every frame, so its viewport keeps the
 * targetWidth:targetHeight ratio and stays centered in the window.
 */
using UnityEngine;

public class KeepAspectRatio : MonoBehaviour
{
    public float targetWidth = 16f;
    public float targetHeight = 9f;

    void Update()
    {
        float targetAspect = targetWidth / targetHeight;
        // This is the window aspect divided by the target aspect; for example, a 4:3 window
        // against 16:9 gives 0.75 and takes the first branch.
        float windowAspect = (float)Screen.width / Screen.height / targetAspect;
        Camera cam = GetComponent<Camera>();

        Rect rect;

        if (windowAspect < 1f) // screen is taller than target
        {
            rect = cam.rect;
            rect.width = 1f;
            rect.height = windowAspect;
            rect.x = 0f;
            // Centers the viewport: a height of 0.75 leaves 0.125 of the window above it and 0.125
            // below.
            rect.y = (1f - windowAspect) / 2f;
            cam.rect = rect;
        }
        else // screen is wider than target
        {
            float scaleWidth = 1f / windowAspect;
            rect = cam.rect;
            rect.width = scaleWidth;
            rect.height = 1f;
            rect.x = (1f - scaleWidth) / 2f;
            rect.y = 0f;
            cam.rect = rect;
        }
    }
}
