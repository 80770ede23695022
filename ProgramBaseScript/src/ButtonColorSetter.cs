/*
 * Recolors groups of UI graphics to match normal, hover, press and select states, with each group
 * applying its own color for the state to all of its graphics. Once SetSelectColor runs, the
 * normal, hover and press setters return without effect. That lasts until Deselect clears the flag
 * and restores the normal colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColorSetter : MonoBehaviour
{
    [SerializeField]
    private ColorGroup[] colorGroups;

    /// <summary>
    /// Set only by SetSelectColor and cleared only by Deselect; while true, hover and press calls
    /// cannot overwrite the selected colors.
    /// </summary>
    private bool m_IsSelected;

    public void Deselect()
    {
        // The flag must be cleared first, or SetNormalColor would still see the button as selected
        // and return without recoloring.
        m_IsSelected = false;
        SetNormalColor();
    }

    public void SetNormalColor()
    {
        if(m_IsSelected)
        {
            return;
        }

        for(int i =0;i < colorGroups.Length; ++i)
        {
            var colorGroup = colorGroups[i];

            SetColor(colorGroup.graphics, colorGroup.normalColor);
        }
    }

    public void SetHoverColor()
    {
        if(m_IsSelected)
        {
            return;
        }

        for (int i = 0; i < colorGroups.Length; ++i)
        {
            var colorGroup = colorGroups[i];

            SetColor(colorGroup.graphics, colorGroup.hoverColor);
        }
    }

    public void SetPressColor()
    {
        if (m_IsSelected)
        {
            return;
        }

        for (int i = 0; i < colorGroups.Length; ++i)
        {
            var colorGroup = colorGroups[i];

            SetColor(colorGroup.graphics, colorGroup.pressColor);
        }
    }

    public void SetSelectColor()
    {
        // Setting the flag before recoloring means a later hover or press call in the same frame
        // leaves the select colors in place.
        m_IsSelected = true;

        for (int i = 0; i < colorGroups.Length; ++i)
        {
            var colorGroup = colorGroups[i];

            SetColor(colorGroup.graphics, colorGroup.selectColor);
        }
    }

    /// <summary>
    /// An empty array leaves every color unchanged.
    /// </summary>
    private void SetColor(Graphic[] graphics, Color color)
    {
        for(int i = 0; i < graphics.Length; ++i)
        {
            graphics[i].color = color;
        }
    }

    [System.Serializable]
    public struct ColorGroup
    {
        public Graphic[] graphics;
        public Color normalColor;
        public Color hoverColor;
        public Color pressColor;
        public Color selectColor;
    }
}
