/*
 * Holds a reference to a ConfirmDialogView named DeleteConfig.
 */
using UnityEngine;

public class DetailsOverlayView : MonoBehaviour
{
    public ConfirmDialogView DeleteConfig;
}
