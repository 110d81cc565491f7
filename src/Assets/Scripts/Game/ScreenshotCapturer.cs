/*
 * Turns a UI object into a texture. CaptureGameObject starts a coroutine that waits for the end of
 * the frame and copies the object's screen rectangle into a temporary texture. It then resamples
 * that copy to the requested size and hands the result to the callback. The static instance is set
 * by whichever capturer wakes last.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 把 UI 物件截成贴图: after the frame is drawn, reads the object's screen rectangle and scales it into a texture of the given size
/// </summary>
public class ScreenshotCapturer : MonoBehaviour
{
    public static ScreenshotCapturer instance;

    private void Awake()
    {
        instance = this;
    }

    public void CaptureGameObject(GameObject go, Vector2 size, bool mipmap, Action<Texture2D> callback)
    {
        CaptureGameObject(go, size, TextureFormat.ARGB32, mipmap, callback);
    }

    public void CaptureGameObject(GameObject go, Vector2 size, TextureFormat format, bool mipmap, Action<Texture2D> callback)
    {
        StartCoroutine(Capture(go, size, format, mipmap, callback));
    }

    private IEnumerator Capture(GameObject go, Vector2 size, TextureFormat format, bool mipmap, Action<Texture2D> callback)
    {
        // ReadPixels reads the current render target, so waiting until the frame is fully drawn
        // captures the finished UI.
        yield return new WaitForEndOfFrame();

        // 物件在屏幕上的矩形 (Screen Space - Overlay: world corners are screen pixels)
        Vector3[] corners = new Vector3[4];
        go.GetComponent<RectTransform>().GetWorldCorners(corners);
        // Corner 0 is bottom-left and corner 2 is top-right, so their difference gives the width
        // and height in pixels.
        Rect screenRect = new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        Texture2D shot = new Texture2D(Mathf.RoundToInt(screenRect.width), Mathf.RoundToInt(screenRect.height), format, false);
        shot.ReadPixels(screenRect, 0, 0);
        Texture2D tex = new Texture2D(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y), format, mipmap);
        tex.name = go.name;
        Color[] pixels = new Color[tex.width * tex.height];
        for (int i = 0; i < pixels.Length; i++)
        {
            // Samples at pixel centres. For a 4×2 target, i = 5 is column 1, row 1, giving u =
            // 1.5/4 = 0.375 and v = 1.5/2 = 0.75.
            pixels[i] = shot.GetPixelBilinear((i % tex.width + 0.5f) / tex.width, (i / tex.width + 0.5f) / tex.height);
        }
        Destroy(shot);
        tex.SetPixels(pixels);
        tex.Apply();
        if (callback != null)
        {
            callback(tex);
        }
    }
}
