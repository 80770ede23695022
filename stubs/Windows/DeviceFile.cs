// Stand-in for the Bluetooth radio: the devices in reach are read from a JSON file that a person
// writes, its path in ZBLE_DEVICES, else devices.json beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Windows.Devices
{
    internal class DeviceFile
    {
        public static List<DeviceEntry> Load()
        {
            string path = Environment.GetEnvironmentVariable("ZBLE_DEVICES");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "devices.json");
            if (!File.Exists(path))
            {
                Console.Error.WriteLine("no device file at " + path);
                return new List<DeviceEntry>();
            }
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<List<DeviceEntry>>(File.ReadAllText(path), options);
        }
    }

    internal class DeviceEntry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>null: the device reports no value.</summary>
        public bool? Connectable { get; set; }
        /// <summary>After this many ms of scanning the device turns connectable (0: never).</summary>
        public int ConnectableAfterMs { get; set; }
        /// <summary>After this many ms of scanning the device leaves (0: never).</summary>
        public int LeavesAfterMs { get; set; }
        public int IntervalMs { get; set; } = 20;
        /// <summary>The device drops its link after its last notification.</summary>
        public bool DropsAfterLast { get; set; }
        public List<ServiceEntry> Services { get; set; } = new List<ServiceEntry>();
        public List<NotificationEntry> Notifications { get; set; } = new List<NotificationEntry>();
    }

    internal class ServiceEntry
    {
        public string Uuid { get; set; }
        public List<CharacteristicEntry> Characteristics { get; set; } = new List<CharacteristicEntry>();
    }

    internal class CharacteristicEntry
    {
        public string Uuid { get; set; }
        public List<string> Properties { get; set; } = new List<string>();
    }

    internal class NotificationEntry
    {
        public string Characteristic { get; set; }
        public string Hex { get; set; }
    }
}
