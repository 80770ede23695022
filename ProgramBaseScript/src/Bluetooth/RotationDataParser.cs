/*
 * Decodes rotation packets into a 16-bit counter followed by a w, x, y, z quaternion. Older
 * packets from the same device are dropped, and newer ones go to the SegmentInfoUpdater singleton
 * when it exists. The characteristic and device checks run first, so the staleness check only ever
 * sees known devices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bluetooth
{
    public struct Rotation
    {
        public double timestamp;
        public float w;
        public float x;
        public float y;
        public float z;

        public void ShowLog()
        {
            Debug.LogFormat("[Rotation.ShowLog] {0}, {1}, {2}, {3}", x, y, z, w);
        }
    }

    public class RotationDataParser : IBLEParser
    {
        /// <summary>
        /// Holds the last accepted counter for each key.
        /// </summary>
        private Dictionary<string, double> _lastTimestampDict = new Dictionary<string, double>(8);

        public DataQueueByDevice<Rotation> dataQueue = new DataQueueByDevice<Rotation>();

        public RotationDataParser(string characteristicId, Dictionary<string, string> deviceIdByName) : base(
            characteristicId, deviceIdByName)
        {
        }

        public override void Parse(BLEPackage package)
        {
            string deviceName;
            if (package.characteristicUuid.Contains(_characteristicId) &&
                TryGetDeviceNameByID(package.deviceId, out deviceName))
            {
                Rotation rotation = default(Rotation);
                // This counter is unsigned, so it ranges from 0 to 65535.
                rotation.timestamp = BitConverter.ToUInt16(package.buf, 0);

                if (CheckTimestampIsNew(deviceName, rotation.timestamp))
                {
                    _lastTimestampDict[package.deviceId] = rotation.timestamp;

                    // The four floats sit at bytes 2, 6, 10 and 14, so the buffer needs at least
                    // 18 bytes.
                    rotation.w = BitConverter.ToSingle(package.buf, 2);
                    rotation.x = BitConverter.ToSingle(package.buf, 6);
                    rotation.y = BitConverter.ToSingle(package.buf, 10);
                    rotation.z = BitConverter.ToSingle(package.buf, 14);

                    if (SegmentInfoUpdater.Instance != null)
                    {
                        SegmentInfoUpdater.Instance.Update(deviceName, rotation);
                    }
                }
            }
        }

        /// <summary>
        /// The first packet seen from a device is always accepted and its counter is recorded.
        /// </summary>
        private bool CheckTimestampIsNew(string deviceName, double timeStamp)
        {
            if (!_lastTimestampDict.ContainsKey(deviceName))
            {
                _lastTimestampDict.Add(deviceName, timeStamp);
                return true;
            }

            double lastTimestamp = _lastTimestampDict[deviceName];
            // A packet is rejected only if its counter is below the last one by less than 100.
            // With a last counter of 500, a new 450 is dropped. A new 300 is kept, and so is a
            // wrap from 65530 to 5. An equal counter is accepted.
            if (lastTimestamp > timeStamp && Mathf.Abs((float) (lastTimestamp - timeStamp)) < 100f)
            {
                return false;
            }

            _lastTimestampDict[deviceName] = timeStamp;
            return true;
        }
    }
}
