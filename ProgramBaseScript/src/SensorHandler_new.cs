/*
 * Manages BLE body sensors from discovery through to data. Discovery reports go through
 * CheckSupportDevice, which creates a DeviceInfoData per id and raises OnDeviceFounded. With
 * auto-connect on, that queues the name for a worker thread that connects queued devices one at a
 * time and requeues failures. The accessor's connect and disconnect callbacks keep ConnectedList
 * and device status current, and a second thread sends a battery request to each connected device
 * every second while any are connected. Each incoming characteristic package goes to all three
 * parsers, whose rotation and raw queues are exposed to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bluetooth;


using System.Collections.Concurrent;
using Bluetooth.Drivers;
using System.Threading;
using DeviceInfo;
using UnityEngine;
using System.Diagnostics;

public class SensorHandler_new : IDisposable
{


    
    #region UUID

    #region Belterex Service
    // Belterex Service
    private const string SERVICE_GARDETIA_MAIN = "a55c1822-d988-4167-b1aa-967ba734ede6";

    // notice UUID
    //An characteristic to notice the device when to start and terminate the real-time data sending.
    private const string CHARACTER_CONTROL_POINT = "a55c0001-d988-4167-b1aa-967ba734ede6";

    // An characteristic to let device to send mock data
    private const string CHARACTER_TESTING_POINT = "a55c0002-d988-4167-b1aa-967ba734ede6";

    // report UUID
    // An characteristic to report raw data from sensor
    private const string CHARACTOR_RAW_6DOF_DATA = "a55c0003-d988-4167-b1aa-967ba734ede6";

    // An characteristic to report adjusted rotation vector data to client
    private const string CHARACTOR_ROTATION_VECTOR = "a55c0004-d988-4167-b1aa-967ba734ede6";

    #endregion

    #region Kapture Service

    #endregion

    /// <summary>
    /// All four characteristics are passed to every Connect call.
    /// </summary>
    private string[] _characteristicUUIDs = new string[]{CHARACTER_CONTROL_POINT,
            CHARACTER_TESTING_POINT,
            CHARACTOR_RAW_6DOF_DATA,
            CHARACTOR_ROTATION_VECTOR};
    #endregion



    #region Supporting Device VendorKeys
    // Belterex
    private const string DEVICE_PREFIX_BELTEREX = "Gardetia";
    // Kapture
    private const string DEVICE_PREFIX_KAPTURE = "Kapture";
    #endregion

    #region Mock data

    #endregion



    // A variable to control polling sensor data
    public bool IsPollingSensorData = true;

    #region Lock

    object locker_deviceId = new object();
    #endregion

    private const string LOG_TAG = "[SensorHandler] ";

    #region Variables

    private Bluetooth.IbleAccesor bleAccesor;

    private List<string> _connectedlist = new List<string>();
    /// <summary>
    /// The lock covers only fetching the list reference; code here takes locker_connected itself
    /// around every use of the contents.
    /// </summary>
    public List<string> ConnectedList
    {
        get
        {
            lock (locker_connected)
            {
                return _connectedlist;
            }
        }
        private set
        {
            lock (locker_connected)
            {
                _connectedlist = value;
            }
        }
    }

    object locker_connected = new object();
    #endregion

    #region Thread

    private Thread _connectThread;
    private Queue<string> devicesWaitingForConnect = new Queue<string>();
    object locker_connectdevice = new object();

    private Thread _readingBatteryThread;

    #endregion

    #region Parsers
    private List<IBLEParser> parsers;

    private RotationDataParser rotationParser;
    private Raw6DOFDataParser rawDataParser;
    private BatteryParser batteryParser;
    #endregion

    #region Events

    public delegate void OnDeviceEvent(string deviceName); // delegate

    public event OnDeviceEvent OnDeviceFounded;
    public event OnDeviceEvent OnDeviceConnected;
    public event OnDeviceEvent OnDeviceDisconnected;
    #endregion

    // DeviceName : DeviceID
    private Dictionary<string, string> _deviceIdByName = new Dictionary<string, string>();

    /// <summary>
    /// Passed to the accessor and to two parsers at construction. This class only reads it, so a
    /// name needs an entry before it can be connected, powered off or polled.
    /// </summary>
    public Dictionary<string, string> DeviceIdByName
    {
        get
        {
            lock (locker_deviceId)
            {
                return _deviceIdByName;
            }
        }
        private set
        {
            lock (locker_deviceId)
            {
                _deviceIdByName = value;
            }
        }
    }



    public bool IsBluetoothScanning => bleAccesor.IsScanningDevice();
   
    #region Commands

    #endregion

    #region Battery

    /// <summary>
    /// Written to the control point of each connected device by the battery thread.
    /// </summary>
    private byte[] _readBatteryCommandData = new byte[] { 0xd, 0x0 };
    /// <summary>
    /// Milliseconds slept after each round of battery requests.
    /// </summary>
    private const int BATTERY_REQUEST_INTERVAL = 1000;

    #endregion

    #region Device Info
    object locker_deviceInfo = new object();
    /// <summary>
    /// Keyed by device id. Entries are added once per id in CheckSupportDevice and are never
    /// removed here, and the battery parser receives this dictionary at construction.
    /// </summary>
    private Dictionary<string, DeviceInfoData> _deviceInfoById = new Dictionary<string, DeviceInfoData>();
    private Dictionary<string, DeviceInfoData> DeviceInfoById
    {
        get
        {
            lock (locker_deviceInfo)
            {
                return _deviceInfoById;
            }
        }
        set
        {
            lock (locker_deviceInfo)
            {
                _deviceInfoById = value;
            }
        }
    }
    #endregion


    /// <summary>
    /// Both queues belong to parsers created in the constructor, so they can be read right after
    /// construction.
    /// </summary>
    public DataQueueByDevice<Rotation> RotationQueue => rotationParser.dataQueue;
    public DataQueueByDevice<Raw6DOF> RawDataQueue => rawDataParser.dataQueue;

    #region Initialize
    /// <summary>
    /// Create a sensor handler.
    /// </summary>
    public SensorHandler_new()
    {
        // Create ble accessor
        bleAccesor = new ZBleAccesor(DeviceIdByName);
        bleAccesor.OnDeviceFound += CheckSupportDevice;
        bleAccesor.OnConnected += SetOnConnected;
        bleAccesor.OnDisconnected += SetOnDisconnected;
        bleAccesor.OnCharacteristicChanged += ParseData;

        // Create parsers to handle responding BLE package
        parsers = new List<IBLEParser>();
        rotationParser = new RotationDataParser(CHARACTOR_ROTATION_VECTOR, DeviceIdByName);
        // The battery parser is built with the control point, the same characteristic the battery
        // request is written to.
        batteryParser = new BatteryParser(CHARACTER_CONTROL_POINT, DeviceInfoById);
        rawDataParser = new Raw6DOFDataParser(CHARACTOR_RAW_6DOF_DATA, DeviceIdByName);
        parsers.Add(rotationParser);
        parsers.Add(batteryParser);
        parsers.Add(rawDataParser);
    }


    #endregion

    #region BLE Scanning
    public void StartScanningDevice()
    {
        // Found devices arrive through CheckSupportDevice, which the constructor subscribed to the
        // accessor.
        bleAccesor.StartBleDeviceWatcher();
    }

    public void StopScanningDevice()
    {
        bleAccesor.StopBleDeviceWatcher();
    }


    #endregion

    #region Data Polling
    // Deprecated
    [Obsolete]
    public void StartPollingData()
    {

    }

    // Deprecated
    [Obsolete]
    public void StopPollingData()
    {

    }
    #endregion

    #region DATA PROCESSING

    #region Auto Connect
    public void EnableAutoConnect()
    {
        // Each call adds one more subscription, so two calls queue every found name twice; each
        // DisableAutoConnect call removes one. The worker skips names already in ConnectedList
        // when it dequeues them.
        OnDeviceFounded += ConnectDevice;
    }

    public void DisableAutoConnect()
    {
        OnDeviceFounded -= ConnectDevice;
    }
    #endregion
    #endregion

    #region Drivers etc.
    /// <summary>
    /// Call this function to connect device
    /// </summary>
    /// <param name="deviceName">Device name</param>
    public void ConnectDevice(string deviceName)
    {
        // Enqueues and starts a worker, if none is running, under the lock the worker ends under.
        lock (locker_connectdevice)
        {
            devicesWaitingForConnect.Enqueue(deviceName);

            // The worker clears _connectThread under this lock before it exits. IsAlive covers a
            // worker that ended by an exception without clearing the field.
            if (_connectThread == null || _connectThread.IsAlive == false)
            {
                _connectThread = new Thread(ConnectQueuedDevices);
                _connectThread.Start();
            }
        }
    }


    /// <summary>
    /// A thread function to manage queuing device to connect
    /// </summary>
    private void ConnectQueuedDevices()
    {
        while (true)
        {
            string deviceName;

            lock(locker_connectdevice)
            {
                // Ending under the lock lets a device queued meanwhile start a new worker.
                if (devicesWaitingForConnect.Count == 0)
                {
                    _connectThread = null;
                    return;
                }
                deviceName = devicesWaitingForConnect.Dequeue();
            }

            bool isConnected;
            lock (locker_connected)
            {
                isConnected = ConnectedList.Contains(deviceName);
            }

            if (isConnected == false)
            {
                // The name needs entries in DeviceIdByName and DeviceInfoById, which
                // CheckSupportDevice ensures for the names it reports. Otherwise the lookups throw
                // KeyNotFoundException and end the worker, and the next ConnectDevice starts a
                // fresh one.
                string deviceId = DeviceIdByName[deviceName];
                DeviceInfoById[deviceId].SetStatus(ConnectStatus.connecting);
                // After a failed attempt the status stays connecting; only SetOnConnected or a
                // disconnect changes it.
                bool connectResult = bleAccesor.Connect(deviceId, SERVICE_GARDETIA_MAIN, _characteristicUUIDs);


                if (!connectResult)  // failed
                {
                    // A failed device goes to the back of the queue with no retry limit, so other
                    // queued names are tried first and an unreachable one is retried on every
                    // pass.
                    lock (locker_connectdevice)
                    {
                        // Add back to queue
                        devicesWaitingForConnect.Enqueue(deviceName);
                    }
                }
            }


            // Pauses 20 ms between dequeues, including before a requeued failure is retried.
            Thread.Sleep(20);


        }
    }

    /// <summary>
    /// Call this function to power off ALL connected devices.
    /// </summary>
    public void PowerOff_All()
    {
        // Holds locker_connected through the whole sequence, so the connect and disconnect
        // callbacks and the battery thread wait at their own locks until the list is cleared.
        lock (locker_connected)
        {
            foreach (string deviceName in ConnectedList)
            {
                if (DeviceIdByName.ContainsKey(deviceName))
                {
                    PowerOff(deviceName);
                }
            }

            // Marks every known device disconnected, including ones that were never connected.
            foreach (var item in DeviceInfoById)
            {
                item.Value.SetStatus(ConnectStatus.disconnect);
            }

            ConnectedList.Clear();
        }
    }

    /// <summary>
    /// Call this function to power off the device
    /// </summary>
    /// <param name="deviceName">An easy-to-read device name</param>
    public void PowerOff(string deviceName)
    {
        // Throws KeyNotFoundException for a name without an id; PowerOff_All checks for the id
        // first.
        string deviceId = DeviceIdByName[deviceName];
        byte[] powerOffCommand = new byte[] { 0xA, 0xf1, 0x0 };

        // Goes to the testing-point characteristic, unlike the battery request.
        bleAccesor.WriteData(deviceId, SERVICE_GARDETIA_MAIN, CHARACTER_TESTING_POINT, powerOffCommand);
    }
    #endregion

    #region BATTERY
    public double GetDeviceBattery(string deviceName)
    {
        if (DeviceIdByName.ContainsKey(deviceName))
        {
            string deviceId = DeviceIdByName[deviceName];

            if (DeviceInfoById.ContainsKey(deviceId))
            {
                return DeviceInfoById[deviceId].Power;
            }
        }

        // -1 means the name or its info is unknown. A known device that has disconnected reports
        // 0, which SetOnDisconnected sets.
        return -1;
    }
    #endregion

    #region Device Status

    public ConnectStatus GetDeviceStatus(string deviceName)
    {
        if (DeviceIdByName.ContainsKey(deviceName))
        {
            string deviceId = DeviceIdByName[deviceName];

            if (DeviceInfoById.ContainsKey(deviceId))
            {
                return DeviceInfoById[deviceId].Status;
            }
        }

        // Unknown names report disconnect, the same as a known device that is disconnected.
        return ConnectStatus.disconnect;
    }
    #endregion

    #region Memory Clean Up
    public void Dispose()
    {
        // Clean All Objects
        bleAccesor.SelfFinalize();
        lock (locker_connected)
        {
            ConnectedList.Clear();
        }
        devicesWaitingForConnect.Clear();

        // A null thread field means no worker is running, because each worker clears its own field
        // before it returns.
        if (_connectThread != null)
        {
            _connectThread.Abort();
            _connectThread = null;
        }

        if(_readingBatteryThread != null)
        {
            _readingBatteryThread.Abort();
            _readingBatteryThread = null;
        }
    }
    #endregion

    #region internal function
    #region Parser System
    private void ParseData(BLEPackage package)
    {
        // All three parsers see every package, in list order: rotation, battery, raw.
        foreach (var parser in parsers)
        {
            // BLE Package will dispatch to the relevant parser for processing.
            parser.Parse(package);
        }

    }
    #endregion

    #region Device state callback
    /// <summary>
    /// Requires id and info entries for the name. OnDeviceConnected fires only when the name is
    /// newly added. The battery thread starts if none is running, under the lock it ends under.
    /// </summary>
    private void SetOnConnected(string deviceName)
    {
        UnityEngine.Debug.Log($"{LOG_TAG}{deviceName} Connected !");
        string deviceId = DeviceIdByName[deviceName];
        DeviceInfoById[deviceId].SetStatus(ConnectStatus.connected);

        lock (locker_connected)
        {
            // A repeated connect callback updates the status but neither duplicates the name nor
            // raises the event again.
            if (ConnectedList.Contains(deviceName) == false)
            {
                ConnectedList.Add(deviceName);
                OnDeviceConnected?.Invoke(deviceName);
            }

            if (_readingBatteryThread == null || _readingBatteryThread.IsAlive == false)
            {
                _readingBatteryThread = new Thread(SentReadBatteryCommandLoop);
                _readingBatteryThread.Start();
            }
        }
    }

    private void SetOnDisconnected(string deviceName)
    {
        UnityEngine.Debug.Log($"{LOG_TAG}{deviceName} Disconnected !");
        string deviceId = DeviceIdByName[deviceName];
        DeviceInfoById[deviceId].SetStatus(ConnectStatus.disconnect);
        // Power is reset so that GetDeviceBattery reports 0 rather than the last reading.
        DeviceInfoById[deviceId].SetPower(0);

        lock (locker_connected)
        {
            ConnectedList.Remove(deviceName);
        }
        // Raised outside the lock, even when the name was not in the list. The battery thread
        // drops the name on its next copy and stops once the list is empty.
        OnDeviceDisconnected?.Invoke(deviceName);
    }
    #endregion

    private void CheckSupportDevice(string deviceName)
    {
        // An ordinal substring test, so a name with either prefix anywhere in it passes.
        if (deviceName.Contains(DEVICE_PREFIX_BELTEREX) || deviceName.Contains(DEVICE_PREFIX_KAPTURE))
        {
            // Names whose id is not yet in DeviceIdByName are ignored, and OnDeviceFounded is not
            // raised.
            if (DeviceIdByName.ContainsKey(deviceName))
            {
                string deviceId = DeviceIdByName[deviceName];

                if (DeviceInfoById.ContainsKey(deviceId) == false)
                {
                    DeviceInfoById.Add(deviceId, new DeviceInfoData(deviceName, deviceId));
                }
                // Raised on every report of a supported device, not only the first, so with
                // auto-connect a name can be queued more than once.
                OnDeviceFounded?.Invoke(deviceName);
            }
        }
    }

    private void SentReadBatteryCommandLoop()
    {
        while (true)
        {
            // Iterates a copy, so connects and disconnects during the writes cannot break the
            // enumeration. The loop ends under the lock that a connect starts a new one under.
            List<string> connectedList;
            lock (locker_connected)
            {
                if (ConnectedList.Count == 0)
                {
                    _readingBatteryThread = null;
                    return;
                }
                connectedList = new List<string>(ConnectedList);
            }
            foreach(var devicename in connectedList)
            {
                // A name that disconnected after the copy still gets a request; its id lookup
                // still succeeds because nothing here removes ids.
                SentReadBatteryCommand(devicename);
            }

            // One round runs per second plus write time. After the last device disconnects, the
            // loop ends at its next check.
            Thread.Sleep(BATTERY_REQUEST_INTERVAL);
        }
    }

    private void SentReadBatteryCommand(string deviceName)
    {
        string deviceId = DeviceIdByName[deviceName];
        bleAccesor.WriteData(deviceId, SERVICE_GARDETIA_MAIN, CHARACTER_CONTROL_POINT, _readBatteryCommandData);
    }
    #endregion
}
