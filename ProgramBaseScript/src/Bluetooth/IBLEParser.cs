using System.Collections.Generic;

namespace Bluetooth
{
    /// <summary>
    /// Base of the parsers that SensorHandler_new hands every BLE package to; each one picks the
    /// packages of its own characteristic.
    /// </summary>
    public abstract class IBLEParser
    {
        protected string _characteristicId;

        /// <summary>
        /// DeviceName : DeviceID, the same dictionary that the accessor fills as devices are found.
        /// </summary>
        private Dictionary<string, string> _deviceIdByName;

        protected IBLEParser(string characteristicId, Dictionary<string, string> deviceIdByName)
        {
            _characteristicId = characteristicId;
            _deviceIdByName = deviceIdByName;
        }

        public abstract void Parse(BLEPackage package);

        protected bool TryGetDeviceNameByID(string deviceId, out string deviceName)
        {
            lock (_deviceIdByName)
            {
                foreach (var pair in _deviceIdByName)
                {
                    if (pair.Value == deviceId)
                    {
                        deviceName = pair.Key;
                        return true;
                    }
                }
            }

            deviceName = null;
            return false;
        }
    }
}
