/*
 * Decodes raw motion packets for one characteristic into six scaled axis values and queues them
 * under the sending device's name. Packets from other characteristics are ignored.
 */
using System;
using System.Collections.Generic;

namespace Bluetooth
{
    public class Raw6DOFDataParser : IBLEParser
    {
        public DataQueueByDevice<Raw6DOF> dataQueue = new DataQueueByDevice<Raw6DOF>();
        public Raw6DOFDataParser(string characteristicId, Dictionary<string, string> deviceIdByName) : base(
            characteristicId, deviceIdByName)
        {
        }

        public override void Parse(BLEPackage package)
        {
            if (package.characteristicUuid.Contains(_characteristicId))
            {
                Raw6DOF data = default(Raw6DOF);
                // Each axis is a signed 16-bit value at bytes 2 to 12, and bytes 0 and 1 are not
                // read. Accelerometer values are divided by 8192, so a raw 8192 gives 1.0.
                data.accelX = BitConverter.ToInt16(package.buf, 2) / 8192.0;
                data.accelY = BitConverter.ToInt16(package.buf, 4) / 8192.0;
                data.accelZ = BitConverter.ToInt16(package.buf, 6) / 8192.0;
                // Gyroscope values are divided by 16.4, so a raw 164 gives 10.0.
                data.gyroX = BitConverter.ToInt16(package.buf, 8) / 16.4;
                data.gyroY = BitConverter.ToInt16(package.buf, 10) / 16.4;
                data.gyroZ = BitConverter.ToInt16(package.buf, 12) / 16.4;

                string deviceName;
                // Packets from devices missing from the id-to-name map are decoded but not queued.
                if (TryGetDeviceNameByID(package.deviceId, out deviceName))
                {
                    dataQueue.Enqueue(deviceName, data);
                }
            }
        }
    }
}
