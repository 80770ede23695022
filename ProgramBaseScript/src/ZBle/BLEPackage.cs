/*
 * Holds the data of a characteristic change and the event delegates. Discovery passes both a
 * device ID and a name, while other device events pass only the ID.
 */
namespace ZBle
{
    public struct BLEPackage
    {
        public byte[] buf;
        public string deviceId;
        public string serviceUuid;
        public string characteristicUuid;
    }

    public delegate void _OnDeviceFound(string deviceId, string deviceName);
    public delegate void _OnDeviceEvent(string deviceId);
    public delegate void _OnCharacteristicChanged(BLEPackage package);
}
