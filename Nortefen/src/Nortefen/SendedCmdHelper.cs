/*
 * Builds the outgoing message for each kind of BLE event. Each method starts a new CommandBuilder,
 * sets the action and the device id, adds the fields that event needs, and returns the string from
 * Get. No state is kept between calls, so the methods may be called in any order.
 */
using System;

namespace Nortefen
{
    // server에 전달 가능한 Query 제공
    class SendedCmdHelper : IDisposable
    {
        /// <summary>
        /// These values are placed in the actionType of each outgoing message.
        /// </summary>
        const string ACTION_FOUNDED = "founded";
        const string ACTION_REMOVED = "removed";
        const string ACTION_CONNECTED = "connected";
        const string ACTION_DISCONNECTED = "disconnected";
        const string ACTION_REGISTERED = "registered";

        public string DeviceFound(string deviceId, string deviceName)
        {
            // The device name travels as the only element of the args array.
            return new CommandBuilder().AddactionType(ACTION_FOUNDED).AddDeviceId(deviceId).AddArgs(new string[] { deviceName }).Get();
        }

        public string DeviceRemove(string deviceId)
        {
            return new CommandBuilder().AddactionType(ACTION_REMOVED).AddDeviceId(deviceId).Get();
        }

        public string DeviceConnected(string deviceId)
        {
            return new CommandBuilder().AddactionType(ACTION_CONNECTED).AddDeviceId(deviceId).Get();
        }

        public string DeviceDisconnected(string deviceId)
        {
            return new CommandBuilder().AddactionType(ACTION_DISCONNECTED).AddDeviceId(deviceId).Get();
        }

        public string RegisteredValueChanged(string deviceId, string characteristicId, byte[] data)
        {
            // The single characteristic id is wrapped in an array. The raw bytes are handed to
            // AddData unchanged.
            return new CommandBuilder().AddactionType(ACTION_REGISTERED).AddDeviceId(deviceId).AddCharIds(new string[] { characteristicId }).AddData(data).Get();
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        { }
    }
}
