// Stand-in for Windows.Devices.Bluetooth and its GenericAttributeProfile: a device of the device
// file, its GATT services and characteristics. Every GATT write is printed on stderr.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode { Cached, Uncached }

    public enum BluetoothConnectionStatus { Disconnected, Connected }

    public class BluetoothLEDevice : IDisposable
    {
        private readonly DeviceEntry _entry;
        private readonly List<GattDeviceService> _services;
        private int _playing;
        private bool _disposed;

        private BluetoothLEDevice(DeviceEntry entry)
        {
            _entry = entry;
            _services = entry.Services.Select(s => new GattDeviceService(this, s)).ToList();
        }

        public string DeviceId => _entry.Id;

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>Null when no device of the file has this id.</summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            var entry = DeviceFile.Load().FirstOrDefault(d => d.Id == deviceId);
            return Task.FromResult(entry == null ? null : new BluetoothLEDevice(entry));
        }

        /// <summary>A device that never turns connectable is unreachable.</summary>
        public Task<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            if (_entry.Connectable != true && _entry.ConnectableAfterMs <= 0)
                return Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Unreachable, new GattDeviceService[0]));
            ConnectionStatus = BluetoothConnectionStatus.Connected;
            return Task.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Success, _services));
        }

        /// <summary>
        /// Once a value handler is hooked, the file's notifications are sent in order, one each
        /// IntervalMs, to the subscribed characteristics.
        /// </summary>
        internal void StartNotifications()
        {
            if (Interlocked.Exchange(ref _playing, 1) == 0)
                Task.Run(Play);
        }

        private async Task Play()
        {
            foreach (var notification in _entry.Notifications)
            {
                await Task.Delay(_entry.IntervalMs);
                if (_disposed)
                    return;
                var uuid = Guid.Parse(notification.Characteristic);
                var characteristic = _services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid == uuid);
                characteristic?.Notify(Convert.FromHexString(notification.Hex.Replace(" ", "")));
            }
            if (_entry.DropsAfterLast && !_disposed)
            {
                ConnectionStatus = BluetoothConnectionStatus.Disconnected;
                ConnectionStatusChanged?.Invoke(this, null);
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable }

    [Flags]
    public enum GattCharacteristicProperties
    {
        None = 0,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

    public enum GattWriteOption { WriteWithResponse, WriteWithoutResponse }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(IReadOnlyList<GattCharacteristic> characteristics)
        {
            Characteristics = characteristics;
        }

        /// <summary>
        /// Always Success, where the real result can report Unreachable when the device cannot be
        /// reached.
        /// </summary>
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status) { Status = status; }

        public GattCommunicationStatus Status { get; }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value) { CharacteristicValue = value; }

        public IBuffer CharacteristicValue { get; }
    }

    public class GattDeviceService : IDisposable
    {
        internal GattDeviceService(BluetoothLEDevice device, ServiceEntry entry)
        {
            Uuid = Guid.Parse(entry.Uuid);
            Characteristics = entry.Characteristics.Select(c => new GattCharacteristic(device, c)).ToList();
        }

        public Guid Uuid { get; }

        internal List<GattCharacteristic> Characteristics { get; }

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return Task.FromResult(new GattCharacteristicsResult(Characteristics));
        }

        /// <summary>
        /// Does nothing, unlike the real service, whose Dispose releases its session with the
        /// device.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class GattCharacteristic
    {
        private readonly BluetoothLEDevice _device;
        private TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> _valueChanged;
        private bool _subscribed;

        internal GattCharacteristic(BluetoothLEDevice device, CharacteristicEntry entry)
        {
            _device = device;
            Uuid = Guid.Parse(entry.Uuid);
            foreach (var property in entry.Properties)
                CharacteristicProperties |= Enum.Parse<GattCharacteristicProperties>(property);
        }

        public Guid Uuid { get; }

        public GattCharacteristicProperties CharacteristicProperties { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged
        {
            add
            {
                _valueChanged += value;
                _device.StartNotifications();
            }
            remove { _valueChanged -= value; }
        }

        /// <summary>
        /// Records the subscription and reports Success even while the device is disconnected; the
        /// real call can return Unreachable.
        /// </summary>
        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            Console.Error.WriteLine("subscribe {0} {1} {2}", _device.DeviceId, Uuid, value);
            _subscribed = value != GattClientCharacteristicConfigurationDescriptorValue.None;
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        /// <summary>
        /// Ignores writeOption and decides the status only from ConnectionStatus; the real call
        /// sends with or without response as asked and can fail for other reasons.
        /// </summary>
        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value, GattWriteOption writeOption)
        {
            Console.Error.WriteLine("write {0} {1} {2}", _device.DeviceId, Uuid, Convert.ToHexString(value.Bytes).ToLowerInvariant());
            var connected = _device.ConnectionStatus == BluetoothConnectionStatus.Connected;
            return Task.FromResult(new GattWriteResult(connected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable));
        }

        internal void Notify(byte[] value)
        {
            if (_subscribed)
                _valueChanged?.Invoke(this, new GattValueChangedEventArgs(new Windows.Storage.Streams.Buffer(value)));
        }
    }
}
