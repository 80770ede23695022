/*
 * MonoBehaviour that owns the model manager and every controller, and drives the app's pairing and
 * calibration state machine. Awake creates the models and controllers, OnEnable and OnDisable
 * enable and disable them all, and Start loads the body size presets and saved user settings
 * before entering the Init and then WaitForPairing states. Each frame, Update polls the connected
 * device count and the calibration controller's flags to pick the next state. On quit it saves the
 * user settings, including the device assigned to each body segment, then stops and disposes the
 * model. The expand and Done buttons swap the main and details views around an animation.
 */
using Elrizo.IIS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ControllerCenter : MonoBehaviour
{
    [SerializeField] public BodyDeviceData m_BodyDeviceData;
    [SerializeField] private MainView view;

    private ModelsManager models;
    private State.StateController stateController;
    public Animator _animator;
    private HumanBodyController humanBodyController;
    private UIController uIController;
    private DetailsPanelController detailsPanelController;
    private CalibrationController calibrationController;
    private FetchDeviceInfoController fetchingDataController;
    private BodyConfigController bodyConfigController;
    private UserConfigController userConfigController;

    public enum Mode
    {
        Model,
        Detail
    }


    private void Awake()
    {
        UnityThread.initUnityThread();

        // Though model manager is singleton, we still decide to keep it in control center
        models = new ModelsManager();
        models.SetBodyDeviceData(m_BodyDeviceData);
        // The human model's starting rotation is passed to the model as the front direction.
        models.SetFront(view.HumanBodyView.HumanModel.transform.rotation);

        humanBodyController = new HumanBodyController(view.HumanBodyView, models);
        // Awake is called here by hand because HumanBodyController is not a MonoBehaviour; it
        // builds the per-segment lists that its update loop needs.
        humanBodyController.Awake();

        uIController = new UIController(view.UIView, models);
        detailsPanelController = new DetailsPanelController(view.DetailsView, models);
        calibrationController = new CalibrationController(view.UIView.OverlayView.CalibrationView, models);
        fetchingDataController = new FetchDeviceInfoController(view.UIView, view.DetailsView, models);
        bodyConfigController = new BodyConfigController(view.UIView, view.DetailsView, models);
        userConfigController = new UserConfigController();

        // Auto connect to device
        models.EnableAutoConnectDevice();

        // Init state
        stateController = new State.StateController(uIController);

        // Fetch button group
        Button expandBtn = view.UIView.ExpandButton;
        Button collapseBtn = view.DetailsView.DoneButton;

        // Set event
        expandBtn.onClick.AddListener(() => StartCoroutine(SetControlMode(Mode.Detail, view.DetailsView.gameObject, view.UIView.gameObject)));
        // Each button hides the view it leaves at once and shows the other view only after the
        // animation wait in SetControlMode.
        collapseBtn.onClick.AddListener(() => StartCoroutine(SetControlMode(Mode.Model, view.UIView.gameObject, view.DetailsView.gameObject)));
    }

    void Start()
    {
        // Init view component
        models.InitBodySizeConfigList();
        // Index 0 is shown on the side panel next, so the preset list must not be empty after
        // InitBodySizeConfigList.
        models.DefaultBodySizeIndex = 0;

        view.UIView.SidePanelView.BodySizeInfoView.SetBodyConfig(models.BodySizeConfigList[models.DefaultBodySizeIndex]);

        UserConfig config = userConfigController.LoadConfig();
        // Settings are applied before the first state change, so saved device names are in place
        // when pairing begins.
        ApplyConfig(config);

        // Enter state: Init -> WaitForPairing
        stateController.ToState(stateController.InitState);
        // Init is entered before WaitForPairing within the same Start call.
        stateController.ToState(stateController.WaitForPairingState);
    }

    private void OnEnable()
    {
        // Enable all of controllers
        humanBodyController?.Enable();
        uIController?.Enable();
        detailsPanelController?.Enable();
        calibrationController?.Enable();
        fetchingDataController?.Enable();
        bodyConfigController?.Enable();
        userConfigController?.Enable();
    }

    private void OnDisable()
    {
        // Disable all of controllers
        humanBodyController?.Disable();
        uIController?.Disable();
        detailsPanelController?.Disable();
        calibrationController.Disable();
        fetchingDataController?.Disable();
        bodyConfigController?.Disable();
        userConfigController?.Disable();
    }

    /// <summary>
    /// The checks run in order within one frame, so a single frame can pass through more than one
    /// transition, e.g. WaitForPairing to NonCalibrated and on to Calibrating if calibration is
    /// already running.
    /// </summary>
    private void Update()
    {
        // State back to WaitForPairing when no device is connected
        if (stateController.CurrentState != stateController.WaitForPairingState && models.ConnectedList.Count == 0)
        {
            stateController.ToState(stateController.WaitForPairingState);
            // Losing every device also drops the calibration result, so the user must calibrate
            // again.
            calibrationController.IsCalibrated = false;
        }

        // State from WaitForParing to NonCalibrated
        if (stateController.CurrentState == stateController.WaitForPairingState && models.ConnectedList.Count != 0)
        {
            stateController.ToState(stateController.NonCalibratedState);
        }

        // State from NonCalibrated or Calibrated to Calibrating
        if (stateController.CurrentState == stateController.NonCalibratedState || stateController.CurrentState == stateController.CalibtatedState)
        {
            if (calibrationController.IsCalibrating)
            {
                stateController.ToState(stateController.CalibratingState);
            }
        }

        // State from Calibrating to Calibrated
        if (stateController.CurrentState == stateController.CalibratingState && !calibrationController.IsCalibrating && calibrationController.IsCalibrated)
        {
            // Both flags are needed: the view closed (no longer calibrating) and the T pose done.
            // Closing earlier leads to NonCalibrated in the next check.
            stateController.ToState(stateController.CalibtatedState);
        }

        // State from Calibrating to NonCalibrated
        if (stateController.CurrentState == stateController.CalibratingState && !calibrationController.IsCalibrating && !calibrationController.IsCalibrated)
        {
            stateController.ToState(stateController.NonCalibratedState);
        }

        // State from Deploying to Calibrated
        if (stateController.CurrentState == stateController.DeployingState && !models.IsDeployPortConnect)
        {
            // Leaves Deploying once the model reports that its deploy port is not connected.
            stateController.ToState(stateController.CalibtatedState);
        }
    }

    private void ChangeToCalibratedState()
    {
        stateController.ToState(stateController.CalibtatedState);
    }

    #region Init
    private void OnDestroy()
    {
        humanBodyController?.OnDestroy();
    }

    private void OnApplicationQuit()
    {
        SelfFinalize();
    }

    private void SelfFinalize()
    {
        // The view is hidden before the config is saved and before the model is stopped and
        // disposed.
        view.gameObject.SetActive(false);

        // Try save config in disk
        userConfigController.SaveConfig(CreateConfig());

        models.StopUpdateSensorAndSegment();
        models.Dispose();
    }
    #endregion
    #region App configuration
    private UserConfig CreateConfig()
    { 
        // showTips is true only for a stored value above zero; PlayerPrefs returns 0 for a missing
        // key.
        return new UserConfig
        {
            showTips = PlayerPrefs.GetInt(PlayerPrefProperty.SHOWTIPS_INT) > 0,
            deviceSegmentPair = GenerateSavingDeviceSegmentPair()
        };
    }

    private void ApplyConfig(UserConfig config)
    {
        // With no saved config, tips are turned on; otherwise each non-null pair assigns its
        // device name to the segment whose value equals bodyIndex.
        if (config != null)
        {
            // Tip panel
            PlayerPrefs.SetInt(PlayerPrefProperty.SHOWTIPS_INT, config.showTips ? 1 : 0);
            
            // Deveice name on each body part
            if (config.deviceSegmentPair != null)
            {
                foreach (var deviceSegmentPair in config.deviceSegmentPair)
                {
                    if (deviceSegmentPair != null)
                        m_BodyDeviceData.SetDeviceName((BodySegment)deviceSegmentPair.bodyIndex, deviceSegmentPair.deviceName);
                }
            }
        }
        else
        {
            PlayerPrefs.SetInt(PlayerPrefProperty.SHOWTIPS_INT, 1); // Set to default: Show the tips 
        }
    }
    
    private DeviceSegmentPair[] GenerateSavingDeviceSegmentPair()
    {
        int segmentCount = Enum.GetNames(typeof(BodySegment)).Length;
        // One slot per segment name, indexed by segment value; segments with no device stay null,
        // and ApplyConfig skips those on load.
        DeviceSegmentPair[] pairArray = new DeviceSegmentPair[segmentCount];
        for (int segmentIndex = 0; segmentIndex < segmentCount; segmentIndex++)
        {
            BodySegment segment = (BodySegment)segmentIndex;
            if (m_BodyDeviceData.TryGetDeviceName(segment, out var name))
            {
                DeviceSegmentPair pair = new DeviceSegmentPair();
                pair.bodyIndex = segmentIndex;
                pair.deviceName = name;
                pairArray[segmentIndex] = pair;
            }
        }
        return pairArray;
    }
    #endregion


    IEnumerator SetControlMode(Mode mode, GameObject openView, GameObject closeView)
    {
        closeView.SetActive(false);
        _animator.SetBool("IsExpand", mode == Mode.Detail );
        // Waits one second divided by the current animator state's speed, plus 0.01, e.g. 1.01
        // seconds at speed 1 or 0.51 seconds at speed 2.
        yield return new WaitForSeconds(1f / (_animator.GetCurrentAnimatorStateInfo(0).speed)+0.01f);
        openView.SetActive(true);
    }
}
