/*
 * BepInEx entry point that binds two boolean settings, both defaulting to true, then applies the
 * three patch classes one at a time. The patches read each entry's Value on every call, so the
 * settings are checked whenever a patched method runs. Each class is patched inside its own try
 * block, so a target that fails is logged and the other patches still apply.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace SteadyHand
{
    [BepInPlugin(PluginGuid, "SteadyHand", "0.1.2")]
    public class SteadyHandPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.telviza.SteadyHand";
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> CrystalBallNoCameraOverride;
        internal static ConfigEntry<bool> HourglassNoLookSpeedSlow;

        private void Awake()
        {
            // Assigned before any patching so TryPatch can log through it.
            Log = Logger;

            // 水晶球只有一个可调项：不把视角硬塞进球里、不强拉瞄准/转身（第一人称正常看）。
            CrystalBallNoCameraOverride = Config.Bind(
                "CrystalBall", "DisableCameraOverride", true,
                "拿着水晶球时保持正常第一人称视角（不把相机塞进球里、不强拉瞄准和转身）。");

            // 沙漏只有一个可调项：不再把鼠标转向速度拖慢。
            HourglassNoLookSpeedSlow = Config.Bind(
                "Hourglass", "DisableLookSpeedSlow", true,
                "拿着沙漏时不再把鼠标转向速度拖慢（沙漏的减速/滤镜等其余效果保留）。");

            var harmony = new Harmony(PluginGuid);
            TryPatch(harmony, typeof(CrystalBallPatch), "水晶球");
            TryPatch(harmony, typeof(TimeGlassPatch), "沙漏");
            TryPatch(harmony, typeof(OverrideLookSpeedPatch), "转视角速度");

            Log.LogInfo(string.Format(
                "SteadyHand 已加载：水晶球吸视角=关闭({0})，沙漏拖慢转视角=关闭({1})",
                CrystalBallNoCameraOverride.Value, HourglassNoLookSpeedSlow.Value));
        }

        // 单个补丁目标未取到（游戏版本变化 / 程序集未公开）只跳过、不连带其他补丁。
        private static void TryPatch(Harmony harmony, System.Type patchType, string label)
        {
            try
            {
                // Passing a type applies only the patch attributes declared on that class.
                harmony.PatchAll(patchType);
                Log.LogInfo("[SteadyHand] 补丁成功：" + label + "（" + patchType.Name + "）");
            }
            catch (System.Exception e)
            {
                Log.LogError(string.Format(
                    "[SteadyHand] 补丁失败：{0}（{1}）：{2}", label, patchType.Name, e));
            }
        }
    }
}
