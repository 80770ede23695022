/*
 * Maps each body segment to the name of the device on it, one name per segment, and setting a
 * segment again replaces the old name. Both methods lock the dictionary, so they may be called
 * from any thread.
 */
using System.Collections.Generic;

/// <summary>
/// Which device name is on which body segment.
/// </summary>
[System.Serializable]
public class BodyDeviceData
{
    private Dictionary<BodySegment, string> deviceNameBySegment = new Dictionary<BodySegment, string>();

    public void SetDeviceName(BodySegment segment, string deviceName)
    {
        lock (deviceNameBySegment)
        {
            deviceNameBySegment[segment] = deviceName;
        }
    }

    public bool TryGetDeviceName(BodySegment segment, out string deviceName)
    {
        lock (deviceNameBySegment)
        {
            return deviceNameBySegment.TryGetValue(segment, out deviceName);
        }
    }
}
