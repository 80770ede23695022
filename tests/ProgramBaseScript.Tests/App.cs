/*
 * Starts the application's scene in the player with the user config and the custom body-size
 * presets the test chooses, then drives it frame by frame. UseDevices points ZBLE_DEVICES at the
 * test's sensors, and every test calls it before constructing App. Sensor builds those sensors
 * with the application's service and a list of notifications. Dispose quits the player, and that
 * is what writes the user config file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Elrizo.IIS;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The application as the host starts it, on a device file of the test's own.
/// </summary>
public sealed class App : IDisposable
{
    public const string Service = "a55c1822-d988-4167-b1aa-967ba734ede6";
    public const string ControlPoint = "a55c0001-d988-4167-b1aa-967ba734ede6";
    public const string Raw = "a55c0003-d988-4167-b1aa-967ba734ede6";
    public const string Rotation = "a55c0004-d988-4167-b1aa-967ba734ede6";

    public readonly ControllerCenter Center;
    public readonly MainView View;

    /// <summary>A sensor with the application's service; notes are (characteristic, hex) pairs.</summary>
    public static string Sensor(string name, bool drops, params string[] notes)
    {
        // Notes are read two at a time, so an odd count throws IndexOutOfRangeException on the
        // last pair.
        string json = "";
        for (int i = 0; i < notes.Length; i += 2)
            json += (i > 0 ? "," : "") + "{\"characteristic\":\"" + notes[i] + "\",\"hex\":\"" + notes[i + 1] + "\"}";
        // Every sensor built here is connectable, has a 60 ms interval and carries four
        // characteristics, one of them write-only.
        return "{\"id\":\"id-" + name + "\",\"name\":\"" + name + "\",\"connectable\":true,\"intervalMs\":60,\"dropsAfterLast\":" + (drops ? "true" : "false") +
            ",\"services\":[{\"uuid\":\"" + Service + "\",\"characteristics\":[{\"uuid\":\"" + ControlPoint + "\",\"properties\":[\"Notify\",\"Write\"]}," +
            "{\"uuid\":\"a55c0002-d988-4167-b1aa-967ba734ede6\",\"properties\":[\"Write\"]},{\"uuid\":\"" + Raw + "\",\"properties\":[\"Notify\"]}," +
            "{\"uuid\":\"" + Rotation + "\",\"properties\":[\"Notify\"]}]}],\"notifications\":[" + json + "]}";
    }

    public static void UseDevices(params string[] devices)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "[" + string.Join(",", devices) + "]");
        // Set on this process, so it stays in force for every later App until it is changed.
        Environment.SetEnvironmentVariable("ZBLE_DEVICES", file);
    }

    public static string UserConfigFile => Application.persistentDataPath + "/UserConfig.json";
    public static string CustomBodySizeFile => Application.streamingAssetsPath + "/CustomBodySize.json";

    public App(string userConfig = null, string customBodySizes = "[]")
    {
        // Deleted first, so a null userConfig means starting with no saved config at all.
        File.Delete(UserConfigFile);
        if (userConfig != null) File.WriteAllText(UserConfigFile, userConfig);
        // A null value deletes the preset file; the default "[]" keeps a file with no presets.
        if (customBodySizes == null) File.Delete(CustomBodySizeFile);
        else File.WriteAllText(CustomBodySizeFile, customBodySizes);
        Center = Scene.Load();
        View = GameObject.Find("view").GetComponent<MainView>();
        // Two frames let the scene finish starting before the test inspects it.
        Frames(2);
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Player.Frame(0.1f);
    }

    public bool RunUntil(Func<bool> condition, int milliseconds = 10000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            // The condition is checked before each frame, so a condition that is already true
            // returns at once without advancing.
            if (watch.ElapsedMilliseconds > milliseconds) return false;
            Player.Frame(0.1f);
            // The short sleep lets real time pass between frames for the separate zbletool
            // process.
            Thread.Sleep(10);
        }
        return true;
    }

    /// <summary>
    /// Calls the button's click handler with no event data. The object is found by name in the
    /// scene, so the first object with that name is the one clicked.
    /// </summary>
    public void Click(string name) => GameObject.Find(name).GetComponent<Button>().OnPointerClick(null);

    public string State => View.UIView.StateText.text;

    /// <summary>
    /// Each bulb is a child named after its segment.
    /// </summary>
    public Color Bulb(StatusBulbGroupView group, BodySegment segment) => group.transform.Find(segment.ToString()).GetComponent<Image>().color;

    public void Dispose() => Player.Quit();
}
