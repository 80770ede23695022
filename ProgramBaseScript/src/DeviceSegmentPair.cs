/// <summary>
/// One saved pairing: bodyIndex is a BodySegment value.
/// </summary>
[System.Serializable]
public class DeviceSegmentPair
{
    public int bodyIndex;
    public string deviceName;
}
