/*
 * Each frame, this keeps one DeviceInfoView child per name in the sibling DevicesListView. It
 * destroys the views of names that have left, creates views for new names, and then raises
 * FetchBatteryRequest for each one so a listener can fill its bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A battery bar for each device in the details view's list; each frame it asks for every
/// device's battery.
/// </summary>
public class DeviceInfoGroupView : MonoBehaviour
{
    public event Action<DeviceInfoView, string> FetchBatteryRequest;

    private Dictionary<string, DeviceInfoView> infoViews = new Dictionary<string, DeviceInfoView>();

    void Update()
    {
        var deviceNames = transform.parent.GetComponent<DetailsView>().DevicesListView.DeviceNames.ToList();
        // ToList copies the stale keys first, because removing from the dictionary while its key
        // collection is being enumerated throws.
        foreach (var gone in infoViews.Keys.Except(deviceNames).ToList())
        {
            Destroy(infoViews[gone].gameObject);
            infoViews.Remove(gone);
        }
        foreach (var deviceName in deviceNames)
        {
            if (!infoViews.ContainsKey(deviceName))
            {
                var info = new GameObject(deviceName);
                info.transform.SetParent(transform);
                infoViews[deviceName] = info.AddComponent<DeviceInfoView>();
            }
            FetchBatteryRequest?.Invoke(infoViews[deviceName], deviceName);
        }
    }
}
