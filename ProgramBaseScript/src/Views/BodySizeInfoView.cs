/*
 * Shows a preset as one line of text, its name and seven lengths formatted with the current
 * culture.
 */
using TMPro;
using UnityEngine;

public class BodySizeInfoView : MonoBehaviour
{
    public TextMeshProUGUI Text;

    public void SetBodyConfig(BodySizeConfig config)
    {
        Text.text = string.Format("{0}: head {1}, neck {2}, body {3}, shoulder {4}, upper arm {5}, forearm {6}, hand {7}",
            config.name, config.head, config.neck, config.body, config.shoulderWidth, config.upperArm, config.forearm, config.hand);
    }
}
