/*
 * Plugin entry point that binds three settings, keeps the toggle descriptions in the resolved
 * language, and installs the label and gameplay patches. Awake must resolve Chinese before binding
 * the toggles, because their descriptions are picked through T. The Language SettingChanged
 * handler later resolves it again and replays the descriptions and labels. CrystalBallPatch skips
 * the crystal ball's StateActive while it is held locally. TimeGlassPatch raises the shared
 * HourglassScope flag only for the length of the hourglass's StateActive, and
 * OverrideLookSpeedPatch skips PlayerController.OverrideLookSpeed while that flag is set.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SteadyHand
{
    [BepInPlugin(PluginGuid, "SteadyHand", "0.1.3")]
    public class SteadyHandPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.telviza.SteadyHand";

        internal static ManualLogSource Log;

        internal static ConfigEntry<UiLanguage> Language;
        internal static ConfigEntry<bool> CrystalBallNoCameraOverride;
        internal static ConfigEntry<bool> HourglassNoLookSpeedSlow;

        private const string CrystalBallCn = "拿着水晶球时保持正常第一人称视角（不把相机塞进球里、不强拉瞄准和转身）。";
        private const string CrystalBallEn = "Keep the normal first-person view while holding the crystal ball (no camera dive into the ball, no forced aim/turn).";

        private const string HourglassCn = "拿着沙漏时不再把鼠标转向速度拖慢（沙漏的减速/滤镜等其余效果保留）。";
        private const string HourglassEn = "Holding the hourglass no longer slows mouse look (the hourglass's slow-motion/filter effects stay).";

        internal static bool Chinese { get; private set; }

        private static string T(string cn, string en) => Chinese ? cn : en;

        private void Awake()
        {
            Log = Logger;

            Language = Config.Bind("General", "Language", UiLanguage.Auto,
                "Auto 跟随游戏语言；Chinese / English 强制指定。\nAuto follows the game language; Chinese / English force it.");
            Chinese = ResolveChinese(Language.Value);

            CrystalBallNoCameraOverride = Config.Bind("CrystalBall", "DisableCameraOverride", true,
                T(CrystalBallCn, CrystalBallEn));

            HourglassNoLookSpeedSlow = Config.Bind("Hourglass", "DisableLookSpeedSlow", true,
                T(HourglassCn, HourglassEn));

            ApplyDescriptions();

            // Pair the descriptions both ways so the patched labels can switch
            // in either direction when the language setting changes.
            ConfigLabels.AddPair(CrystalBallEn, CrystalBallCn, bothWays: true);
            ConfigLabels.AddPair(HourglassEn, HourglassCn, bothWays: true);
            // Order matters here: RefreshAll pushes English text through the patched setters,
            // which read Chinese, so Chinese has to be updated first or the labels would keep the
            // old language.
            Language.SettingChanged += (sender, args) =>
            {
                Chinese = ResolveChinese(Language.Value);
                ApplyDescriptions();
                ConfigLabels.RefreshAll();
                Log.LogInfo("[SteadyHand] config language -> " + (Chinese ? "Chinese" : "English"));
            };

            // Label patches go in first. Each gameplay patch class is then applied separately
            // through TryPatch, so one failure is logged without stopping the others.
            Harmony harmony = new Harmony(PluginGuid);
            ConfigLabels.Install(harmony);
            TryPatch(harmony, typeof(CrystalBallPatch), "水晶球");
            TryPatch(harmony, typeof(TimeGlassPatch), "沙漏");
            TryPatch(harmony, typeof(OverrideLookSpeedPatch), "转视角速度");
            Log.LogInfo($"SteadyHand 已加载：水晶球吸视角=关闭({CrystalBallNoCameraOverride.Value})，沙漏拖慢转视角=关闭({HourglassNoLookSpeedSlow.Value})");
        }

        // Rewrites the stored entry descriptions in the active language.
        private static void ApplyDescriptions()
        {
            ForceDescription(CrystalBallNoCameraOverride, T(CrystalBallCn, CrystalBallEn));
            ForceDescription(HourglassNoLookSpeedSlow, T(HourglassCn, HourglassEn));
        }

        /// <summary>
        /// Reaches the private backing fields of ConfigEntryBase.Description and of that
        /// description's Description string by reflection, replaces the string, and stores the
        /// object back on the entry. A null entry, a missing field or any exception leaves the
        /// description unchanged.
        /// </summary>
        private static void ForceDescription(ConfigEntryBase entry, string text)
        {
            if (entry == null) return;
            try
            {
                FieldInfo descriptionField = typeof(ConfigEntryBase).GetField("<Description>k__BackingField",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (descriptionField == null) return;
                object description = descriptionField.GetValue(entry);
                if (description == null) return;
                FieldInfo textField = description.GetType().GetField("<Description>k__BackingField",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (textField == null) return;
                textField.SetValue(description, text);
                descriptionField.SetValue(entry, description);
            }
            catch
            {
                // Best effort: if the field layout differs, the description stays as bound.
            }
        }

        /// <summary>
        /// Any value other than Chinese or English, Auto included, defers to the game's locale
        /// through GameIsChinese.
        /// </summary>
        private static bool ResolveChinese(UiLanguage mode)
        {
            switch (mode)
            {
                case UiLanguage.Chinese: return true;
                case UiLanguage.English: return false;
                default: return ConfigLabels.GameIsChinese();
            }
        }

        /// <summary>
        /// PatchAll on a single type applies only that type's HarmonyPatch attributes; an exception
        /// is caught and logged with the label and the full exception.
        /// </summary>
        private static void TryPatch(Harmony harmony, Type patchType, string label)
        {
            try
            {
                harmony.PatchAll(patchType);
                Log.LogInfo($"[SteadyHand] 补丁成功：{label}（{patchType.Name}）");
            }
            catch (Exception ex)
            {
                Log.LogError($"[SteadyHand] 补丁失败：{label}（{patchType.Name}）：{ex}");
            }
        }

        public enum UiLanguage
        {
            Auto = 0,
            Chinese = 1,
            English = 2,
        }
    }

    // 水晶球：默认让玩家塞相机。开启本选项后返回原版第一人称状态。
    [HarmonyPatch(typeof(CrystalBallValuable), "StateActive")]
    internal static class CrystalBallPatch
    {
        /// <summary>
        /// Returning false skips the original StateActive call, but only while the option is on and
        /// this client's player holds the ball. If the object has no PhysGrabObject or nobody holds
        /// it locally, the original runs.
        /// </summary>
        private static bool Prefix(CrystalBallValuable __instance)
        {
            if (!SteadyHandPlugin.CrystalBallNoCameraOverride.Value) return true;
            PhysGrabObject phys = __instance.GetComponent<PhysGrabObject>();
            if (phys != null && phys.grabbedLocal) return false;
            return true;
        }
    }

    // 沙漏：默认把视角转动速度压到接近 0。开启本选项后仅对这一段不压速度。
    [HarmonyPatch(typeof(ValuableWizardTimeGlass), "StateActive")]
    internal static class TimeGlassPatch
    {
        /// <summary>
        /// Prefix and Postfix bracket each StateActive call, so OverrideLookSpeed calls made during
        /// it see the option's value, and calls made anywhere else see false.
        /// </summary>
        private static void Prefix() { HourglassScope.SuppressLookSpeed = SteadyHandPlugin.HourglassNoLookSpeedSlow.Value; }
        private static void Postfix() { HourglassScope.SuppressLookSpeed = false; }
    }

    [HarmonyPatch(typeof(PlayerController), "OverrideLookSpeed")]
    internal static class OverrideLookSpeedPatch
    {
        /// <summary>
        /// Returning false skips PlayerController.OverrideLookSpeed entirely while the flag is
        /// raised.
        /// </summary>
        private static bool Prefix()
        {
            return !HourglassScope.SuppressLookSpeed;
        }
    }

    internal static class HourglassScope
    {
        internal static bool SuppressLookSpeed;
    }
}
