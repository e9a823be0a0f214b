/*
 * Holds one static flag that the hourglass patch sets and the look-speed patch reads.
 */
namespace SteadyHand
{
    internal static class HourglassScope
    {
        internal static bool SuppressLookSpeed;
    }
}
