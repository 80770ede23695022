/// <summary>
/// Serializable settings: a tips flag and device-to-segment pairs.
/// </summary>
[System.Serializable]
public class UserConfig
{
    public bool showTips;
    public DeviceSegmentPair[] deviceSegmentPair;
}
