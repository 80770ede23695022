/*
 * Exercises single scripts by building their GameObjects in code, setting serialized private
 * fields by reflection, and driving input and frames through the player. Several tests change
 * shared static state, such as Input axes, mouse buttons, the log level or Console.Out. They set
 * it back before they end, so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Bluetooth;
using Program_BaseScript;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The scripts' own rules, each through the script as Unity runs it.
/// </summary>
public class ScriptTests
{
    /// <summary>
    /// Sets a field by name, public or not. A wrong name makes GetField return null, and SetValue
    /// then throws NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// A new GameObject named after the component type, with that component added.
    /// </summary>
    static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    /// <summary>
    /// Reports Under as the only hit of every raycast, so the test chooses what the pointer is
    /// over.
    /// </summary>
    class PointerRaycaster : UnityEngine.EventSystems.BaseRaycaster
    {
        public GameObject Under;
        public override void Raycast(UnityEngine.EventSystems.PointerEventData eventData, List<UnityEngine.EventSystems.RaycastResult> results) =>
            results.Add(new UnityEngine.EventSystems.RaycastResult { gameObject = Under });
    }

    [Fact]
    public void RotationDataParser_DropsSmallBackwardStepsButTakesAWrapAround()
    {
        var pairing = new BodyDeviceData();
        pairing.SetDeviceName(BodySegment.head, "dev");
        var updater = new SegmentInfoUpdater(null);
        updater.SetDeviceSegmentBindingInfo(pairing);
        // Packets from device id "id" are matched to the device name "dev", which is paired with
        // the head.
        var parser = new RotationDataParser("a55c0004", new Dictionary<string, string> { { "dev", "id" } });
        Func<ushort, float, float> parse = (timestamp, w) =>
        {
            // An 18-byte packet with the ushort timestamp at offset 0 and the w component as a
            // float at offset 2.
            var buf = new byte[18];
            BitConverter.GetBytes(timestamp).CopyTo(buf, 0);
            BitConverter.GetBytes(w).CopyTo(buf, 2);
            parser.Parse(new BLEPackage { buf = buf, deviceId = "id", characteristicUuid = "a55c0004-d988" });
            return updater.RotationBySegment[BodySegment.head].w;
        };

        Assert.Equal(1f, parse(500, 1f));
        // 450 after 500 is a small step back, so the packet is dropped and w stays 1.
        Assert.Equal(1f, parse(450, 0.5f));
        Assert.Equal(0.5f, parse(65530, 0.5f));
        // 10 after 65530 is taken as the counter wrapping round, so 0.25 is accepted.
        Assert.Equal(0.25f, parse(10, 0.25f));
    }

    [Fact]
    public void SegmentInfoUpdater_RemapsSensorAxesAndCalibratesToTheFront()
    {
        var pairing = new BodyDeviceData();
        pairing.SetDeviceName(BodySegment.body, "dev");
        var updater = new SegmentInfoUpdater(null);
        updater.SetDeviceSegmentBindingInfo(pairing);

        // A sensor z of 1 comes out as -1 on y, which shows the axis remap.
        updater.Update("dev", new Rotation { x = 0, y = 0, z = 1, w = 0 });
        Assert.Equal(new Quaternion(0, -1, 0, 0).ToString(), updater.RotationBySegment[BodySegment.body].ToString());

        var front = Quaternion.Euler(0, 30, 0);
        updater.SetFront(front);
        var pose = Quaternion.Euler(20, 70, 10);
        updater.Update("dev", new Rotation { x = pose.x, y = pose.y, z = pose.z, w = pose.w });
        // After calibration on a pose, the same pose reads as the front direction set earlier.
        updater.Calibration_FrontDirection();
        updater.Calibration_LocalSegment();
        updater.Update("dev", new Rotation { x = pose.x, y = pose.y, z = pose.z, w = pose.w });
        Assert.Equal(front.eulerAngles.ToString(), updater.RotationBySegment[BodySegment.body].eulerAngles.ToString());
    }

    [Fact]
    public void CameraMan_TranslatesAgainstTheDragRotatesAndZoomsWithinLimits()
    {
        var man = Add<CameraMan>();
        man.Camera = man.gameObject.AddComponent<Camera>();
        var pointer = man.gameObject.AddComponent<PointerRaycaster>();
        pointer.Under = new GameObject("CastingArea");
        Set(man, "raycaster", pointer);
        Set(man, "castingArea", pointer.Under);
        man.transform.eulerAngles = new Vector3(10, 0, 0);
        man.OpenUpdate(true);

        Input.mousePosition = new Vector3(100, 0, 0);
        Input.SetMouseButton(0, true);
        Player.Frame(1f);
        // A 40-pixel drag to the left moves the camera to x 10, opposite to the drag.
        Input.mousePosition = new Vector3(60, 0, 0);
        Player.Frame(1f);
        Assert.Equal(new Vector3(10, 0, 0).ToString(), man.transform.position.ToString());
        Input.SetMouseButton(0, false);

        Input.SetMouseButton(1, true);
        Input.SetAxis("Mouse X", 5);
        Input.SetAxis("Mouse Y", -5);
        Player.Frame(0.1f);
        // With the right button held, Mouse X 5 and Mouse Y -5 each add 10 degrees, from (10, 0,
        // 0) to (20, 10, 0).
        Assert.Equal(new Vector3(20, 10, 0).ToString(), man.transform.eulerAngles.ToString());
        Input.SetMouseButton(1, false);
        Input.SetAxis("Mouse X", 0);
        Input.SetAxis("Mouse Y", 0);

        Input.SetAxis("Mouse ScrollWheel", 1);
        // Twenty frames of scrolling hold the field of view at 10 one way and at 90 the other way.
        for (int i = 0; i < 20; i++) Player.Frame(0.1f);
        Assert.Equal(10f, man.Camera.fieldOfView);
        Input.SetAxis("Mouse ScrollWheel", -1);
        for (int i = 0; i < 20; i++) Player.Frame(0.1f);
        Assert.Equal(90f, man.Camera.fieldOfView);
        // With the pointer over something other than the casting area, scrolling is ignored.
        pointer.Under = new GameObject("Panel");
        Input.SetAxis("Mouse ScrollWheel", 1);
        Player.Frame(0.1f);
        Assert.Equal(90f, man.Camera.fieldOfView);
        Input.SetAxis("Mouse ScrollWheel", 0);
        UnityEngine.Object.Destroy(man.gameObject);
    }

    [Fact]
    public void SmallCameraScripts_MoveRotateZoomAndSpin()
    {
        var move = Add<MoveCamera>();
        var rotate = Add<RotateCamera>();
        var zoom = Add<ZoomCamera>();
        var spin = Add<Rotate>();
        zoom.gameObject.AddComponent<Camera>().fieldOfView = 12;
        // rotate starts at 30 degrees of yaw.
        rotate.transform.eulerAngles = new Vector3(0, 30, 0);

        Input.mousePosition = new Vector3(0, 100, 0);
        Input.SetMouseButton(0, true);
        Input.SetMouseButton(1, true);
        Input.SetAxis("Mouse X", 10);
        Input.SetAxis("Mouse ScrollWheel", 1);
        // Two half-second frames. Between them the mouse moves from y 100 to 60, with both buttons
        // held, Mouse X at 10 and the wheel at 1.
        Player.Frame(0.5f);
        Input.mousePosition = new Vector3(0, 60, 0);
        Player.Frame(0.5f);
        Input.SetMouseButton(0, false);
        Input.SetMouseButton(1, false);
        Input.SetAxis("Mouse X", 0);
        Input.SetAxis("Mouse ScrollWheel", 0);

        // move rises 5, rotate turns 40 degrees to reach 70, the field of view goes from 12 to 7,
        // and spin reaches 100 degrees.
        Assert.Equal(new Vector3(0, 5, 0).ToString(), move.transform.position.ToString());
        Assert.Equal(70f, rotate.transform.eulerAngles.y, 3);
        Assert.Equal(7f, Camera.main.fieldOfView);
        Assert.Equal(100f, spin.transform.eulerAngles.y, 3);
        foreach (var script in new Component[] { move, rotate, zoom, spin }) UnityEngine.Object.Destroy(script.gameObject);
    }

    [Fact]
    public void ButtonColours_SelectBlocksHoverAndPressUntilDeselect_AndExtensionFollowsInteractable()
    {
        var setter = Add<ButtonColorSetter>();
        var image = setter.gameObject.AddComponent<Image>();
        Set(setter, "colorGroups", new[] { new ButtonColorSetter.ColorGroup { graphics = new Graphic[] { image },
            normalColor = Color.white, hoverColor = Color.gray, pressColor = Color.red, selectColor = Color.green } });
        setter.SetSelectColor();
        setter.SetHoverColor();
        setter.SetPressColor();
        // While the button is selected, hover and press leave the select colour in place.
        Assert.Equal(Color.green, image.color);
        setter.Deselect();
        setter.SetHoverColor();
        // After Deselect, hover applies again.
        Assert.Equal(Color.gray, image.color);

        var extension = Add<ButtonExtension>();
        var icon = extension.gameObject.AddComponent<Image>();
        var text = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
        var button = extension.gameObject.AddComponent<Button>();
        Set(extension, "button", button);
        Set(extension, "icon", icon);
        Set(extension, "text", text);
        Set(extension, "pressed", Color.red);
        extension.SetPressedColor();
        // Pressed tints both the icon and the text.
        Assert.Equal((Color.red, Color.red), (icon.color, text.color));
        button.interactable = false;
        extension.SetNormalColor();
        // With the button not interactable, SetNormalColor leaves the pressed colour in place.
        Assert.Equal(Color.red, icon.color);
    }

    [Fact]
    public void LogUtility_FiltersByLevelAndUsesTheCustomLogger_AsLogUtilityTesterShows()
    {
        var logged = new List<string>();
        Application.LogCallback collect = (condition, stack, type) => logged.Add(type + " " + condition);
        Application.logMessageReceived += collect;
        // Adding LogUtilityTester runs its own logging, which leaves the level at Error and no
        // custom logger.
        Add<LogUtilityTester>();
        Application.logMessageReceived -= collect;

        Assert.Contains("Log Log Test", logged);
        Assert.Contains("Log Logger Type: Program_BaseScript.LogUtilityTester", logged);
        Assert.Equal(LogUtility.LogType.Error, LogUtility.Level);
        Assert.Null(LogUtility.Logger);

        logged.Clear();
        Application.logMessageReceived += collect;
        // Below the Error level the warning is dropped, while the error is formatted with its
        // argument.
        LogUtility.LogWarning("hidden");
        LogUtility.LogError("shown {0}", 1);
        Application.logMessageReceived -= collect;
        Assert.Equal(new[] { "Error shown 1" }, logged);
        // Restores the level, a static value that later tests share.
        LogUtility.SetLevel(LogUtility.LogType.Log);
    }

    [Folder("Configs")]
    class Described : List<int> { }

    [Fact]
    public void Attributes_AndObjectExtension()
    {
        Assert.Equal("Configs", DescriptionAttribute.GetDescription<FolderAttribute>(typeof(Described)));
        // A missing attribute gives an empty string rather than null.
        Assert.Equal(string.Empty, DescriptionAttribute.GetDescription<DescriptionAttribute>(typeof(ScriptTests)));
        // Matches the open generic List<> through a derived class.
        Assert.True(new Described().IsGenericType(typeof(List<>)));
        Assert.False(new Described().IsGenericType(typeof(Dictionary<,>)));
    }

    [Fact]
    public void ReporterGUI_DrawsTheLogThroughItsReporter()
    {
        var gameObject = new GameObject("Reporter");
        gameObject.AddComponent<Reporter>();
        gameObject.AddComponent<ReporterGUI>();
        Debug.Log("to the reporter");
        // The reporter's drawing is expected on the console, so Console.Out is captured for one
        // frame and then restored.
        var console = Console.Out;
        var screen = new StringWriter();
        Console.SetOut(screen);
        Player.Frame(0.1f);
        Console.SetOut(console);
        UnityEngine.Object.Destroy(gameObject);
        Assert.Contains("Reporter | Log: to the reporter", screen.ToString());
    }
}
