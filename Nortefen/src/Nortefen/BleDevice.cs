/*
 * Wraps one Bluetooth LE device, chosen by id. Connect opens the device, then picks the GATT
 * service whose UUID string matches the configured service id, then subscribes to each configured
 * characteristic it finds and records them in RegisteredCharByCharId. Connect must succeed before
 * RegisterListener is called, because RegisterListener uses BluetoothLeDevice and only hooks
 * characteristics that are already registered. Incoming values are turned into a message by
 * SendedCmdHelper and written through Program.Pipeclient_write. WriteValue sends bytes to a
 * registered characteristic.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Security.Cryptography;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.IO.Pipes;

namespace Nortefen
{
  public class BleDevice
  {
    public delegate void _OnCharacteristicChanged(string deviceId, string characteristicId, byte[] data);

    /// <summary>
    /// RegisterListener adds a forwarding lambda to this multicast delegate, and UnRegisterListener
    /// clears it by setting it to null.
    /// </summary>
    public _OnCharacteristicChanged Event_CharacteristicChanged;

    // This device
    public BluetoothLEDevice BluetoothLeDevice;
    public GattDeviceService DevService;

    // id for this device
    private string _deviceId;

    public string DeviceId
    {
      get { return _deviceId; }
    }

    private string _serviceId;

    /// <summary>
    /// These are the characteristic UUID strings to subscribe to. SyncCharacteristic matches them
    /// against the characteristics the device reports.
    /// </summary>
    private string[] _characteristicId;

    /// <summary>
    /// The handler is kept so that UnRegisterListener can detach the same delegate instance.
    /// </summary>
    private TypedEventHandler<BluetoothLEDevice, object> _onConnectionStatusChanged;

    // RegisteredChar
    public Dictionary<string, GattCharacteristic> RegisteredCharByCharId = new Dictionary<string, GattCharacteristic>();
    /// <summary>
    /// Holds one entry per registered characteristic id, each starting at 0.
    /// OnCharacteristicValueChanged ignores notifications from ids that are not in this table.
    /// </summary>
    private Dictionary<string, int> interlockByCharId = new Dictionary<string, int>();

    private object _lockQuaternionChanged = new object();

    /// <summary>
    /// SyncCharacteristic sets this before each subscribe call, and AddValueChangedHandler stores
    /// whatever it holds at that moment, so the two steps must stay in this order.
    /// </summary>
    private GattCharacteristic selectedCharacteristic;
    private SendedCmdHelper _sendedCmdHelper = new SendedCmdHelper();

    /// <summary>
    /// Only stores the ids; no Bluetooth call happens until Connect.
    /// </summary>
    public BleDevice(string id, string serviceId, string[] characteristicId)
    {
      _deviceId = id;
      _serviceId = serviceId;
      _characteristicId = characteristicId;

    }

    /// <summary>
    /// Needs a successful Connect first, since it dereferences BluetoothLeDevice and only iterates
    /// characteristics already in RegisteredCharByCharId.
    /// </summary>
    public void RegisterListener(TypedEventHandler<BluetoothLEDevice, object> onConnectionStatusChanged, BleService._OnCharacteristicChanged onCharacteristicChanged)
    {
      _onConnectionStatusChanged = onConnectionStatusChanged;
      BluetoothLeDevice.ConnectionStatusChanged += _onConnectionStatusChanged;

      Event_CharacteristicChanged += (deviceId, charId, data) =>
      {
        onCharacteristicChanged(deviceId, charId, data);
      };

      foreach (var ele in RegisteredCharByCharId)
      {
        var characteristic = ele.Value;
        characteristic.ValueChanged += OnCharacteristicValueChanged;
      }
    }

    /// <summary>
    /// Undoes RegisterListener: the connection handler, the value handlers and the forwarded event.
    /// </summary>
    public void UnRegisterListener()
    {
      BluetoothLeDevice.ConnectionStatusChanged -= _onConnectionStatusChanged;
      Event_CharacteristicChanged = null;

      foreach (var ele in RegisteredCharByCharId)
      {
        ele.Value.ValueChanged -= OnCharacteristicValueChanged;
      }
    }

    /// <summary>
    /// Runs the three stages in order and stops at the first failure. Each stage relies on state
    /// set by the one before it: BluetoothLeDevice first, then DevService.
    /// </summary>
    public async Task<bool> Connect()
    {
      if (!await SyncDevice())
        return false;

      if (!await SyncService())
        return false;

      if (!await SyncCharacteristic())
        return false;

      return true;
    }

    private async Task<bool> SyncDevice()
    {
      // 디바이스 연결 해제후 DevService , BluetoothLeDevice 해제, RegisteredCharByCharId 초기화
      DevService?.Dispose();
      BluetoothLeDevice?.Dispose();
      RegisteredCharByCharId.Clear();

      // FromIdAsync yields null when no device matches the id, and Connect then reports failure.
      BluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(_deviceId);
      if (BluetoothLeDevice == null)
        return false;

      return true;
    }

    private async Task<bool> SyncService()
    {
      // Uncached asks the device for its services instead of reusing cached results.
      GattDeviceServicesResult gattDeviceServicesResult = await BluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
      if (gattDeviceServicesResult.Status == GattCommunicationStatus.Success)
      {
        bool is_service_valid = false;
        foreach (GattDeviceService gattDeviceService in gattDeviceServicesResult.Services)
        {
          // The match compares hash codes of the two strings, so the configured id must be written
          // exactly as Guid.ToString renders it: lowercase, hyphenated and without braces.
          if (gattDeviceService.Uuid.ToString().GetHashCode() == _serviceId.GetHashCode())
          {
            is_service_valid = true;
            DevService = gattDeviceService;
            break;
          }
        }
        // Services not selected are released, so their handles do not keep the device connected.
        foreach (GattDeviceService gattDeviceService in gattDeviceServicesResult.Services)
        {
          if (gattDeviceService != DevService)
            gattDeviceService.Dispose();
        }
        if (!is_service_valid)
        {
          return false;
        }
      }
      else
      {
        //Device is unreachable
        return false;
      }

      return true;
    }

    /// <summary>
    /// Each discovered characteristic is checked against every configured id, and each match is
    /// subscribed. One failed subscription makes the whole Connect return false.
    /// </summary>
    private async Task<bool> SyncCharacteristic()
    {
      GattCharacteristicsResult result = await DevService.GetCharacteristicsAsync();
      if (result.Status == GattCommunicationStatus.Success)
      {
        var characteristics = result.Characteristics;
        foreach (var characteristic in characteristics)
        {
          var uuid = characteristic.Uuid;
          var uuidhashcode = uuid.ToString().GetHashCode();

          for (int i = 0; i < _characteristicId.Length; ++i)
          {
            if (uuidhashcode == _characteristicId[i].GetHashCode())
            {
              selectedCharacteristic = characteristic;
              var isSuccess = await subscribe_my_characteristics(_characteristicId[i]);

              if (!isSuccess)
              {
                return false;
              }
              else
              {
                // Waits 300 ms after each successful subscription before the next one.
                await Task.Delay(300);
              }
            }
          }
        }
      }
      else
      {
        return false;
      }

      return true;
    }


    /// <summary>
    /// Writes the descriptor as Notify when the characteristic supports it, otherwise as Indicate.
    /// Read or write-only characteristics are registered without any descriptor write. It returns
    /// false only when a descriptor write fails; a characteristic with none of these properties
    /// returns true but is not registered.
    /// </summary>
    private async Task<bool> subscribe_my_characteristics(string characteristicId)
    {
      var prop = this.selectedCharacteristic.CharacteristicProperties;
      if (prop.HasFlag(GattCharacteristicProperties.Notify))
      {
        GattClientCharacteristicConfigurationDescriptorValue notify = GattClientCharacteristicConfigurationDescriptorValue.Notify;
        var status = await this.selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(notify);
        if (status == GattCommunicationStatus.Success)
        {
          AddValueChangedHandler(characteristicId);
          return true;
        }
        else
        {
          return false;
        }
      }
      else if (prop.HasFlag(GattCharacteristicProperties.Indicate))
      {
        GattClientCharacteristicConfigurationDescriptorValue indicate = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
        var status = await this.selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(indicate);
        if (status == GattCommunicationStatus.Success)
        {
          AddValueChangedHandler(characteristicId);
          return true;
        }
        else
        {
          return false;
        }
      }
      else if (prop.HasFlag(GattCharacteristicProperties.Read) || prop.HasFlag(GattCharacteristicProperties.Write) || prop.HasFlag(GattCharacteristicProperties.WriteWithoutResponse))
      {
        AddValueChangedHandler(characteristicId);
        return true;
      }

      return true;
    }

    /// <summary>
    /// Duplicate ids are ignored, so the first characteristic registered under an id is the one
    /// that stays.
    /// </summary>
    public void AddValueChangedHandler(string characteristicId)
    {
      if (!RegisteredCharByCharId.ContainsKey(characteristicId))
      {
        RegisteredCharByCharId.Add(characteristicId, selectedCharacteristic);
        interlockByCharId[characteristicId] = 0;
      }
    }

    public void OnCharacteristicValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
    {

      // The sender's UUID string is the lookup key, so it has to equal the id string used at
      // registration.
      String characteristicId = sender.Uuid.ToString();

      var interlock = 0;

      if (interlockByCharId.TryGetValue(characteristicId, out interlock))
      {
        if (Interlocked.Exchange(ref interlock, 1) == 0)
        {
          byte[] data;
          // Copies the notification payload out of the IBuffer into a new byte array.
          CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out data);
          // SendedCmdHelper builds the outgoing message from the device id, the characteristic id
          // and the payload.
          var res = _sendedCmdHelper.RegisteredValueChanged(_deviceId, characteristicId, data);

          Program.Pipeclient_write.SendMessage(res);
          Interlocked.Exchange(ref interlock, 0);
        }
      }
    }

    /// <summary>
    /// Returns false when the id is not registered or the write status is not Success. withResponse
    /// chooses WriteWithResponse; otherwise WriteWithoutResponse is used.
    /// </summary>
    public async Task<bool> WriteValue(string charateristicId, byte[] data, bool withResponse)
    {
      GattWriteOption option = GattWriteOption.WriteWithoutResponse;
      if (withResponse)
      {
        option = GattWriteOption.WriteWithResponse;
      }

      var writer = new DataWriter();
      writer.WriteBytes(data);
      // DetachBuffer turns the written bytes into the IBuffer that the GATT write needs.
      IBuffer buffer = writer.DetachBuffer();
      if (this.RegisteredCharByCharId.ContainsKey(charateristicId))
      {
        var result = await this.RegisteredCharByCharId[charateristicId].WriteValueWithResultAsync(buffer, option);
        if (result.Status == GattCommunicationStatus.Success)
        {
          return true;
        }
        else
        {
          return false;
        }
      }

      return false;
    }
  }
}
