/*
 * Tints a button's icon and label together with the normal or pressed color, but only while the
 * button is interactable, so a disabled button keeps whatever colors it already has.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ButtonExtension : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private Color normal;
    [SerializeField]
    private Color pressed;

    public void SetNormalColor()
    {
        if(button.interactable)
        {
            icon.color = normal;
            text.color = normal;
        }
    }

    public void SetPressedColor()
    {
        if (button.interactable)
        {
            icon.color = pressed;
            text.color = pressed;
        }
    }
}
