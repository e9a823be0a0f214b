// Host example: plays BepInEx's and the game's part with the stand-ins in stubs/, so that each of
// SteadyHand's jobs can be run by hand. Start: dotnet run --project examples/Host [-- <locale code>],
// then type one command a line (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using SteadyHand;
using TMPro;
using UnityEngine;

/// <summary>
/// The game object fields reset before each command: the player has look speed 1 and no camera
/// target, and the hourglass has not run its slow motion.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        // Its Awake sets PlayerController.instance, which both StateActive methods write through,
        // so the player must exist before the crystal or hourglass command runs.
        PlayerController player = new GameObject().AddComponent<PlayerController>();
        GameObject ballObject = new GameObject();
        CrystalBallValuable ball = ballObject.AddComponent<CrystalBallValuable>();
        // The grab state sits on the ball's own GameObject, so GetComponent<PhysGrabObject>()
        // called on the ball returns it.
        PhysGrabObject grab = ballObject.AddComponent<PhysGrabObject>();
        ValuableWizardTimeGlass hourglass = new GameObject().AddComponent<ValuableWizardTimeGlass>();
        // The locale is set before the plugin is attached, so it is already in place when the
        // plugin's Awake runs.
        if (args.Length > 0)
            new GameObject().AddComponent<LocalizationManager>().ActiveLocale = new Locale(args[0]);

        // Loaded as BepInEx loads a plugin: attaching it runs Awake.
        SteadyHandPlugin plugin = new GameObject().AddComponent<SteadyHandPlugin>();

        // The open configuration menu: section, key, value and description labels of each entry.
        List<TMP_Text[]> menu = null;
        string line;
        // ReadLine returns null at end of input, which ends the loop and the program.
        while ((line = Console.ReadLine()) != null)
        {
            // A count of 2 keeps the command word apart and the rest of the line whole: "label
            // Crystal Ball" gives "label" and "Crystal Ball".
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            // Each frame starts from the player's normal state.
            player.lookSpeed = 1f;
            player.cameraTarget = null;
            // Clearing the flag here means the hourglass command reports only whether this call's
            // StateActive set it.
            hourglass.slowMotion = false;
            switch (words[0])
            {
                case "hold":
                case "drop":
                    grab.grabbedLocal = words[0] == "hold";
                    Console.WriteLine(grab.grabbedLocal ? "the local player holds the crystal ball" : "the local player lets go of the crystal ball");
                    break;
                case "crystal":
                    ball.StateActive();
                    // cameraTarget was cleared above, so "yes" can only come from this StateActive
                    // call.
                    Console.WriteLine("camera pulled into the ball: " + (player.cameraTarget == ball ? "yes" : "no"));
                    break;
                case "hourglass":
                    hourglass.StateActive();
                    // The tests expect look speed 1 with slow motion "yes" while the hourglass
                    // option is on, and 0.1 once it is off.
                    Console.WriteLine($"look speed {player.lookSpeed}, hourglass slow motion ran: {(hourglass.slowMotion ? "yes" : "no")}");
                    break;
                case "look":
                    // A direct call, not made by the hourglass; the tests expect it to take effect
                    // in either setting.
                    player.OverrideLookSpeed(0.1f);
                    Console.WriteLine($"look speed {player.lookSpeed}");
                    break;
                case "menu":
                    // Rows follow the order of Config.Entries, so Set can use an entry's index as
                    // its row; each text goes through the TMP_Text setter, as in a real menu.
                    menu = plugin.Config.Entries.Select(entry => new[]
                    {
                        Label(entry.Section), Label(entry.Key), Label(entry.BoxedValue.ToString()), Label(entry.Description.Description),
                    }).ToList();
                    PrintMenu(menu);
                    break;
                case "set":
                    // The arguments are split again, so a value containing spaces fails the
                    // three-word check in Set.
                    Set(plugin.Config, rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), menu);
                    break;
                case "label":
                    Console.WriteLine("label shows: " + Label(rest).text);
                    break;
                default:
                    Console.WriteLine("error: unknown command '" + words[0] + "' (hold, drop, crystal, hourglass, look, menu, set, label)");
                    break;
            }
        }
    }

    // A text component of the configuration UI, given its text as such a UI does.
    private static TMP_Text Label(string text)
    {
        TMP_Text label = new GameObject().AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    private static void Set(ConfigFile config, string[] words, List<TMP_Text[]> menu)
    {
        if (words.Length != 3)
        {
            Console.WriteLine("error: usage: set <section> <key> <value>");
            return;
        }
        // The index found here is also the entry's row in menu, since both follow Entries order.
        int index = config.Entries.ToList().FindIndex(e => e.Section == words[0] && e.Key == words[1]);
        if (index < 0)
        {
            Console.WriteLine($"error: no entry {words[0]}/{words[1]}");
            return;
        }
        ConfigEntryBase entry = config.Entries[index];
        object value = null;
        // Only bool and enum settings can be set; for any other type value stays null. Enum names
        // must match exactly, so Enum.Parse is only given a known name.
        if (entry.SettingType == typeof(bool) && bool.TryParse(words[2], out bool flag)) value = flag;
        else if (entry.SettingType.IsEnum && Enum.GetNames(entry.SettingType).Contains(words[2]))
            value = Enum.Parse(entry.SettingType, words[2]);
        if (value == null)
        {
            Console.WriteLine($"error: '{words[2]}' is not a value of {words[0]}/{words[1]} ({entry.SettingType.Name})");
            return;
        }
        // Goes through Value, which raises SettingChanged only when the new value differs from the
        // old one.
        entry.BoxedValue = value;
        if (menu == null)
        {
            Console.WriteLine($"{entry.Section}/{entry.Key} = {entry.BoxedValue}");
            return;
        }
        // Only the value column is written here; the tests expect the plugin itself to rewrite
        // tracked labels when the language changes.
        menu[index][2].text = entry.BoxedValue.ToString();
        PrintMenu(menu);
    }

    private static void PrintMenu(List<TMP_Text[]> menu)
    {
        // Columns are section, key, value and description, in the order the menu command builds
        // them.
        foreach (TMP_Text[] labels in menu)
            Console.WriteLine($"  [{labels[0].text}] {labels[1].text} = {labels[2].text} : {labels[3].text}");
    }
}
