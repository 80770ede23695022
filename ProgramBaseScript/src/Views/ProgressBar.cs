/*
 * Shows progress as an image's fill amount, read and written directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Image Fill;

    /// <summary>0 to 1.</summary>
    public float Percentage
    {
        get { return Fill.fillAmount; }
        set { Fill.fillAmount = value; }
    }
}
