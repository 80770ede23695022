/*
 * Defines what a Bluetooth backend must offer: start and stop scanning, connect to several
 * characteristics of one service, and write bytes. Results come back through events, and incoming
 * characteristic data arrives as a BLEPackage naming its device, service and characteristic.
 */
using UnityEngine;

namespace Bluetooth
{
    public struct BLEPackage
    {
        public byte[] buf;
        public string deviceId;
        public string serviceUuid;
        public string characteristicUuid;
    }

    /// <summary>
    /// Device events here pass only one string, unlike ZBle, which passes an ID and a name on
    /// discovery.
    /// </summary>
    public delegate void _OnDeviceEvent(string deviceName);
    public delegate void _OnCharacteristicChanged(BLEPackage package);

    public interface IbleAccesor
    {

        event _OnDeviceEvent OnDeviceFound;
        event _OnDeviceEvent OnConnected;
        event _OnDeviceEvent OnDisconnected;
        event _OnCharacteristicChanged OnCharacteristicChanged;

        void StartBleDeviceWatcher();
        void StopBleDeviceWatcher();
        bool IsScanningDevice();
        bool Connect(string deviceId, string serviceUuid, string[] characteristicUuids);
        bool WriteData(string deviceId, string serviceId, string characteristicId, byte[] buf);
        void SelfFinalize();
    }
}
