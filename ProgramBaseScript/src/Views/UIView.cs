using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The model screen: the side panel, the state, the tips and the buttons that open the calibration
/// and the details view.
/// </summary>
public class UIView : MonoBehaviour
{
    public OverlayView OverlayView;
    public SidePanelView SidePanelView;
    public Button ExpandButton;
    public Button CalibrateButton;
    public TextMeshProUGUI StateText;
    public GameObject TipsPanel;
    public Button CloseTipsButton;
}
