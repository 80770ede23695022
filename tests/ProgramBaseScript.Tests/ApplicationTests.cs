/*
 * Runs the whole application against zbletool sensors defined here and checks what its views show:
 * the start-up state, scanning and auto-connecting, status bulbs and battery, bones following
 * rotations, the calibration steps, dropped devices, body-size presets, and saving the user config
 * on quit. Each test sets its devices with App.UseDevices. It then waits with RunUntil for any
 * result that depends on the sensors' timing.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The application's features, driven through ControllerCenter as the host starts it.
/// </summary>
public class ApplicationTests
{
    const string YawRotation = "0100f304353f0000000000000000f304353f";
    const string PitchRotation = "0200f304353ff304353f0000000000000000";

    /// <summary>
    /// Each sensor sends a control point note and then a rotation note; Kapture's notes differ from
    /// Gardetia's in both.
    /// </summary>
    static string Gardetia(bool drops = false) => App.Sensor("Gardetia-01", drops, App.ControlPoint, "0d4b", App.Rotation, YawRotation);
    static string Kapture(bool drops = false) => App.Sensor("Kapture-02", drops, App.ControlPoint, "0d0f", App.Rotation, PitchRotation);
    /// <summary>
    /// This device has none of the application's services, so it is never listed.
    /// </summary>
    const string Polar = "{\"id\":\"id-polar\",\"name\":\"Polar H10\",\"connectable\":true}";
    /// <summary>
    /// Pairs Gardetia-01 with body index 1 and Kapture-02 with index 2, with tips shown.
    /// </summary>
    const string Paired = "{\"showTips\":true,\"deviceSegmentPair\":[{\"bodyIndex\":1,\"deviceName\":\"Gardetia-01\"},{\"bodyIndex\":2,\"deviceName\":\"Kapture-02\"}]}";

    /// <summary>
    /// Returns false when the device has no list item, so a device that is not listed counts as not
    /// connected.
    /// </summary>
    static bool Connected(App app, string name) =>
        app.View.DetailsView.DevicesListView.transform.Find(name)?.GetComponent<DeviceItemView>().CurrentStatus == DeviceItemView.Status.Connected;

    [Fact]
    public void StartShowsDefaultBodySizeLoadsPresetsAppliesSavedConfigAndWaitsForPairing()
    {
        App.UseDevices();
        // One custom preset named Mine is added after the built-in ones.
        using (var app = new App(Paired, "[{\"name\":\"Mine\",\"isCustomize\":true,\"head\":20}]"))
        {
            Assert.StartsWith("Female150:", app.View.UIView.SidePanelView.BodySizeInfoView.Text.text);
            Assert.Equal("Mine", app.View.DetailsView.BodyManagerView.BodySizeConfigs.Last().name);
            // Body index 2 of the pairing lands on leftUpperArm.
            Assert.True(app.Center.m_BodyDeviceData.TryGetDeviceName(BodySegment.leftUpperArm, out var name) && name == "Kapture-02");
            Assert.True(app.View.UIView.TipsPanel.activeSelf);
            Assert.Equal("WaitForPairing", app.State);
        }
    }

    [Fact]
    public void DetailsViewScansListsSupportedDevicesAndAutoConnectsThem()
    {
        App.UseDevices(Gardetia(), Polar);
        using (var app = new App(Paired))
        {
            // Opening the details view starts the scan, and the paired Gardetia-01 is then
            // connected without a further click.
            app.Click("ExpandButton");
            Assert.True(app.RunUntil(() => Connected(app, "Gardetia-01")));
            Assert.Equal("Scanning", app.View.DetailsView.ScanStatusView.Text.text);
            Assert.Equal(new[] { "Gardetia-01" }, app.View.DetailsView.DevicesListView.DeviceNames);
            // The state changes one frame after the connection.
            app.Frames(1);
            Assert.Equal("NonCalibrated", app.State);

            // Scanning again must not list the device a second time.
            app.Click("ScanButton");
            Assert.Equal(new[] { "Gardetia-01" }, app.View.DetailsView.DevicesListView.DeviceNames);
        }
    }

    [Fact]
    public void BulbsBatteryAndBonesFollowThePairedSensors()
    {
        App.UseDevices(Gardetia(), Kapture());
        using (var app = new App(Paired))
        {
            var details = app.View.DetailsView.StatusBulbGroupView;
            app.Click("ExpandButton");
            // Each paired segment's bulb takes its own colour once its sensor is connected, while
            // the unpaired head stays gray.
            Assert.True(app.RunUntil(() => app.View.DetailsView.gameObject.activeSelf && app.Bulb(details, BodySegment.body) == Color.green && app.Bulb(details, BodySegment.leftUpperArm) == Color.red));
            Assert.Equal(Color.gray, app.Bulb(details, BodySegment.head));
            Assert.Equal(0.75f, app.View.DetailsView.DeviceInfoGroupView.transform.Find("Gardetia-01").Find("Battery").GetComponent<UnityEngine.UI.Image>().fillAmount);

            app.Click("DoneButton");
            var side = app.View.UIView.SidePanelView.StatusBulbGroupView;
            Assert.True(app.RunUntil(() => app.Bulb(side, BodySegment.body) == Color.green && app.Bulb(side, BodySegment.leftUpperArm) == Color.red));

            var animator = app.View.HumanBodyView.animator;
            // Each rotation note turns its segment's bone: the upper chest to 270 degrees about y,
            // the left upper arm to 90 degrees about x, each within one degree.
            Assert.True(app.RunUntil(() => Mathf.Abs(animator.GetBoneTransform(HumanBodyBones.UpperChest).eulerAngles.y - 270f) < 1f
                && Mathf.Abs(animator.GetBoneTransform(HumanBodyBones.LeftUpperArm).eulerAngles.x - 90f) < 1f));
            // The head has no sensor, so its bone never turns.
            Assert.Equal(Vector3.zero.ToString(), animator.GetBoneTransform(HumanBodyBones.Head).eulerAngles.ToString());

            // With ControllerCenter inactive, a bone reset by hand stays reset, so the bones are
            // driven only while it is active.
            app.Center.gameObject.SetActive(false);
            animator.GetBoneTransform(HumanBodyBones.UpperChest).rotation = Quaternion.identity;
            app.Frames(2);
            Assert.Equal(Vector3.zero.ToString(), animator.GetBoneTransform(HumanBodyBones.UpperChest).eulerAngles.ToString());
        }
    }

    [Fact]
    public void CalibrationRunsLPoseCountdownTPoseThenCalibrated()
    {
        App.UseDevices(Gardetia());
        using (var app = new App(Paired))
        {
            app.Click("ExpandButton");
            // The state becomes NonCalibrated once the paired sensor connects.
            Assert.True(app.RunUntil(() => app.State == "NonCalibrated"));
            app.Click("DoneButton");
            Assert.True(app.RunUntil(() => app.View.UIView.gameObject.activeSelf));

            // One frame after CalibrateButton, the state is Calibrating and the L pose is asked
            // for. NextButton leads to the T pose with its countdown, and the view closes once the
            // state is Calibrated.
            app.Click("CalibrateButton");
            app.Frames(1);
            var view = app.View.UIView.OverlayView.CalibrationView;
            Assert.Equal(("Calibrating", true), (app.State, view.TxtPose.text.StartsWith("L pose")));
            app.Click("NextButton");
            Assert.True(app.RunUntil(() => view.TxtPose.text.StartsWith("T pose")));
            Assert.True(view.ObjCountDown.activeSelf);
            Assert.True(app.RunUntil(() => app.State == "Calibrated"));
            Assert.False(view.gameObject.activeSelf);

            string warned = null;
            // Keeps only the last message logged between the two clicks. It is removed before the
            // assertion, so it catches nothing else.
            Application.LogCallback warn = (condition, stack, type) => warned = condition;
            Application.logMessageReceived += warn;
            app.Click("CalibrateButton");
            app.Click("SimpleCalibrationButton");
            Application.logMessageReceived -= warn;
            Assert.Equal("[SegmentInfoUpdater.Calibration_Simple]", warned);
        }
    }

    [Fact]
    public void ADroppedDeviceLeavesTheListAndWithNoneLeftPairingIsAwaited()
    {
        // This sensor drops its link after its last notification.
        App.UseDevices(Gardetia(drops: true));
        using (var app = new App(Paired))
        {
            app.Click("ExpandButton");
            Assert.True(app.RunUntil(() => app.State == "NonCalibrated"));
            // The dropped device leaves the list. One frame later its bulb is gray and pairing is
            // awaited again.
            Assert.True(app.RunUntil(() => !app.View.DetailsView.DevicesListView.DeviceNames.Any()));
            app.Frames(1);
            Assert.Equal(Color.gray, app.Bulb(app.View.DetailsView.StatusBulbGroupView, BodySegment.body));
            Assert.Equal("WaitForPairing", app.State);
        }
    }

    [Fact]
    public void BodySizePresetsSelectAddRenameDeleteSaveAndUpdateTheSidePanel()
    {
        App.UseDevices();
        using (var app = new App())
        {
            var manager = app.View.DetailsView.BodyManagerView;
            app.Click("ExpandButton");
            Assert.True(app.RunUntil(() => app.View.DetailsView.gameObject.activeSelf));

            // Choosing a preset fills the input fields with its sizes.
            app.Click("Female155");
            Assert.Equal("17.39", app.View.DetailsView.InputFieldGroupView.HeadField.text);
            app.Click("NewButton");
            Assert.Equal("Female155_New", manager.BodySizeConfigs.Last().name);
            Assert.True(manager.RenameField.gameObject.activeSelf);
            manager.RenameField.text = "Mine";
            // Setting text alone does not raise onEndEdit, so the end of the edit is raised by
            // hand to commit the rename.
            manager.RenameField.onEndEdit.Invoke("Mine");
            Assert.NotNull(GameObject.Find("Mine"));

            app.Click("SaveButton");
            // Only the custom preset is written to the file.
            Assert.Equal("Mine", JArray.Parse(File.ReadAllText(App.CustomBodySizeFile)).Single()["name"]);

            app.Click("Mine");
            app.Click("RemoveButton");
            // Removing asks for confirmation first, so the count drops only after ConfirmButton.
            Assert.Equal(17, manager.BodySizeConfigs.Count);
            app.Click("ConfirmButton");
            Assert.Equal(16, manager.BodySizeConfigs.Count);
            Assert.Null(GameObject.Find("Mine"));

            // A field edit reaches the side panel only after Done and then UpdateBodySizeButton.
            app.View.DetailsView.InputFieldGroupView.HeadField.text = "30";
            app.Click("DoneButton");
            Assert.True(app.RunUntil(() => app.View.UIView.gameObject.activeSelf));
            app.Click("UpdateBodySizeButton");
            Assert.Contains("head 30,", app.View.UIView.SidePanelView.BodySizeInfoView.Text.text);
        }
    }

    [Fact]
    public void QuittingSavesTheUserConfig()
    {
        App.UseDevices();
        // No using block here, because the saved file is read after Dispose.
        var app = new App(Paired);
        app.Click("CloseTipsButton");
        app.Dispose();

        var saved = JObject.Parse(File.ReadAllText(App.UserConfigFile));
        Assert.False((bool)saved["showTips"]);
        // In the saved pairing list, index 2 holds Kapture-02.
        Assert.Equal("Kapture-02", (string)saved["deviceSegmentPair"][2]["deviceName"]);
    }

    [Fact]
    public void ExpandOpensTheDetailsViewAndDoneGoesBack()
    {
        App.UseDevices();
        // With no preset file, start-up still shows the Female150 default.
        using (var app = new App(customBodySizes: null))
        {
            Assert.StartsWith("Female150:", app.View.UIView.SidePanelView.BodySizeInfoView.Text.text);
            app.Click("ExpandButton");
            // Expand hides the main view at once, but the details view appears only after later
            // frames.
            Assert.False(app.View.UIView.gameObject.activeSelf);
            Assert.True(app.RunUntil(() => app.View.DetailsView.gameObject.activeSelf));
            app.Click("DoneButton");
            Assert.False(app.View.DetailsView.gameObject.activeSelf);
            Assert.True(app.RunUntil(() => app.View.UIView.gameObject.activeSelf));
        }
    }
}
