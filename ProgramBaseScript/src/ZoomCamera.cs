/*
 * The mouse wheel zooms the main camera by 5 degrees of field of view per frame, only while the
 * field of view is above 10 or below 90.
 */
using UnityEngine;

public class ZoomCamera : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0 && Camera.main.fieldOfView > 10f)
        {
            Camera.main.fieldOfView -= 5;
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0 && Camera.main.fieldOfView < 90f)
        {
            Camera.main.fieldOfView += 5;
        }
    }
}
