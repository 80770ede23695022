/*
 * Pans the object opposite to a left-button drag, scaled by frame time and 0.25, resetting the
 * anchor on press and refreshing it every frame; it has no UI check and no enable flag.
 */
using UnityEngine;

public class MoveCamera : MonoBehaviour
{
    private Vector3 lastDragPosition;

    // Update is called once per frame
    void Update()
    {
        UpdateDrag();
    }

    private void UpdateDrag()
    {
        if (Input.GetMouseButtonDown(0))
        {
            lastDragPosition = Input.mousePosition;
        }
        if (Input.GetMouseButton(0))
        {
            Vector3 delta = lastDragPosition - Input.mousePosition;

            transform.Translate(delta * Time.deltaTime * 0.25f);
            lastDragPosition = Input.mousePosition;
        }
    }
}
