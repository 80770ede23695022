/*
 * Connects the details panel's device list to Bluetooth scanning in the model. Showing the panel
 * starts a scan and hiding it stops one, and the scan button clears unconnected entries before
 * rescanning. Model events add, mark as connected or remove device items by name, and a polling
 * request from the view refreshes the scan status display.
 */
using UnityEngine;

public class DetailsPanelController : IController
{
    private DetailsView view;
    private ModelsManager models;
    private bool IsBleScanning = false;

    public DetailsPanelController(DetailsView view, ModelsManager models)
    {
        this.view = view;
        this.models = models;
    }

    public override void Enable()
    {
        // Handlers run in the order they were subscribed, so the list is cleared before the new
        // scan begins.
        view.OnScanButtonClick += view.DevicesListView.ClearNonConnected;
        view.OnScanButtonClick += models.StartScanningDevice;
        view.OnEnabled += models.StartScanningDevice;
        view.OnDisabled += models.StopScanningDevice;

        view.PollingBleStatusRequest += UpdateBleScanStatus;

        models.OnDeviceConnected += UpdateConnected;
        models.OnDeviceDisconnected += UpdateDisconnected;
        models.OnDeviceFounded += UpdateFoundedList;
    }

    public override void Disable()
    {
        view.OnScanButtonClick -= view.DevicesListView.ClearNonConnected;
        view.OnScanButtonClick -= models.StartScanningDevice;
        view.OnEnabled -= models.StartScanningDevice;
        view.OnDisabled -= models.StopScanningDevice;

        view.PollingBleStatusRequest -= UpdateBleScanStatus;

        models.OnDeviceConnected -= UpdateConnected;
        models.OnDeviceDisconnected -= UpdateDisconnected;
        models.OnDeviceFounded -= UpdateFoundedList;
    }

    private void UpdateConnected(string deviceName)
    {
        view.DevicesListView.SetDeviceItemStatus(deviceName, DeviceItemView.Status.Connected);
    }

    private void UpdateDisconnected(string deviceName)
    {
        view.DevicesListView.RemoveDeviceItem(deviceName);
    }

    private void UpdateFoundedList(string deviceName)
    {
        view.DevicesListView.AddDeviceItem(deviceName);
    }

    /// <summary>Poll device scanning status</summary>
    private void UpdateBleScanStatus()
    {
        // The view changes only when the model's scanning flag differs from the cached one, which
        // starts as false.
        if(IsBleScanning != models.IsBluetoothScanning)
        {
            // Update status
            IsBleScanning = models.IsBluetoothScanning;

            if(IsBleScanning) { view.ScanStatusView.SetScanningStatus(); }
            else { view.ScanStatusView.SetNonScanningStatus(); }
        }
    }
}
