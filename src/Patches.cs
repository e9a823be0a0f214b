/*
 * Harmony patches that change game behaviour according to the plugin's settings. The crystal
 * ball's StateActive is skipped while the local player holds the ball. The hourglass's StateActive
 * turns on a shared flag for the length of its run, so any OverrideLookSpeed call made during it
 * is skipped. The postfix clears the flag, so look-speed calls outside that window pass through.
 */
using HarmonyLib;
using UnityEngine;

namespace SteadyHand
{
    // 水晶球：被本地玩家拿着(grabbedLocal)时跳过原版 StateActive，不再拉相机、强拉瞄准和锁转身。
    // 其余情况（被别人拿/放在地上）照常执行原版逻辑。
    [HarmonyPatch(typeof(CrystalBallValuable), "StateActive")]
    internal static class CrystalBallPatch
    {
        private static bool Prefix(CrystalBallValuable __instance)
        {
            if (!SteadyHandPlugin.CrystalBallNoCameraOverride.Value)
                return true;

            var grab = __instance.GetComponent<PhysGrabObject>();
            // Returning false skips the original; a ball with no PhysGrabObject, or one not held
            // locally, runs normally.
            return grab == null || !grab.grabbedLocal;
        }
    }

    // 沙漏：在 StateActive 执行期间打开标记，其余效果照常执行，结束后复位。
    [HarmonyPatch(typeof(ValuableWizardTimeGlass), "StateActive")]
    internal static class TimeGlassPatch
    {
        private static void Prefix()
        {
            // Copies the setting rather than setting true, so with the option off the flag stays
            // false and nothing is suppressed.
            HourglassScope.SuppressLookSpeed = SteadyHandPlugin.HourglassNoLookSpeedSlow.Value;
        }

        private static void Postfix()
        {
            HourglassScope.SuppressLookSpeed = false;
        }
    }

    // 沙漏 StateActive 期间跳过 OverrideLookSpeed，不再拖慢鼠标转向速度。
    // 其余时间原样放行。
    [HarmonyPatch(typeof(PlayerController), "OverrideLookSpeed")]
    internal static class OverrideLookSpeedPatch
    {
        private static bool Prefix()
        {
            return !HourglassScope.SuppressLookSpeed;
        }
    }
}
