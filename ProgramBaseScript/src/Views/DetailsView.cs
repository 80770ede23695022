using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The details screen: devices, their status and battery, and the body size presets. It scans
/// while it is open.
/// </summary>
public class DetailsView : MonoBehaviour
{
    public Button DoneButton;
    public Button ScanButton;
    public DetailsOverlayView OverlayView;
    public BodyManagerView BodyManagerView;
    public InputFieldGroupView InputFieldGroupView;
    public StatusBulbGroupView StatusBulbGroupView;
    public DeviceInfoGroupView DeviceInfoGroupView;
    public DevicesListView DevicesListView;
    public ScanStatusView ScanStatusView;

    public event Action OnScanButtonClick;
    public event Action OnEnabled;
    public event Action OnDisabled;
    public event Action PollingBleStatusRequest;

    void Awake()
    {
        ScanButton.onClick.AddListener(() => OnScanButtonClick?.Invoke());
    }

    void OnEnable()
    {
        OnEnabled?.Invoke();
    }

    void OnDisable()
    {
        OnDisabled?.Invoke();
    }

    void Update()
    {
        PollingBleStatusRequest?.Invoke();
    }
}
