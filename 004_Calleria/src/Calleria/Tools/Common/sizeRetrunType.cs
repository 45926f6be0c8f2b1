/*
 * Three numbered unit choices for size values: isBytes 0, isKB 1 and isMB 2.
 */
namespace Calleria.Tools.Common
{
    public enum sizeRetrunType
    {
        isBytes = 0,
        isKB = 1,
        isMB = 2
    }
}
