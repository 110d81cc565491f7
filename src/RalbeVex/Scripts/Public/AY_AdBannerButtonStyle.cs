using System;

namespace RalbeVex.Public
{
    // counterpart of AY_AdBannerBGStyle for the banner's button; the game sets no fields of it
    [Serializable]
    public class AY_AdBannerButtonStyle
    {
    }
}
