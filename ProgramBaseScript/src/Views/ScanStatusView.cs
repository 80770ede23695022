/*
 * Shows whether devices are being scanned for, as fixed text.
 */
using TMPro;
using UnityEngine;

public class ScanStatusView : MonoBehaviour
{
    public TextMeshProUGUI Text;

    public void SetScanningStatus()
    {
        Text.text = "Scanning";
    }

    public void SetNonScanningStatus()
    {
        Text.text = "Not scanning";
    }
}
