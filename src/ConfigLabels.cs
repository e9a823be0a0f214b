/*
 * Translates configuration-UI labels between English and Chinese by putting Harmony prefixes on
 * the text setters of TextMeshPro and legacy UI text. Install patches whichever setters exist.
 * Each incoming string is looked up in two ordinal maps and swapped for the active language, and
 * the component is remembered by weak reference together with its English form. When the language
 * changes, RefreshAll pushes that English text back through the same patched setters, so the
 * translation runs again. GameIsChinese supplies the automatic language choice from the game's
 * locale or the system language.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SteadyHand
{
    // Localizes the config labels (section and key names, option values and
    // entry descriptions) shown by configuration UIs. It does this by patching
    // the text setters of TextMeshPro and legacy UI text components.
    internal static class ConfigLabels
    {
        // English -> Chinese pairs. AddPair can also fill the Chinese -> English
        // direction, so a translated label can be switched back. Text found in
        // neither map is left untouched.
        private static readonly Dictionary<string, string> EnToCn = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "General", "通用" },
            { "Language", "语言" },
            { "CrystalBall", "水晶球" },
            { "DisableCameraOverride", "关闭吸视角" },
            { "Disable Camera Override", "关闭吸视角" },
            { "Hourglass", "沙漏" },
            { "DisableLookSpeedSlow", "关闭拖慢转视角" },
            { "Disable Look Speed Slow", "关闭拖慢转视角" },
            { "Auto", "自动" },
            { "Chinese", "中文" },
            { "English", "英文" },
        };

        /// <summary>
        /// Starts empty and is filled only by AddPair with bothWays, so the built-in short labels
        /// have no reverse entry. Switching them back to English relies on RefreshAll rewriting the
        /// tracked English text.
        /// </summary>
        private static readonly Dictionary<string, string> CnToEn = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// A later call with the same English text overwrites the earlier Chinese value. Null or
        /// empty text on either side adds nothing.
        /// </summary>
        internal static void AddPair(string english, string chinese, bool bothWays)
        {
            if (string.IsNullOrEmpty(english) || string.IsNullOrEmpty(chinese)) return;
            if (string.Equals(english, chinese, StringComparison.Ordinal)) return; // already equally legible
            EnToCn[english] = chinese;
            if (bothWays) CnToEn[chinese] = english;
        }

        // Components whose text was translated. RefreshAll rewrites them after
        // the language setting changes.
        private static readonly List<TrackedLabel> Tracked = new List<TrackedLabel>();
        /// <summary>
        /// Cap on Tracked; Track evicts entries once it is reached.
        /// </summary>
        private const int MaxTracked = 512;

        /// <summary>
        /// Holds the component only weakly, so tracking alone does not keep a destroyed UI object
        /// reachable.
        /// </summary>
        private sealed class TrackedLabel
        {
            internal WeakReference Target;
            internal string English;
        }

        /// <summary>
        /// Harmony prefix: __0 is the setter's string argument, passed by ref so the original
        /// setter stores the rewritten text, and __instance is the text component. A key of EnToCn
        /// is taken as English and a key of CnToEn as Chinese, so both forms are known either way.
        /// Example: the hourglass description arriving in Chinese while English is active is
        /// replaced by HourglassEn. The prefix returns void, so the original setter always runs.
        /// </summary>
        private static void Translate(ref string __0, object __instance)
        {
            if (string.IsNullOrEmpty(__0)) return;
            string text = __0;
            string english, chinese;
            if (EnToCn.TryGetValue(text, out chinese)) english = text;
            else if (CnToEn.TryGetValue(text, out english)) chinese = text;
            else return;
            // Stored before the swap, so RefreshAll can later replay the English form whichever
            // language was shown.
            Track(__instance, english);
            __0 = SteadyHandPlugin.Chinese ? chinese : english;
        }

        /// <summary>
        /// Fallback prefix without __instance: it only turns English into Chinese, never back, and
        /// tracks nothing, so RefreshAll has no components to update when this prefix is the one
        /// installed.
        /// </summary>
        private static void TranslateOnly(ref string __0)
        {
            if (string.IsNullOrEmpty(__0)) return;
            string chinese;
            if (!EnToCn.TryGetValue(__0, out chinese)) return;
            if (SteadyHandPlugin.Chinese) __0 = chinese;
        }

        /// <summary>
        /// Components are matched by reference, and one already tracked just gets its English text
        /// replaced, so each appears at most once.
        /// </summary>
        private static void Track(object instance, string english)
        {
            if (instance == null) return;
            for (int i = 0; i < Tracked.Count; i++)
            {
                object target = Tracked[i].Target.Target;
                if (target != null && target == instance)
                {
                    Tracked[i].English = english;
                    return;
                }
            }
            // At the cap, dead references are pruned first, walking backward so RemoveAt does not
            // skip entries. If all 512 are still alive, the oldest entry at index 0 is dropped to
            // make room.
            if (Tracked.Count >= MaxTracked)
            {
                for (int i = Tracked.Count - 1; i >= 0; i--)
                {
                    if (!Tracked[i].Target.IsAlive) Tracked.RemoveAt(i);
                }
                if (Tracked.Count >= MaxTracked) Tracked.RemoveAt(0);
            }
            Tracked.Add(new TrackedLabel { Target = new WeakReference(instance), English = english });
        }

        // Writes the stored English text back into every live tracked
        // component. The patched setter then translates it for the current
        // language.
        internal static void RefreshAll()
        {
            int updated = 0;
            // Walks backward because entries are removed in place. SetText assigns English through
            // the public text property, which is the patched setter, so Translate converts it for
            // the new language and updates this same entry instead of adding one.
            for (int i = Tracked.Count - 1; i >= 0; i--)
            {
                TrackedLabel entry = Tracked[i];
                object target = entry.Target.Target;
                if (target == null) { Tracked.RemoveAt(i); continue; }
                // A component whose setter throws is dropped from tracking rather than retried on
                // the next refresh.
                try { if (SetText(target, entry.English)) updated++; }
                catch (Exception ex) { Tracked.RemoveAt(i); SteadyHandPlugin.Log?.LogDebug("label refresh dropped: " + ex.GetType().Name); }
            }
            SteadyHandPlugin.Log?.LogInfo("[SteadyHand] config labels re-applied on " + updated + " component(s).");
        }

        // Cached per component type, including types without a text property.
        private static readonly Dictionary<Type, PropertyInfo> TextSetters = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// Looks up text on the runtime type and caches the result, null included, so a type
        /// without a writable text property costs one reflection lookup and then always returns
        /// false.
        /// </summary>
        private static bool SetText(object target, string english)
        {
            Type type = target.GetType();
            if (!TextSetters.TryGetValue(type, out PropertyInfo prop))
            {
                prop = type.GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                TextSetters[type] = prop;
            }
            if (prop == null || !prop.CanWrite) return false;
            prop.SetValue(target, english, null);
            return true;
        }

        // Uses the tracking prefix first. If nothing could be patched with it,
        // falls back to the plain translation prefix.
        internal static void Install(Harmony harmony)
        {
            int patched = PatchEverything(harmony, "Translate");
            if (patched == 0) patched = PatchEverything(harmony, "TranslateOnly");
            if (SteadyHandPlugin.Log == null) return;
            if (patched == 0) SteadyHandPlugin.Log.LogWarning("[SteadyHand] no text setter found - config labels stay English.");
            else SteadyHandPlugin.Log.LogInfo("[SteadyHand] config labels: " + patched + " text setter(s) patched.");
        }

        /// <summary>
        /// Patches the public text setter of one type plus each public SetText overload taking a
        /// single string, with seen stopping a MethodInfo from being patched twice in one pass. An
        /// exception is logged at debug level and ends work on this type, but patches applied
        /// before it still count.
        /// </summary>
        private static int PatchTextSetter(Harmony harmony, HarmonyMethod prefix, HashSet<MethodInfo> seen, string typeName, string assemblyName)
        {
            int count = 0;
            try
            {
                Type textType = FindType(typeName, assemblyName);
                if (textType == null) return 0;
                PropertyInfo textProperty = textType.GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                MethodInfo setter = textProperty == null ? null : textProperty.GetSetMethod();
                if (setter != null && setter.GetParameters().Length == 1 && seen.Add(setter))
                {
                    harmony.Patch(setter, prefix: prefix);
                    count++;
                }
                // Also patch the SetText(string) overloads.
                foreach (MethodInfo method in textType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.Name != "SetText") continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != 1 || parameters[0].ParameterType != typeof(string)) continue;
                    if (!seen.Add(method)) continue;
                    harmony.Patch(method, prefix: prefix);
                    count++;
                }
            }
            catch (Exception ex)
            {
                SteadyHandPlugin.Log?.LogDebug("label patch skipped for " + typeName + ": " + ex.Message);
            }
            return count;
        }

        /// <summary>
        /// The prefix is found by name among this class's non-public static methods, so the names
        /// Install passes must match Translate and TranslateOnly. A type that cannot be found adds
        /// 0; for example, without TextMeshPro loaded only UnityEngine.UI.Text can add to the
        /// count.
        /// </summary>
        private static int PatchEverything(Harmony harmony, string prefixName)
        {
            MethodInfo prefixMethod = typeof(ConfigLabels).GetMethod(prefixName, BindingFlags.NonPublic | BindingFlags.Static);
            if (prefixMethod == null) return 0;
            HarmonyMethod prefix = new HarmonyMethod(prefixMethod);
            HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
            int count = 0;
            count += PatchTextSetter(harmony, prefix, seen, "TMPro.TMP_Text", "Unity.TextMeshPro");
            count += PatchTextSetter(harmony, prefix, seen, "TMPro.TextMeshProUGUI", "Unity.TextMeshPro");
            count += PatchTextSetter(harmony, prefix, seen, "TMPro.TextMeshPro", "Unity.TextMeshPro");
            count += PatchTextSetter(harmony, prefix, seen, "UnityEngine.UI.Text", "UnityEngine.UI");
            return count;
        }

        private static Type FindType(string typeName, string assemblyName)
        {
            // Tries the assembly-qualified name first, then scans loaded assemblies whose simple
            // name equals assemblyName, and returns null if neither finds the type.
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type != null) return type;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name != assemblyName) continue;
                type = assembly.GetType(typeName, false);
                if (type != null) return type;
            }
            return null;
        }

        // Reads the game's active locale code. If it cannot be read, the
        // system language decides.
        internal static bool GameIsChinese()
        {
            try
            {
                // Reflects LocalizationManager from the game's assembly, reads a static instance
                // field or property, then follows ActiveLocale.LocaleReference.Identifier.Code. A
                // missing member anywhere yields null and any exception is swallowed, and both
                // fall through to the system language. A code such as "zh-Hans" or "ZH" gives
                // true, while "en" gives false.
                Type managerType = typeof(CrystalBallValuable).Assembly.GetType("LocalizationManager");
                if (managerType != null)
                {
                    object manager = managerType.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                        ?? managerType.GetProperty("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null);
                    if (manager != null)
                    {
                        object locale = managerType.GetProperty("ActiveLocale")?.GetValue(manager, null);
                        object localeReference = locale?.GetType().GetProperty("LocaleReference")?.GetValue(locale, null);
                        object identifier = localeReference?.GetType().GetProperty("Identifier")?.GetValue(localeReference, null);
                        string code = identifier?.GetType().GetProperty("Code")?.GetValue(identifier, null) as string;
                        if (!string.IsNullOrEmpty(code)) return code.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch
            {
            }
            SystemLanguage language = Application.systemLanguage;
            return language == SystemLanguage.Chinese
                || language == SystemLanguage.ChineseSimplified
                || language == SystemLanguage.ChineseTraditional;
        }
    }
}
