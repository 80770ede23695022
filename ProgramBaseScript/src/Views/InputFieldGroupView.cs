/*
 * Shows a preset's seven lengths in input fields and reads them back as floats. Both ways use the
 * invariant culture, so the decimal separator is '.' whatever the machine's locale. GetBodyConfig
 * keeps the name and custom flag of the last preset shown and takes the lengths from the fields as
 * they stand.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// The body size of the selected preset, one input field per length.
/// </summary>
public class InputFieldGroupView : MonoBehaviour
{
    public TMP_InputField HeadField;
    public TMP_InputField NeckField;
    public TMP_InputField BodyField;
    public TMP_InputField ShoulderField;
    public TMP_InputField UpperArmField;
    public TMP_InputField ForearmField;
    public TMP_InputField HandField;

    /// <summary>
    /// Starts as an empty preset, so GetBodyConfig before any SetBodyConfig carries that preset's
    /// name and flag.
    /// </summary>
    private BodySizeConfig shownConfig = new BodySizeConfig();

    public float Head => Read(HeadField);
    public float Neck => Read(NeckField);
    public float Body => Read(BodyField);
    public float Shoulder => Read(ShoulderField);
    public float UpperArm => Read(UpperArmField);
    public float Forearm => Read(ForearmField);
    public float Hand => Read(HandField);

    public void SetBodyConfig(BodySizeConfig config)
    {
        shownConfig = config;
        HeadField.text = Write(config.head);
        NeckField.text = Write(config.neck);
        BodyField.text = Write(config.body);
        ShoulderField.text = Write(config.shoulderWidth);
        UpperArmField.text = Write(config.upperArm);
        ForearmField.text = Write(config.forearm);
        HandField.text = Write(config.hand);
    }

    /// <summary>
    /// The shown preset's name with the lengths as they stand in the fields.
    /// </summary>
    public BodySizeConfig GetBodyConfig()
    {
        return new BodySizeConfig(shownConfig.name, shownConfig.isCustomize, Head, Neck, Body, Shoulder, UpperArm, Forearm, Hand);
    }

    private static float Read(TMP_InputField field)
    {
        float value;
        // Text that does not parse, such as "" or "1,5", gives 0 rather than an error; "1.5" gives
        // 1.5.
        return float.TryParse(field.text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
    }

    private static string Write(float value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
