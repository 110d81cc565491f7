/*
 * Textures come from Resources and are cached by path in a static dictionary that all loaders
 * share. Load uses the cached texture if there is one. Otherwise it loads and caches it, keeping
 * the white default when the path has no resource. It then wraps the whole texture in a centred
 * sprite on this object's Image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 读取包图标等贴图并缓存；挂在物件上时 Load() 把 m_Path 的贴图预载并显示在同物件的 Image 上
/// </summary>
public class StreamTextureLoader : MonoBehaviour
{
    [SerializeField]
    private string m_Path;

    private static Dictionary<string, Texture2D> s_Cache = new Dictionary<string, Texture2D>();

    public void Load()
    {
        Texture2D tex = FetchTexture(m_Path);
        if (tex == null)
        {
            tex = GetTextureDefault();
            // Starts from the default so tex stays white when loading fails. A failed path is not
            // cached, so every later Load tries it again.
            LoadTexture(m_Path, ref tex, true, false);
        }

        Image img = GetComponent<Image>();
        if (img != null)
        {
            img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }

    public static Texture2D FetchTexture(string path)
    {
        Texture2D tex;
        // A null path returns null instead of reaching the dictionary, which does not accept null
        // keys.
        if (path != null && s_Cache.TryGetValue(path, out tex))
        {
            return tex;
        }
        return null;
    }

    public static Texture2D GetTextureDefault()
    {
        return Texture2D.whiteTexture;
    }

    /// 读取 path 的贴图放进 tex（读不到时 tex 不变）；cache 时记入缓存。资源读取是同步的，async 不影响结果
    public static void LoadTexture(string path, ref Texture2D tex, bool cache, bool async)
    {
        Texture2D loaded = Resources.Load<Texture2D>(path);
        if (loaded == null)
        {
            return;
        }
        tex = loaded;
        if (cache)
        {
            s_Cache[path] = loaded;
        }
    }
}
