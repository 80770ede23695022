/*
 * Answers status requests from two status-bulb groups, one on the side panel and one on the
 * details panel, and battery requests from the device info view. Each request passes in the view
 * that made it, so one handler serves both bulb groups. A body segment is mapped to its assigned
 * device name, and that device's connection status and battery from the model are turned into a
 * bulb state.
 */
using UnityEngine;
using static StatusBulbGroupView;

public class FetchDeviceInfoController : IController
{
    private UIView view;
    private ModelsManager models;
    private StatusBulbGroupView statusBulbGroup_sidePanel;
    private StatusBulbGroupView statusBulbGroup_detailsPanel;
    private DeviceInfoGroupView deviceInfoGroupView;

    public FetchDeviceInfoController(UIView view, DetailsView detailsView, ModelsManager models)
    {
        this.view = view;
        this.models = models;

        statusBulbGroup_sidePanel = view.SidePanelView.StatusBulbGroupView;
        statusBulbGroup_detailsPanel = detailsView.StatusBulbGroupView;
        deviceInfoGroupView = detailsView.DeviceInfoGroupView;
    }

    public override void Enable()
    {
        statusBulbGroup_sidePanel.GetDeviceRequest += GetDeviceStatus;
        statusBulbGroup_detailsPanel.GetDeviceRequest += GetDeviceStatus;

        deviceInfoGroupView.FetchBatteryRequest += GetDeviceBattery;
    }

    public override void Disable()
    {
        statusBulbGroup_sidePanel.GetDeviceRequest -= GetDeviceStatus;
        statusBulbGroup_detailsPanel.GetDeviceRequest -= GetDeviceStatus;

        deviceInfoGroupView.FetchBatteryRequest -= GetDeviceBattery;
    }

    /// <summary>
    /// Get device status and transform it to bulb status in view
    /// </summary>
    /// <param name="view">View which fetched, receives the bulb status</param>
    /// <param name="segment">Body segment</param>
    private void GetDeviceStatus(StatusBulbGroupView view, BodySegment segment)
    {
        string deviceName;
        // A segment with no assigned device shows as disconnected without asking the model.
        if (models.BodyDeviceData.TryGetDeviceName(segment, out deviceName))
        {
            double battery = models.GetDeviceBattery(deviceName);
            DeviceInfo.ConnectStatus connectStatus = models.GetDeviceStatus(deviceName);
            BulbState bulbStatus = BulbStatusConvert(battery, connectStatus);

            view.SetBulbStatus(segment, bulbStatus);
        }
        else
        {
            view.SetBulbStatus(segment, BulbState.Disconnected);
        }
    }

    /// <summary>
    /// Get current battery of selected device and update to batter bar
    /// </summary>
    /// <param name="view">The view which fetched, one and only</param>
    /// <param name="deviceName">Device name</param>
    private void GetDeviceBattery(DeviceInfoView view, string deviceName)
    {
        // Requests without a view or a device name are ignored; a device that is not connected
        // hides the power UI.
        if (view != null && !string.IsNullOrEmpty(deviceName))
        {
            if (models.GetDeviceStatus(deviceName) == DeviceInfo.ConnectStatus.connected)
            {
                double battery = models.GetDeviceBattery(deviceName);
                // Battery is divided by 100 for the bar, e.g. 75 becomes 0.75.
                view.UpdateDeviceBattery(System.Convert.ToSingle(battery / 100));
                view.ShowPowerUI();
            }
            else { view.HidePowerUI(); }
        }
    }

    private BulbState BulbStatusConvert(double battery, DeviceInfo.ConnectStatus status)
    {
        if (status == DeviceInfo.ConnectStatus.disconnect)
        {
            return BulbState.Disconnected;
        }
        else if (status == DeviceInfo.ConnectStatus.connecting)
        {
            return BulbState.Connecting;
        }
        else
        {
            // Battery only matters once connected: above 20 is Connected, so 21 shows Connected
            // and 20 shows LowBattery.
            if (battery > 20) { return BulbState.Connected; }
            else { return BulbState.LowBattery; }
        }
    }
}
