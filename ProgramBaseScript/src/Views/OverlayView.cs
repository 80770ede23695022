/*
 * Holds a reference to the calibration view.
 */
using UnityEngine;

public class OverlayView : MonoBehaviour
{
    public CalibrationView CalibrationView;
}
