/*
 * Units a size value can be returned in: bytes, kilobytes or megabytes.
 */
namespace Calleria.Tools.Common
{
    public enum sizeRetrunType
    {
        isBytes,
        isKB,
        isMB,
    }
}
