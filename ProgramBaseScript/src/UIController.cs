using UnityEngine;

/// <summary>
/// Shows the current state, opens the calibration view from the calibrate button, and shows the
/// tips panel until the user turns the tips off.
/// </summary>
public class UIController : IController
{
    private UIView view;
    private ModelsManager models;

    public UIController(UIView view, ModelsManager models)
    {
        this.view = view;
        this.models = models;
    }

    public override void Enable()
    {
        view.CalibrateButton.onClick.AddListener(OpenCalibration);
        view.CloseTipsButton.onClick.AddListener(CloseTips);
    }

    public override void Disable()
    {
        view.CalibrateButton.onClick.RemoveListener(OpenCalibration);
        view.CloseTipsButton.onClick.RemoveListener(CloseTips);
    }

    public void ShowState(string state)
    {
        view.StateText.text = state;
        view.TipsPanel.SetActive(PlayerPrefs.GetInt(PlayerPrefProperty.SHOWTIPS_INT) > 0);
    }

    private void OpenCalibration()
    {
        view.OverlayView.CalibrationView.gameObject.SetActive(true);
    }

    private void CloseTips()
    {
        PlayerPrefs.SetInt(PlayerPrefProperty.SHOWTIPS_INT, 0);
        view.TipsPanel.SetActive(false);
    }
}
