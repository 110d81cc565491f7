/*
 * Declares a source of the device screen scale.
 */
namespace RalbeVex.Public
{
    public interface IAY_NativeInfoClient
    {
        float GetScreenScale();
    }
}
