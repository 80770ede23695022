/*
 * Holds the shared model and forwards sensor work to SensorHandler_new and segment work to
 * SegmentInfoUpdater. The handler's device events are re-raised through
 * UnityThread.ExecuteInUpdate, so subscribers get them in a later Update on the main thread, not
 * on the thread that raised them. They run only once a UnityThread component exists. Body size
 * presets live in a list kept here, and each change raises OnBodySizeConfigChanged.
 */
using System;
using System.Collections.Generic;
using DeviceInfo;
using UnityEngine;

/// <summary>
/// The model that every controller reads: the sensors, the segment rotations and the body size
/// presets. Device events are raised on the main thread, since views may only be touched there.
/// </summary>
public class ModelsManager : IDisposable
{
    private SensorHandler_new sensorHandler;
    private SegmentInfoUpdater segmentInfoUpdater;

    public event SensorHandler_new.OnDeviceEvent OnDeviceFounded;
    public event SensorHandler_new.OnDeviceEvent OnDeviceConnected;
    public event SensorHandler_new.OnDeviceEvent OnDeviceDisconnected;

    public event Action OnBodySizeConfigChanged;
    public event Action OnBodySizeConfigInit;

    public BodyDeviceData BodyDeviceData { get; private set; }
    public Dictionary<BodySegment, Quaternion> LocalRotationBySegment { get; set; }
    public List<BodySizeConfig> BodySizeConfigList { get; private set; }
    public int DefaultBodySizeIndex { get; set; }

    /// <summary>
    /// Nothing opens a deploy port yet, so this stays false.
    /// </summary>
    public bool IsDeployPortConnect { get; set; }

    public ModelsManager()
    {
        sensorHandler = new SensorHandler_new();
        // Built on the handler's queue, so rotations flow from the handler to the updater without
        // passing through this class.
        segmentInfoUpdater = new SegmentInfoUpdater(sensorHandler.RotationQueue);

        // deviceName is captured by the lambda, and the event is read only when the action runs,
        // so a subscriber added before that Update still gets it.
        sensorHandler.OnDeviceFounded += deviceName => UnityThread.ExecuteInUpdate(() => OnDeviceFounded?.Invoke(deviceName));
        sensorHandler.OnDeviceConnected += deviceName => UnityThread.ExecuteInUpdate(() => OnDeviceConnected?.Invoke(deviceName));
        sensorHandler.OnDeviceDisconnected += deviceName => UnityThread.ExecuteInUpdate(() => OnDeviceDisconnected?.Invoke(deviceName));
    }

    #region Sensors
    public void SetBodyDeviceData(BodyDeviceData bodyDeviceData)
    {
        BodyDeviceData = bodyDeviceData;
        segmentInfoUpdater.SetDeviceSegmentBindingInfo(bodyDeviceData);
    }

    public void EnableAutoConnectDevice() => sensorHandler.EnableAutoConnect();
    public void StartScanningDevice() => sensorHandler.StartScanningDevice();
    public void StopScanningDevice() => sensorHandler.StopScanningDevice();
    public bool IsBluetoothScanning => sensorHandler.IsBluetoothScanning;
    public List<string> ConnectedList => sensorHandler.ConnectedList;
    public double GetDeviceBattery(string deviceName) => sensorHandler.GetDeviceBattery(deviceName);
    public ConnectStatus GetDeviceStatus(string deviceName) => sensorHandler.GetDeviceStatus(deviceName);

    public void StopUpdateSensorAndSegment()
    {
        sensorHandler.IsPollingSensorData = false;
        segmentInfoUpdater.StopUpdate();
    }

    public void Dispose() => sensorHandler.Dispose();
    #endregion

    #region Segments and calibration
    public Dictionary<BodySegment, Quaternion> RotationBySegment => segmentInfoUpdater.RotationBySegment;
    public void SetFront(Quaternion front) => segmentInfoUpdater.SetFront(front);
    public void Calibration_Front() => segmentInfoUpdater.Calibration_FrontDirection();
    public void Calibration_Local() => segmentInfoUpdater.Calibration_LocalSegment();
    public void SimpleCalibration() => segmentInfoUpdater.Calibration_Simple();
    #endregion

    #region Body size configs
    /// <summary>
    /// Starts from the preset list; OnBodySizeConfigInit then lets the custom presets be added.
    /// </summary>
    public void InitBodySizeConfigList()
    {
        // Replaces the list reference, dropping presets added earlier. Changed fires before Init,
        // so Changed listeners first see only the presets.
        BodySizeConfigList = BodySizeConfigs.Get();
        OnBodySizeConfigChanged?.Invoke();
        OnBodySizeConfigInit?.Invoke();
    }

    public void AddBodySizeConfig(BodySizeConfig config)
    {
        // Add, Remove and Rename need InitBodySizeConfigList first, since the list is null until
        // then. A bad index throws ArgumentOutOfRangeException, and then no event is raised.
        BodySizeConfigList.Add(config);
        OnBodySizeConfigChanged?.Invoke();
    }

    public void RemoveBodySizeConfig(int index)
    {
        BodySizeConfigList.RemoveAt(index);
        OnBodySizeConfigChanged?.Invoke();
    }

    public void RenameBodySizeConfig(int index, string name)
    {
        // The preset is changed in place, so the new name shows wherever the same object is held.
        BodySizeConfigList[index].name = name;
        OnBodySizeConfigChanged?.Invoke();
    }
    #endregion
}
