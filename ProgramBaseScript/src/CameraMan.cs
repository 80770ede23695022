/*
 * Drives a camera from mouse input once OpenUpdate(true) enables it: a left drag pans, a right
 * drag turns by yaw and pitch, and the scroll wheel narrows or widens the field of view. Each
 * frame, UpdateCameraStatus raycasts the pointer through the assigned UI raycaster. Movement is
 * allowed only when the first hit is castingArea. Update then re-checks the buttons and runs one
 * action, with the left button taking priority over the right, and the right over the wheel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class CameraMan : MonoBehaviour
{
    [Header("Rotation Control")]
    [SerializeField]
    private float speedH = 2f;
    [SerializeField]
    private float speedV = 2f;

    public Camera Camera;

    [SerializeField]
    private BaseRaycaster raycaster;
    [SerializeField]
    private GameObject castingArea;
    private float yaw;
    private float pitch;
    private Vector3 lastDragPosition = Vector3.zero;
    private CameraStatus currentStatus = CameraStatus.idle;
    private string _scrollWheel = "Mouse ScrollWheel";
    /// <summary>
    /// False by default, so the camera ignores all input until OpenUpdate(true) is called.
    /// </summary>
    private bool _isUpdate;


    public void OpenUpdate(bool isOpen)
    {
        _isUpdate = isOpen;
    }

    void Start()
    {
        // Rotation continues from the starting angles rather than snapping to zero.
        yaw = transform.eulerAngles.y;
        pitch = transform.eulerAngles.x;
    }

    void Update()
    {
        if(!_isUpdate)
        {
            return;
        }

        // Recording the point on the press frame keeps the first pan step from jumping by the
        // distance moved since the previous drag ended.
        if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            lastDragPosition = Input.mousePosition;
        }

        // The camera moves only while the pointer is over castingArea, not over a UI panel.
        UpdateCameraStatus();
        if (currentStatus == CameraStatus.idle)
        {
            return;
        }

        if (Input.GetMouseButton(0))
        {
            currentStatus = CameraStatus.translation;
            TranslateCamera();
        }
        else if (Input.GetMouseButton(1))
        {
            currentStatus = CameraStatus.rotation;
            RotateCamera();
        }
        else if (Input.GetAxis(_scrollWheel) != 0)
        {
            ZoomCamera();
        }
        else
        {
            currentStatus = CameraStatus.idle;
        }
 
    }

    private void UpdateCameraStatus()
    {
        
        // Only the first raycast hit is compared, so any UI element in front of castingArea blocks
        // camera movement.
        if (GetCurrentPointGameObject() == castingArea)
        {
            if (Input.GetMouseButton(0))
            {
                currentStatus = CameraStatus.translation;
            }
            else if (Input.GetMouseButton(1))
            {
                currentStatus = CameraStatus.rotation;
            }
            else if (Input.GetAxis(_scrollWheel) != 0)
            {
                currentStatus = CameraStatus.zoom;
            }
            else
            {
                currentStatus = CameraStatus.idle;
            }
        }
        else
        {
            currentStatus = CameraStatus.idle;
        }

    }

    private void TranslateCamera()
    {
        // Old minus new moves the camera opposite to the pointer in its local space; for example,
        // a 40-pixel drag to the right in one frame at 60 fps gives 40 × (1/60) × 0.25 ≈ 0.17
        // units to the left.
        Vector3 delta = lastDragPosition - Input.mousePosition;

        transform.Translate(delta * Time.deltaTime * 0.25f);
        // Refreshing the anchor every frame makes each step relative to the previous frame rather
        // than to the press point.
        lastDragPosition = Input.mousePosition;
    }

    private void RotateCamera()
    {
        // Axis values accumulate into yaw and pitch, which are applied with zero roll; moving the
        // mouse up lowers pitch and tilts the view up, and pitch has no limit.
        yaw += speedH * Input.GetAxis("Mouse X");
        pitch -= speedV * Input.GetAxis("Mouse Y");

        transform.eulerAngles = new Vector3(pitch, yaw, 0.0f);
    }

    private void ZoomCamera()
    {
        // Each wheel step changes the field of view by 5 degrees; zooming in stops once it is 10
        // or below, and zooming out once it is 90 or above, so from 12 one step in gives 7 and
        // further steps in do nothing.
        if (Input.GetAxis(_scrollWheel) > 0 )
        {
            if (Camera.fieldOfView > 10)
                Camera.fieldOfView -= 5;
            else
                return;
        }
        else if (Input.GetAxis(_scrollWheel) < 0 )
        {
            if (Camera.fieldOfView < 90)
                Camera.fieldOfView += 5;
            else
                return;
        }
    }

    private GameObject GetCurrentPointGameObject()
    {
        PointerEventData pointData = new PointerEventData(EventSystem.current);
        pointData.position = Input.mousePosition;

        List<RaycastResult> result = new List<RaycastResult>();
        raycaster.Raycast(pointData, result);

        if (result.Count > 0)
        {
            return result[0].gameObject;
        }
        else
        {
            return null;
        }
    }

    private enum CameraStatus
    {
        idle = -1,
        rotation,
        translation,
        zoom
    }

}
