/*
 * Declares a delegate for callbacks with no arguments and no result.
 */
namespace AY_Common
{
    public delegate void AY_EmptyHandler();
}
