/*
 * Updates the battery percent of a device that is already known. The dictionary is held by
 * reference, so entries the caller adds later are found too. The base gets no name dictionary, so
 * devices are looked up by id only.
 */
using System.Collections.Generic;
using DeviceInfo;

namespace Bluetooth
{
    /// <summary>
    /// A control-point notification that starts with the read-battery opcode carries the battery
    /// percent in its second byte.
    /// </summary>
    public class BatteryParser : IBLEParser
    {
        private const byte OPCODE_READ_BATTERY = 0x0d;

        private Dictionary<string, DeviceInfoData> _deviceInfoById;

        public BatteryParser(string characteristicId, Dictionary<string, DeviceInfoData> deviceInfoById) : base(
            characteristicId, null)
        {
            _deviceInfoById = deviceInfoById;
        }

        public override void Parse(BLEPackage package)
        {
            DeviceInfoData deviceInfo;
            // The package's uuid only has to contain the characteristic id. The length check keeps
            // buf[1] in range, and packages from unknown devices are ignored. For example, buf
            // {0x0d, 0x57} sets Power to 87.
            if (package.characteristicUuid.Contains(_characteristicId) && package.buf.Length >= 2 &&
                package.buf[0] == OPCODE_READ_BATTERY && _deviceInfoById.TryGetValue(package.deviceId, out deviceInfo))
            {
                deviceInfo.SetPower(package.buf[1]);
            }
        }
    }
}
