/// <summary>
/// The body's main areas
/// </summary>
public enum BodySegment
{
    head = 0,
    body = 1,
    leftUpperArm = 2,
    leftLowerArm = 3,
    leftHand = 4,
    rightUpperArm = 5,
    rightLowerArm = 6,
    rightHand = 7

}

/// <summary>
/// Unlike ConnectStatus, disconnected is -1 here and connecting is 1. LowBattery is an extra fourth
/// state.
/// </summary>
public enum BulbState
{
    Disconnected = -1,
    Connected = 0,
    Connecting = 1,
    LowBattery = 2,
}

public static class PlayerPrefProperty
{
    /// <summary>
    /// Key under which a PlayerPrefs value is stored.
    /// </summary>
    public const string SHOWTIPS_INT = "showTips";
}
