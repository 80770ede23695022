using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One device's battery bar, shown while the device is connected.
/// </summary>
public class DeviceInfoView : MonoBehaviour
{
    private GameObject power;
    private Image bar;

    void Awake()
    {
        power = new GameObject("Battery");
        power.transform.SetParent(transform);
        power.SetActive(false);
        bar = power.AddComponent<Image>();
    }

    /// <summary>0 to 1.</summary>
    public void UpdateDeviceBattery(float battery)
    {
        bar.fillAmount = battery;
    }

    public void ShowPowerUI()
    {
        power.SetActive(true);
    }

    public void HidePowerUI()
    {
        power.SetActive(false);
    }
}
