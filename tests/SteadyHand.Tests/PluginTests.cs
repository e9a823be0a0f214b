/*
 * Tests load SteadyHandPlugin as BepInEx would and check its settings, its Harmony patches and
 * their effects on the game objects and on TMP_Text labels. Load first removes the plugin's
 * patches and clears the game locale, so each test starts from a fresh Awake; because patches and
 * the chosen language are process-wide, tests run one at a time. Each test then calls the game
 * methods directly and compares camera target, look speed, config descriptions or label text with
 * what the settings should give. Label makes labels the way a configuration UI does, so their text
 * passes through the patched setter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using HarmonyLib;
using SteadyHand;
using TMPro;
using UnityEngine;
using Xunit;
using UiLanguage = SteadyHand.SteadyHandPlugin.UiLanguage;

// Harmony patches and the plugin's language are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SteadyHand.Tests
{
    public class PluginTests
    {
        // Loads the plugin as BepInEx does, with the game's locale set to localeCode (none for null).
        private static SteadyHandPlugin Load(string localeCode = "en")
        {
            // Removes patches left by an earlier test's plugin, so only those installed by the
            // plugin loaded here are active.
            new Harmony(SteadyHandPlugin.PluginGuid).UnpatchAll(SteadyHandPlugin.PluginGuid);
            // Cleared so that a null localeCode really leaves no game locale; a new
            // LocalizationManager's Awake sets instance again.
            LocalizationManager.instance = null;
            if (localeCode != null)
                new GameObject().AddComponent<LocalizationManager>().ActiveLocale = new Locale(localeCode);
            return new GameObject().AddComponent<SteadyHandPlugin>();
        }

        /// <summary>
        /// Single fails the test if the key is missing or bound twice; the cast fails if T is not
        /// the bound type.
        /// </summary>
        private static ConfigEntry<T> Entry<T>(SteadyHandPlugin plugin, string key) =>
            (ConfigEntry<T>)plugin.Config.Entries.Single(e => e.Key == key);

        private static string HourglassDescription(SteadyHandPlugin plugin) =>
            Entry<bool>(plugin, "DisableLookSpeedSlow").Description.Description;

        private static TMP_Text Label(string text)
        {
            TMP_Text label = new GameObject().AddComponent<TMP_Text>();
            label.text = text;
            return label;
        }

        [Fact]
        public void AwakeBindsSettingsInstallsPatchesAndLogsEach()
        {
            // ManualLogSource writes to Console, so output is captured in log; finally restores
            // the console even when Load throws.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            SteadyHandPlugin plugin;
            try { plugin = Load(); }
            finally { Console.SetOut(console); }

            // Binding order: the language first, then one option for each of the two patched
            // objects.
            Assert.Equal(new[] { "General/Language", "CrystalBall/DisableCameraOverride", "Hourglass/DisableLookSpeedSlow" },
                plugin.Config.Entries.Select(e => e.Section + "/" + e.Key));
            Assert.Equal(UiLanguage.Auto, Entry<UiLanguage>(plugin, "Language").Value);
            Assert.True(Entry<bool>(plugin, "DisableCameraOverride").Value);
            Assert.True(Entry<bool>(plugin, "DisableLookSpeedSlow").Value);
            foreach (MethodBase method in new MethodBase[]
            {
                AccessTools.Method(typeof(CrystalBallValuable), "StateActive"),
                AccessTools.Method(typeof(ValuableWizardTimeGlass), "StateActive"),
                AccessTools.Method(typeof(PlayerController), "OverrideLookSpeed"),
                AccessTools.PropertySetter(typeof(TMP_Text), "text"),
            })
            {
                // Each patch must be owned by the plugin's GUID, which is also the owner Load
                // unpatches.
                Assert.Contains(SteadyHandPlugin.PluginGuid, Harmony.GetPatchInfo(method).Owners);
            }
            Assert.Contains("config labels: 1 text setter(s) patched", log.ToString());
            // Three success messages are expected, besides the separate line counting patched text
            // setters.
            Assert.Equal(3, Regex.Matches(log.ToString(), "补丁成功").Count);
            Assert.Contains("SteadyHand 已加载", log.ToString());
        }

        [Fact]
        public void CrystalBallPullsCameraUnlessHeldLocallyWithOptionOn()
        {
            SteadyHandPlugin plugin = Load();
            PlayerController player = new GameObject().AddComponent<PlayerController>();
            GameObject ballObject = new GameObject();
            CrystalBallValuable ball = ballObject.AddComponent<CrystalBallValuable>();
            PhysGrabObject grab = ballObject.AddComponent<PhysGrabObject>();
            CrystalBallValuable ballWithoutGrab = new GameObject().AddComponent<CrystalBallValuable>();
            // Clears cameraTarget first, so true can only mean this StateActive call pulled the
            // camera.
            bool Pulled(CrystalBallValuable target)
            {
                player.cameraTarget = null;
                target.StateActive();
                return player.cameraTarget == target;
            }

            // Held locally with the option on: not pulled; a ball with no PhysGrabObject and a
            // ball not held are pulled; with the option off the held ball is pulled again.
            grab.grabbedLocal = true;
            Assert.False(Pulled(ball));
            Assert.True(Pulled(ballWithoutGrab));
            grab.grabbedLocal = false;
            Assert.True(Pulled(ball));
            grab.grabbedLocal = true;
            Entry<bool>(plugin, "DisableCameraOverride").Value = false;
            Assert.True(Pulled(ball));
        }

        [Fact]
        public void HourglassSkipsOnlyItsOwnLookSpeedOverrideWithOptionOn()
        {
            SteadyHandPlugin plugin = Load();
            PlayerController player = new GameObject().AddComponent<PlayerController>();
            ValuableWizardTimeGlass hourglass = new GameObject().AddComponent<ValuableWizardTimeGlass>();

            // The hourglass's own StateActive still runs, as slowMotion shows, but its look-speed
            // change is not applied, while a direct call from elsewhere still is.
            hourglass.StateActive();
            Assert.True(hourglass.slowMotion);
            Assert.Equal(1f, player.lookSpeed);
            player.OverrideLookSpeed(0.5f);
            Assert.Equal(0.5f, player.lookSpeed);

            // Reset so that 0.1 afterwards can only come from the hourglass call with the option
            // off.
            player.lookSpeed = 1f;
            Entry<bool>(plugin, "DisableLookSpeedSlow").Value = false;
            hourglass.StateActive();
            Assert.Equal(0.1f, player.lookSpeed);
        }

        [Fact]
        public void LanguageForcesDescriptionsAlsoWhileRunning()
        {
            SteadyHandPlugin plugin = Load();
            ConfigEntry<UiLanguage> language = Entry<UiLanguage>(plugin, "Language");
            ConfigEntry<bool> crystalBall = Entry<bool>(plugin, "DisableCameraOverride");

            // Descriptions are bound at load; these changes show they follow the setting while
            // running.
            language.Value = UiLanguage.Chinese;
            Assert.StartsWith("拿着沙漏", HourglassDescription(plugin));
            Assert.StartsWith("拿着水晶球", crystalBall.Description.Description);
            language.Value = UiLanguage.English;
            Assert.StartsWith("Holding the hourglass", HourglassDescription(plugin));
            Assert.StartsWith("Keep the normal first-person view", crystalBall.Description.Description);
        }

        [Fact]
        public void AutoFollowsGameLocaleElseSystemLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                // Auto picks the game locale when one is set (en over a zh-CN UI culture, zh-Hans
                // over en-US) and otherwise the system language taken from the UI culture.
                CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
                Assert.StartsWith("Holding", HourglassDescription(Load("en")));
                Assert.StartsWith("拿着", HourglassDescription(Load(null)));
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                Assert.StartsWith("拿着", HourglassDescription(Load("zh-Hans")));
                Assert.StartsWith("Holding", HourglassDescription(Load(null)));
            }
            finally
            {
                // Restored for later tests even if an assertion fails.
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void LabelsShowActiveLanguageAndSwitchWithIt()
        {
            SteadyHandPlugin plugin = Load();
            ConfigEntry<UiLanguage> language = Entry<UiLanguage>(plugin, "Language");
            string english = HourglassDescription(plugin);
            TMP_Text section = Label("Hourglass");
            TMP_Text description = Label(english);
            Assert.Equal("Hourglass", section.text);
            // Text matching no known label, an empty string and null are all left as given.
            Assert.Equal("no such label", Label("no such label").text);
            Assert.Equal("", Label("").text);
            Assert.Null(Label(null).text);

            language.Value = UiLanguage.Chinese;
            string chinese = HourglassDescription(plugin);
            // Labels made earlier are rewritten on the switch, and a new label given the English
            // text shows the Chinese one.
            Assert.Equal("沙漏", section.text);
            Assert.Equal(chinese, description.text);
            Assert.Equal(chinese, Label(english).text);

            language.Value = UiLanguage.English;
            Assert.Equal("Hourglass", section.text);
            Assert.Equal(english, description.text);
            Assert.Equal(english, Label(chinese).text);
        }

        [Fact]
        public void PastTheTrackingCapTheOldestLabelIsNotRewritten()
        {
            SteadyHandPlugin plugin = Load();
            // 513 labels in creation order; the test expects the first one made to drop out of
            // tracking while the second is still rewritten.
            List<TMP_Text> labels = Enumerable.Range(0, 513).Select(_ => Label("Hourglass")).ToList();

            Entry<UiLanguage>(plugin, "Language").Value = UiLanguage.Chinese;
            Assert.Equal("Hourglass", labels[0].text);
            Assert.Equal("沙漏", labels[1].text);
        }
    }
}
