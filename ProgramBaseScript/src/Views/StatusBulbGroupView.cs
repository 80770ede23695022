/*
 * Creates one Image per BodySegment value under this object on Awake. Each Update raises
 * GetDeviceRequest for every segment, passing itself, so a handler can answer through
 * SetBulbStatus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bulb per body segment; each frame it asks for every segment's status.
/// </summary>
public class StatusBulbGroupView : MonoBehaviour
{
    public event Action<StatusBulbGroupView, BodySegment> GetDeviceRequest;

    private Dictionary<BodySegment, Image> bulbs = new Dictionary<BodySegment, Image>();

    void Awake()
    {
        foreach (BodySegment segment in Enum.GetValues(typeof(BodySegment)))
        {
            var bulb = new GameObject(segment.ToString());
            bulb.transform.SetParent(transform);
            bulbs[segment] = bulb.AddComponent<Image>();
        }
    }

    void Update()
    {
        foreach (var segment in bulbs.Keys)
        {
            GetDeviceRequest?.Invoke(this, segment);
        }
    }

    public void SetBulbStatus(BodySegment segment, BulbState state)
    {
        switch (state)
        {
            case BulbState.Connected: bulbs[segment].color = Color.green; break;
            case BulbState.Connecting: bulbs[segment].color = Color.yellow; break;
            case BulbState.LowBattery: bulbs[segment].color = Color.red; break;
            // Any state other than the three named ones shows gray.
            default: bulbs[segment].color = Color.gray; break;
        }
    }
}
