using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 把 UI 物件截成贴图（没有绘制，得到的是该尺寸的空白贴图）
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
        yield return new WaitForEndOfFrame();

        Texture2D tex = new Texture2D(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y), format, mipmap);
        tex.name = go.name;
        if (callback != null)
        {
            callback(tex);
        }
    }
}
