using TMPro;

/// <summary>
/// One device of the list: its name and whether it is connected.
/// </summary>
public class DeviceItemView : TextMeshProUGUI
{
    public enum Status
    {
        Found,
        Connected,
    }

    public Status CurrentStatus { get; private set; }

    public void SetStatus(Status status)
    {
        CurrentStatus = status;
        text = name + " " + status;
    }
}
