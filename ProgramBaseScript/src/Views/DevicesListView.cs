/*
 * Keeps one DeviceItemView per device name, made under this object, never two for the same name.
 * Setting a status for an unknown name creates its item first; ClearNonConnected removes every
 * item whose status is not Connected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The found devices, one item each, made under this list at run time.
/// </summary>
public class DevicesListView : MonoBehaviour
{
    private Dictionary<string, DeviceItemView> items = new Dictionary<string, DeviceItemView>();

    public IEnumerable<string> DeviceNames => items.Keys;

    public void AddDeviceItem(string deviceName)
    {
        if (items.ContainsKey(deviceName)) return;

        var item = new GameObject(deviceName);
        item.transform.SetParent(transform);
        items[deviceName] = item.AddComponent<DeviceItemView>();
        items[deviceName].SetStatus(DeviceItemView.Status.Found);
    }

    public void RemoveDeviceItem(string deviceName)
    {
        if (items.TryGetValue(deviceName, out var item))
        {
            items.Remove(deviceName);
            Destroy(item.gameObject);
        }
    }

    public void SetDeviceItemStatus(string deviceName, DeviceItemView.Status status)
    {
        AddDeviceItem(deviceName);
        items[deviceName].SetStatus(status);
    }

    public void ClearNonConnected()
    {
        // The names are copied with ToList first, since removing from the dictionary while
        // enumerating it would throw.
        foreach (var name in items.Where(item => item.Value.CurrentStatus != DeviceItemView.Status.Connected).Select(item => item.Key).ToList())
        {
            RemoveDeviceItem(name);
        }
    }
}
