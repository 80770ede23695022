/*
 * Scans for Bluetooth LE devices with a DeviceWatcher, reports them through events, and connects
 * to devices by id. It also keeps each connected BleDevice so that Write can send data to it
 * later. Connect lets only one attempt run per id and runs BleDevice.Connect on a background task.
 * On success, RegisteredDeviceEvents replaces any earlier device with that id, hooks the status
 * and characteristic callbacks, and raises Event_DeviceConnected. Scanning keeps FoundedDevices in
 * step with the Added, Updated and Removed callbacks of the current watcher, and a stopped watcher
 * is started again. The device dictionary and the scan list are used under lock(this).
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Threading.Tasks;

namespace Nortefen
{
    public partial class BleService
	{
        public delegate void _OnCharacteristicChanged(string deviceId, string characteristicId, byte[] data);
        /// <summary>
        /// A delegate value is immutable, so each device gets the handlers assigned at the moment
        /// it registers; later changes here do not reach devices already registered.
        /// </summary>
        public _OnCharacteristicChanged Event_CharacteristicChanged;
        public delegate void _OnDeviceEvent(string deviceId);
        public _OnDeviceEvent Event_DeviceConnected;
        public _OnDeviceEvent Event_DeviceDisconnected;

        /// <summary>
        /// Created on the first Connect, and filled only by RegisteredDeviceEvents under
        /// lock(this).
        /// </summary>
        private Dictionary<string, BleDevice> bleDevicesById;

        /// <summary>
        /// Per device id, this is true while a connect attempt is running; repeated Connect calls
        /// for that id return at once. The connect tasks clear it, so it is used under its lock.
        /// </summary>
        private Dictionary<string, bool> _connectingDeviceDict = new Dictionary<string, bool>(8);

        public void Connect(string deviceId, string serviceId, string[] characteristicId)
        {
            lock (_connectingDeviceDict)
            {
                // The first call for an id adds an entry set to false.
                if(!_connectingDeviceDict.ContainsKey(deviceId))
                {
                    _connectingDeviceDict.Add(deviceId, false);
                }
                if (_connectingDeviceDict[deviceId])
                {
                    return;
                }
                // The flag is set before the lock is released, so a second caller already sees the
                // attempt as running.
                _connectingDeviceDict[deviceId] = true;
            }
            if (bleDevicesById == null)
            {
                bleDevicesById = new Dictionary<string, BleDevice>();
            }
            // A new BleDevice is built for each attempt, and it replaces any stored one only if it
            // connects.
            BleDevice myDev = new BleDevice(deviceId, serviceId, characteristicId);

            // StartNew with an async lambda finishes its outer task at the first await, and
            // nothing waits on it, so Connect returns right away.
            Task.Factory.StartNew(async () =>
            {
                if (await myDev.Connect())
                {
                    RegisteredDeviceEvents(myDev, deviceId);
                }
                // The flag is cleared after both success and failure, so a failed attempt can be
                // made again.
                lock (_connectingDeviceDict)
                {
                    _connectingDeviceDict[myDev.DeviceId] = false;
                }
            });
        }


        public void Write(string deviceId, string characteristicId, byte[] buf)
        {
            // Connect tasks store devices from other threads, so the dictionary is read under the
            // same lock.
            lock (this)
            {
                if (bleDevicesById != null && bleDevicesById.ContainsKey(deviceId))
                {
                    BleDevice device = bleDevicesById[deviceId];
                    // The write runs on a background task, so Write returns without waiting for
                    // it.
                    Task.Factory.StartNew(async () =>
                    {
                        await device.WriteValue(characteristicId, buf, true);
                    });
                }
            }
        }

        private void OnConnectionStatusChanged(BluetoothLEDevice sender, Object args)
        {
            // Other statuses raise neither event.
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                Event_DeviceDisconnected?.Invoke(sender.DeviceId);
            }
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                Event_DeviceConnected?.Invoke(sender.DeviceId);
            }
        }

        private void RegisteredDeviceEvents(BleDevice myDev, string deviceId)
        {
            // Devices that finish connecting at once swap and store under one lock.
            lock (this)
            {
                // The earlier device for this id stops listening first, so only the newest device
                // raises events.
                if (bleDevicesById.ContainsKey(deviceId))
                {
                    BleDevice dev = bleDevicesById[deviceId];
                    dev?.UnRegisterListener();
                }
                myDev.RegisterListener(this.OnConnectionStatusChanged, Event_CharacteristicChanged);

                if (bleDevicesById.ContainsKey(deviceId))
                {
                    bleDevicesById[deviceId] = myDev;
                }
                else
                {
                    bleDevicesById.Add(deviceId, myDev);
                }
            }

            // Raised after the lock is released.
            Event_DeviceConnected?.Invoke(deviceId);
        }


        public delegate void _OnDeviceWatcherEvent(string deviceId, string name);
        public _OnDeviceWatcherEvent Event_DevieceFounded;
        public _OnDeviceEvent Event_DevieceRemoved;

        /// <summary>
        /// Holds every named endpoint the current watcher reported, connectable or not. Only the
        /// connectable ones are announced through Event_DevieceFounded.
        /// </summary>
        private List<Windows.Devices.Enumeration.DeviceInformation> FoundedDevices = new List<Windows.Devices.Enumeration.DeviceInformation>();


        public bool IsScanningDevice
        {
            get
            {
                if (deviceWatcher == null)
                    return false;

                return deviceWatcher.Status == Windows.Devices.Enumeration.DeviceWatcherStatus.Started;
            }
        }

        Windows.Devices.Enumeration.DeviceWatcher deviceWatcher;
        /// <summary>
        /// These properties are requested so that they appear in each DeviceInformation.Properties.
        /// </summary>
        string[] _requestedProperties = { REQUEST_DEVICE_ADDRESS, REQUEST_ISCONNECTED, REQUEST_CONNECTABLE };

        /// <summary>
        /// The AQS query given to CreateWatcher, which filters endpoints by protocol id.
        /// </summary>
        string _aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        private static string REQUEST_DEVICE_ADDRESS = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
        private static string REQUEST_ISCONNECTED = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
        private static string REQUEST_CONNECTABLE = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
        public Windows.Devices.Enumeration.DeviceWatcherStatus Status
        {
            // Before the first scan there is no watcher; its status would be Created.
            get { return deviceWatcher?.Status ?? Windows.Devices.Enumeration.DeviceWatcherStatus.Created; }
        }



        public void StartBleDeviceWatcher()
        {
            // When a watcher exists, the old one is stopped and each listed device is dropped with
            // a removal event. The loop runs from the end so RemoveAt never shifts an entry that
            // has not been visited yet.
            if (deviceWatcher != null)
            {
                StopBleDeviceWatcher();
                for (int i = FoundedDevices.Count - 1; i >= 0; --i)
                {
                    var di = FoundedDevices[i];
                    FoundedDevices.RemoveAt(i);
                    Event_DevieceRemoved?.Invoke(di.Id);
                }
            }
            deviceWatcher =
                 Windows.Devices.Enumeration.DeviceInformation.CreateWatcher(
                         _aqsAllBluetoothLEDevices,
                         _requestedProperties,
                         Windows.Devices.Enumeration.DeviceInformationKind.AssociationEndpoint);

            // Register event handlers before starting the watcher.
            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Updated += DeviceWatcher_Updated;
            deviceWatcher.Removed += DeviceWatcher_Removed;
            deviceWatcher.Stopped += DeviceWatcher_Stopped;

            deviceWatcher.Start();
        }
        private void DeviceWatcher_Added(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformation deviceInfo)
        {
            lock (this)
            {
                // Callbacks from a watcher that has since been replaced are ignored.
                if (sender.GetHashCode() == deviceWatcher.GetHashCode())
                {
                    if (deviceInfo != null)
                    {
                        // Endpoints with no name are neither stored nor announced.
                        if (String.IsNullOrEmpty(deviceInfo.Name))
                            return;

                        // Make sure device isn't already present in the list.
                        int deviceHashCode = deviceInfo.Id.GetHashCode();
                        int size = FoundedDevices.Count;
                        for(int i = 0; i < size; ++i)
                        {
                            if (FoundedDevices[i].Id.GetHashCode() == deviceHashCode)
                                return;
                        }

                        FoundedDevices.Add(deviceInfo);
                        // A device that reports no value (null) counts as not connectable.
                        bool connectable = (bool?)deviceInfo.Properties[REQUEST_CONNECTABLE] == true;
                        // For example, a device whose property is null is stored but not
                        // announced; a later update to true announces it.
                        if (connectable)
                        {
                            Event_DevieceFounded?.Invoke(deviceInfo.Id, deviceInfo.Name);
                        }
                    }
                }
            }
        }
        private void DeviceWatcher_Updated(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformationUpdate deviceInfoUpdate)
        {
            lock (this)
            {
                if (sender.GetHashCode() == deviceWatcher.GetHashCode())
                {
                    int deviceHashCode = deviceInfoUpdate.Id.GetHashCode();
                    int size = FoundedDevices.Count;
                    for (int i = 0; i < size; ++i)
                    {
                        // Find the corresponding updated DeviceInformation in the collection.
                        Windows.Devices.Enumeration.DeviceInformation deviceInfo = FoundedDevices[i];
                        if (deviceInfo.Id.GetHashCode() == deviceHashCode)
                        {
                            // Update the updated device.
                            bool was = (bool?)deviceInfo.Properties[REQUEST_CONNECTABLE] == true;
                            deviceInfo.Update(deviceInfoUpdate);
                            bool now = (bool?)deviceInfo.Properties[REQUEST_CONNECTABLE] == true;
                            // Announces only when the value changes from false to true. A change
                            // from true to true, or from true to false, raises nothing.
                            if (now && now != was)
                                Event_DevieceFounded?.Invoke(deviceInfo.Id, deviceInfo.Name);
                            // At most one entry is updated for each callback.
                            break;
                        }
                    }
                }
            }
        }
        private void DeviceWatcher_Removed(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformationUpdate deviceInfoUpdate)
        {
            lock (this)
            {
                if (sender.GetHashCode() == deviceWatcher.GetHashCode())
                {
                    // Find the corresponding DeviceInformation in the collection and remove it.
                    int deviceHashCode = deviceInfoUpdate.Id.GetHashCode();
                    int size = FoundedDevices.Count;
                    for (int i = 0; i < size; ++i)
                    {
                        if (FoundedDevices[i].Id.GetHashCode() == deviceHashCode)
                        {
                            FoundedDevices.RemoveAt(i);
                            // The event carries the id from the update, and it is raised only if
                            // the device was in the list.
                            Event_DevieceRemoved?.Invoke(deviceInfoUpdate.Id);
                            break;
                        }
                    }
                }
            }
        }
        private void DeviceWatcher_Stopped(Windows.Devices.Enumeration.DeviceWatcher sender, object e)
        {
            // The handler runs only for the current watcher. It stops that watcher and then calls
            // StartBleDeviceWatcher, which creates and starts a new watcher.
            if (sender.GetHashCode() == deviceWatcher.GetHashCode())
            {
                StopBleDeviceWatcher();
                StartBleDeviceWatcher();
            }
        }
    }
}
