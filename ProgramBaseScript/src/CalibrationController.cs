/*
 * Runs a two-pose calibration: the user holds an L pose, then a T pose. Opening the view sets the
 * state to LPose and marks calibration as running. The Next button starts a 2.5 second progress
 * timer, after which front calibration runs and the state moves to TPose. Entering TPose starts a
 * three second countdown that calls StartCalibration itself; the second timer runs local
 * calibration, hides the view and sets IsCalibrated. Both coroutines run on the view, closing the
 * view stops them and clears IsCalibrating, and the controller center reads both public flags
 * every frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class CalibrationController : IController
{
    public bool IsCalibrating;
    public bool IsCalibrated;

    private CalibrationView view;
    private ModelsManager models;
    private Coroutine calibrateCoroutine;
    private Coroutine countDownCoroutine;

    // constant
    private const int COUNT_DOWN_SEC = 3;
    private int sessionInterval = 5;
    

    // For calibration state
    enum CalibrateState
    {
        LPose,
        TPose,
        Finished
    }
    private CalibrateState _currentState;
    /// <summary>
    /// Every assignment, even of the same value, calls OnStateChanged, so setting the state is what
    /// updates the UI.
    /// </summary>
    private CalibrateState currentState
    {
        get { return _currentState; }
        set
        {
            _currentState = value;
            OnStateChanged();
        }
    }

    public CalibrationController(CalibrationView view, ModelsManager models)
    {
        this.view = view;
        this.models = models;
    }

    public override void Enable()
    {
        view.NextButton.onClick.AddListener(StartCalibration);
        view.TriggerInitialize += SetInitialize;
        view.TriggerFinalize += SetFinalize;
        view.SimpleCalibrationLoad += SimpleCalibraion;
    }

    public override void Disable()
    {
        view.NextButton.onClick.RemoveListener(StartCalibration);
        view.TriggerInitialize -= SetInitialize;
        view.TriggerFinalize -= SetFinalize;
        view.SimpleCalibrationLoad -= SimpleCalibraion;
    }

    private void SetInitialize()
    {
        currentState = CalibrateState.LPose;
        IsCalibrating = true;
    }

    private void SetFinalize()
    {
        // Stopping the running countdown and collect coroutines keeps a closed view from
        // calibrating and advancing state later.
        if (countDownCoroutine != null) { view.StopCoroutine(countDownCoroutine); }
        if (calibrateCoroutine != null) { view.StopCoroutine(calibrateCoroutine); }
        IsCalibrating = false;
    }

    private void StartCalibration()
    {
        // For showing auto collecting progress bar
        view.ProgressBar.gameObject.SetActive(true);
        view.ObjCountDown.SetActive(false);
        view.NextButton.gameObject.SetActive(false);

        // Collect
        calibrateCoroutine = view.StartCoroutine(Timer());
    }

    private void SimpleCalibraion()
    {
        models.SimpleCalibration();
    }

    private IEnumerator Timer()
    {
        float currentTime = 0;
        float maxTime = 2.5f;

        // Track progress bar for all session
        while (currentTime <= maxTime)
        {
            // Progress is rounded to two decimals, e.g. 1.0 of 2.5 seconds gives 0.4.
            view.ProgressBar.Percentage = (float)Math.Round(currentTime / maxTime, 2);
            currentTime += Time.deltaTime;
            yield return null;
        }

        // Close progress bar and do calibration
        view.ProgressBar.gameObject.SetActive(false);
        // Calibration uses the pose of the current state before GoNextState advances it.
        DoCalibration();
        GoNextState();

        // For new coroutine start
        calibrateCoroutine = null;
    }

    private void DoCalibration()
    {
        switch (currentState)
        {
            case CalibrateState.LPose:
                models.Calibration_Front();
                break;
            case CalibrateState.TPose:
                models.Calibration_Local();
                break;
        }
    }

    private void GoNextState()
    {
        switch (currentState)
        {
            case CalibrateState.LPose:
                currentState = CalibrateState.TPose;
                break;
            case CalibrateState.TPose:
                // Finishing the T pose hides the view and sets IsCalibrated, but IsCalibrating is
                // only cleared in SetFinalize.
                view.Hide();
                IsCalibrated = true;
                break;
        }
    }

    private void OnStateChanged()
    {
        switch (currentState)
        {
            case CalibrateState.LPose:
                view.SetLPosUI();
                view.NextButton.gameObject.SetActive(true);
                view.ProgressBar.gameObject.SetActive(false);
                break;
            case CalibrateState.TPose:
                view.SetTPosUI();
                view.ObjCountDown.SetActive(true);
                StartCountDown();
                view.ProgressBar.gameObject.SetActive(false);
                break;
        }
    }

    private void StartCountDown()
    {
        countDownCoroutine = view.StartCoroutine(CountDown());
    }

    private IEnumerator CountDown()
    {
        float timer = 0;
        int count = COUNT_DOWN_SEC;

        view.TxtCountDown.text = count.ToString();

        // timer holds the fraction of the current second; each time it reaches 1 it drops by 1 and
        // the count falls, so the text reads 3, 2, 1, 0 over about three seconds while the fill
        // restarts every second.
        while (count > 0)
        {
            timer += Time.deltaTime;
            view.ImgFill.fillAmount = Mathf.Clamp01(timer);

            if (timer >= 1)
            {
                timer--;
                view.TxtCountDown.text = (--count).ToString();
            }

            yield return null;
        }

        StartCalibration();
    }
}
