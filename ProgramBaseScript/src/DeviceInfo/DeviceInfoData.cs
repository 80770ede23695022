namespace DeviceInfo
{
    /// <summary>
    /// What the application knows of one device: its link status and battery percent.
    /// </summary>
    public class DeviceInfoData
    {
        public string Name { get; private set; }
        public string Id { get; private set; }
        public ConnectStatus Status { get; private set; }
        public double Power { get; private set; }

        public DeviceInfoData(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public void SetStatus(ConnectStatus status)
        {
            Status = status;
        }

        public void SetPower(double power)
        {
            Power = power;
        }
    }
}
