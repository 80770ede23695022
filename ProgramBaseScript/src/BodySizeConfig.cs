/// <summary>
/// Holds a named set of body-part size values plus a customize flag; the parameterless constructor
/// leaves name null, the flag false and every size zero, while the other copies each argument into
/// its matching field.
/// </summary>
public class BodySizeConfig
{
    public string name;
    public bool isCustomize;
    public float head;
    public float neck;
    public float body;
    public float shoulderWidth;
    public float upperArm;
    public float forearm;
    public float hand;
    public BodySizeConfig()
    {
    }
    public BodySizeConfig(string name, bool isCustomize,float head, float neck,float body,float shoulderWidth,float upperArm,float forearm,float hand)
    {
        this.name = name;
        this.isCustomize = isCustomize;
        this.head = head;
        this.neck = neck;
        this.body = body;
        this.shoulderWidth = shoulderWidth;
        this.upperArm = upperArm;
        this.forearm = forearm;
        this.hand = hand;
    }
}
