// Stand-in for Windows.Devices.Enumeration: a watcher that reports the device file's devices,
// with IsConnectable as a bool property (null when the device reports no value).
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Devices;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceWatcherStatus { Created, Started, Stopped }

    public enum DeviceInformationKind { AssociationEndpoint }

    public class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(string id, Dictionary<string, object> properties)
        {
            Id = id;
            Properties = properties;
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
    }

    public class DeviceInformation
    {
        internal const string IsConnectable = "System.Devices.Aep.Bluetooth.Le.IsConnectable";
        private readonly Dictionary<string, object> _properties;

        internal DeviceInformation(DeviceEntry entry)
        {
            Id = entry.Id;
            Name = entry.Name ?? "";
            _properties = new Dictionary<string, object> { { IsConnectable, entry.Connectable } };
        }

        public string Id { get; }
        public string Name { get; }
        public IReadOnlyDictionary<string, object> Properties => _properties;

        /// <summary>
        /// Ignores the filter, the extra properties and the kind, so every device of the file is
        /// reported; the real watcher reports only matching devices and requested properties.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }

        public void Update(DeviceInformationUpdate updateInfo)
        {
            foreach (var property in updateInfo.Properties)
                _properties[property.Key] = property.Value;
        }
    }

    public class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        /// <summary>
        /// Reports every device of the file on a worker thread, then a device's later change
        /// (connectable, or gone) after its delay, while the watcher runs.
        /// </summary>
        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            var devices = DeviceFile.Load();
            Task.Run(() =>
            {
                foreach (var device in devices)
                {
                    if (Status == DeviceWatcherStatus.Started)
                        Added?.Invoke(this, new DeviceInformation(device));
                }
                foreach (var device in devices)
                {
                    var connectable = new Dictionary<string, object> { { DeviceInformation.IsConnectable, true } };
                    if (device.ConnectableAfterMs > 0)
                        _ = Later(device.ConnectableAfterMs, () => Updated?.Invoke(this, new DeviceInformationUpdate(device.Id, connectable)));
                    if (device.LeavesAfterMs > 0)
                        _ = Later(device.LeavesAfterMs, () => Removed?.Invoke(this, new DeviceInformationUpdate(device.Id, new Dictionary<string, object>())));
                }
            });
        }

        private async Task Later(int milliseconds, System.Action report)
        {
            await Task.Delay(milliseconds);
            if (Status == DeviceWatcherStatus.Started)
                report();
        }

        public void Stop()
        {
            // Stops at once and raises Stopped synchronously; the real watcher passes through a
            // Stopping status first.
            if (Status != DeviceWatcherStatus.Started)
                return;
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
