/*
 * Hosts two named pipes for zbletool, launches zbletool if it is not running, and turns its JSON
 * answers into device events keyed by name. A background thread waits for both pipes, sets
 * _linked, then reads each message and dispatches it by actionType, so all events are raised on
 * that thread. Send waits for the link and writes under a lock, so any thread may call it. Connect
 * registers a ManualResetEvent per device id that Dispatch sets on "connected", so the caller can
 * block for the answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Nortefen;

namespace Bluetooth.Drivers
{
    /// <summary>
    /// Reaches the sensors through zbletool: hosts the two pipes that it connects to, sends it
    /// commands and raises its answers as events by device name.
    /// </summary>
    public class ZBleAccesor : IbleAccesor
    {
        /// <summary>
        /// zbletool writes to "in" and reads from "out"; it opens its write pipe first.
        /// </summary>
        private const string PIPE_NAME_IN = "zble_serverin";
        private const string PIPE_NAME_OUT = "zble_serverout";
        /// <summary>
        /// In milliseconds, as WaitOne takes it. Connect may wait twice, once for the link and once
        /// for the answer, so it can block for up to about 20 s.
        /// </summary>
        private const int TIMEOUT = 10000;

        public event _OnDeviceEvent OnDeviceFound;
        public event _OnDeviceEvent OnConnected;
        public event _OnDeviceEvent OnDisconnected;
        public event _OnCharacteristicChanged OnCharacteristicChanged;

        // DeviceName : DeviceID, shared with the parsers
        private Dictionary<string, string> _deviceIdByName;

        private NamedPipeServerStream _pipeIn = new NamedPipeServerStream(PIPE_NAME_IN, PipeDirection.In);
        private NamedPipeServerStream _pipeOut = new NamedPipeServerStream(PIPE_NAME_OUT, PipeDirection.Out);
        private NamedPipeClient.StreamString _writer;
        private ManualResetEvent _linked = new ManualResetEvent(false);
        private object _lockForSend = new object();
        private bool _isScanning;
        // Set when zbletool could not be started or has gone; commands then fail at once.
        private volatile bool _isZBleGone;

        // DeviceID : set when that device's "connected" arrives
        private Dictionary<string, ManualResetEvent> _connectingById = new Dictionary<string, ManualResetEvent>();

        public ZBleAccesor(Dictionary<string, string> deviceIdByName)
        {
            // Kept by reference, so found devices are written into the caller's dictionary.
            _deviceIdByName = deviceIdByName;
            // The thread is a background thread, so it does not keep the process alive, and its
            // blocking waits never hold up the constructor.
            new Thread(ReadLoop) { IsBackground = true }.Start();

            // A null from LaunchZBle counts as failure; Send then returns false at once instead of
            // waiting out TIMEOUT.
            if (!ZBle_Utility.IsZBleRunning() && ZBle_Utility.LaunchZBle(true) == null)
            {
                UnityEngine.Debug.LogError($"[ZBleAccesor] zbletool could not be started from {ZBle_Utility.ZBlePath}");
                _isZBleGone = true;
            }
        }

        private void ReadLoop()
        {
            try
            {
                _pipeIn.WaitForConnection();
                _pipeOut.WaitForConnection();
                var reader = new NamedPipeClient.StreamString(_pipeIn);
                _writer = new NamedPipeClient.StreamString(_pipeOut);
                _linked.Set();

                string message;
                // An empty string from ReadString ends the loop; other messages are dispatched one
                // by one, in arrival order, on this thread.
                while ((message = reader.ReadString()) != string.Empty)
                {
                    Dispatch(JsonSerializer.Deserialize<CommandObject>(message));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The pipes were closed by SelfFinalize or zbletool ended.
            }
        }

        private void Dispatch(CommandObject command)
        {
            string deviceName;
            switch (command.actionType)
            {
                case "founded":
                    lock (_deviceIdByName)
                    {
                        // args[0] is the name. It is written before OnDeviceFound, so handlers can
                        // already look up its id, and a name seen again takes the newer id.
                        _deviceIdByName[command.args[0]] = command.deviceId;
                    }
                    OnDeviceFound?.Invoke(command.args[0]);
                    break;
                case "connected":
                    // Wakes a Connect waiting on this id. OnConnected follows only if the id is
                    // known by name, so connecting to an id never reported as found raises no
                    // event.
                    lock (_connectingById)
                    {
                        if (_connectingById.ContainsKey(command.deviceId))
                            _connectingById[command.deviceId].Set();
                    }
                    if (TryGetDeviceName(command.deviceId, out deviceName))
                        OnConnected?.Invoke(deviceName);
                    break;
                case "disconnected":
                    if (TryGetDeviceName(command.deviceId, out deviceName))
                        OnDisconnected?.Invoke(deviceName);
                    break;
                case "registered":
                    // data is Base64; only the first characteristic id is kept.
                    OnCharacteristicChanged?.Invoke(new BLEPackage
                    {
                        buf = Convert.FromBase64String(command.data),
                        deviceId = command.deviceId,
                        characteristicUuid = command.characteristicIds[0],
                    });
                    break;
            }
        }

        private bool TryGetDeviceName(string deviceId, out string deviceName)
        {
            lock (_deviceIdByName)
            {
                // Reverse lookup that scans the values. On no match, FirstOrDefault gives a
                // default pair with a null Key, hence the null test; if two names share an id, the
                // first enumerated wins.
                deviceName = _deviceIdByName.FirstOrDefault(pair => pair.Value == deviceId).Key;
            }
            return deviceName != null;
        }

        /// <summary>
        /// Waits until zbletool has connected; false when it does not in time, or when zbletool
        /// could not be started or has gone.
        /// </summary>
        private bool Send(CommandBuilder command)
        {
            // Only the first call can wait up to TIMEOUT, since _linked stays set once linked.
            if (_isZBleGone || !_linked.WaitOne(TIMEOUT))
                return false;

            try
            {
                lock (_lockForSend)
                {
                    _writer.WriteString(command.Get());
                }
            }
            catch (IOException)
            {
                // A failed write marks zbletool gone, so later commands fail without waiting.
                _isZBleGone = true;
                return false;
            }
            return true;
        }

        public void StartBleDeviceWatcher()
        {
            _isScanning = Send(new CommandBuilder().AddactionType("startscan"));
        }

        public void StopBleDeviceWatcher()
        {
            Send(new CommandBuilder().AddactionType("stopscan"));
            _isScanning = false;
        }

        public bool IsScanningDevice()
        {
            return _isScanning;
        }

        /// <summary>
        /// Blocks the calling thread until the device's "connected" arrives or the time-out passes.
        /// </summary>
        public bool Connect(string deviceId, string serviceUuid, string[] characteristicUuids)
        {
            // Registered before sending, so a "connected" that arrives right after the write is
            // not missed; a set ManualResetEvent stays set, so WaitOne still returns true.
            var connected = new ManualResetEvent(false);
            lock (_connectingById)
            {
                _connectingById[deviceId] = connected;
            }

            bool result = Send(new CommandBuilder().AddactionType("connect").AddDeviceId(deviceId)
                              .AddServiceId(serviceUuid).AddCharIds(characteristicUuids))
                          && connected.WaitOne(TIMEOUT);

            lock (_connectingById)
            {
                // Removed on every outcome; a "connected" that arrives after the time-out then
                // only raises OnConnected.
                _connectingById.Remove(deviceId);
            }
            return result;
        }

        public bool WriteData(string deviceId, string serviceId, string characteristicId, byte[] buf)
        {
            // serviceId is not put into the command; only the device, characteristic and data are
            // sent.
            return Send(new CommandBuilder().AddactionType("writedata").AddDeviceId(deviceId)
                .AddCharIds(new string[] { characteristicId }).AddData(buf));
        }

        public void SelfFinalize()
        {
            _pipeIn.Dispose();
            _pipeOut.Dispose();
            ZBle_Utility.KillZBle();
        }
    }
}
