using UnityEngine;

/// <summary>
/// Orbits this object while the right mouse button is held; yaw and pitch accumulate without
/// limits, so pitch can pass straight up or down.
/// </summary>
public class RotateCamera : MonoBehaviour
{
    public float speedH = 2.0f;  //鼠标水平旋转的速度
    public float speedV = 2.0f;  //鼠标垂直旋转的速度
    private Vector3 lastDragPosition; // 上一次拖动位置
    private float yaw;          //设置水平方向的旋转角度
    private float pitch;          //设置垂直方向的旋转角度
    void Start()
    { 
        // Rotation continues from the starting angles rather than snapping to zero.
        yaw = transform.eulerAngles.y;
        pitch = transform.eulerAngles.x;
    }

    void Update()
    {
        if (Input.GetMouseButton(1))
        {
            // Mouse axes are per-frame deltas, so the angle grows by speed times movement each
            // frame.
            yaw += speedH * Input.GetAxis("Mouse X");  //根据鼠标的移动和速度修改旋转角度
            pitch -= speedV * Input.GetAxis("Mouse Y");
            transform.eulerAngles = new Vector3(pitch, yaw, 0f);   //设置该相机旋转时的方向
        }

        if (Input.GetMouseButtonDown(1))
        {
            lastDragPosition = Input.mousePosition;
        }

    }
}
