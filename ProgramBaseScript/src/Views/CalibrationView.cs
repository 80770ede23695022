using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guides the user through the L pose and the T pose; opening it starts a calibration and closing
/// it ends one.
/// </summary>
public class CalibrationView : MonoBehaviour
{
    public TextMeshProUGUI TxtPose;
    public Button NextButton;
    public ProgressBar ProgressBar;
    public GameObject ObjCountDown;
    public TextMeshProUGUI TxtCountDown;
    public Image ImgFill;
    public Button SimpleCalibrationButton;

    public event Action TriggerInitialize;
    public event Action TriggerFinalize;
    public event Action SimpleCalibrationLoad;

    void Awake()
    {
        SimpleCalibrationButton.onClick.AddListener(() => SimpleCalibrationLoad?.Invoke());
    }

    void OnEnable()
    {
        TriggerInitialize?.Invoke();
    }

    void OnDisable()
    {
        TriggerFinalize?.Invoke();
    }

    public void SetLPosUI()
    {
        TxtPose.text = "L pose: arms down, then press Next";
    }

    public void SetTPosUI()
    {
        TxtPose.text = "T pose: arms out to the sides";
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
