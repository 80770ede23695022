/*
 * Turns sensor rotation samples into calibrated Unity rotations for eight body segments. Update
 * finds every segment bound to the sending device in the BodyDeviceData passed to
 * SetDeviceSegmentBindingInfo, remaps the sample's axes and stores the raw and the corrected
 * rotation. Both calibration steps read the latest raw rotations and the quaternion given to
 * SetFront. Calibration_FrontDirection must run before Calibration_LocalSegment, because the
 * latter uses the front transforms the former writes. StartUpdate and StopUpdate only set
 * IsUpdating, and Update does not read it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SegmentInfoUpdater
{
    public static SegmentInfoUpdater Instance;

    private const string LOG_PREFIX = "[SegmentInfoUpdater]";
    private const int SEGMENT_NUM = 8;

    private BodyDeviceData bodyDeviceData;


    /// <summary>
    /// Holds the last axis-remapped sample for each segment; a segment calibrated before it has
    /// received data is treated as identity.
    /// </summary>
    private Dictionary<BodySegment, Quaternion> RawRotationBySegment = new Dictionary<BodySegment, Quaternion>()
    {
        { BodySegment.body, Quaternion.identity},
        { BodySegment.head, Quaternion.identity},
        { BodySegment.leftUpperArm, Quaternion.identity },
        { BodySegment.leftLowerArm, Quaternion.identity },
        { BodySegment.leftHand, Quaternion.identity },
        { BodySegment.rightUpperArm, Quaternion.identity },
        { BodySegment.rightLowerArm, Quaternion.identity },
        { BodySegment.rightHand, Quaternion.identity }
    };

    /// <summary>
    /// Correction applied on the right in CalculateTransformByBody; it stays identity until
    /// Calibration_LocalSegment or Calibration_Simple runs.
    /// </summary>
    private Dictionary<BodySegment, Quaternion> CalibrationBySegment = new Dictionary<BodySegment, Quaternion>()
    {
        { BodySegment.body, Quaternion.identity},
        { BodySegment.head, Quaternion.identity},
        { BodySegment.leftUpperArm, Quaternion.identity },
        { BodySegment.leftLowerArm, Quaternion.identity },
        { BodySegment.leftHand, Quaternion.identity },
        { BodySegment.rightUpperArm, Quaternion.identity },
        { BodySegment.rightLowerArm, Quaternion.identity },
        { BodySegment.rightHand, Quaternion.identity }
    };

    /// <summary>
    /// Heading correction applied on the left; it stays identity until Calibration_FrontDirection
    /// runs, so output before calibration equals the raw rotation.
    /// </summary>
    private Dictionary<BodySegment, Quaternion> FrontTransformBySegment = new Dictionary<BodySegment, Quaternion>()
    {
        { BodySegment.body, Quaternion.identity},
        { BodySegment.head, Quaternion.identity},
        { BodySegment.leftUpperArm, Quaternion.identity },
        { BodySegment.leftLowerArm, Quaternion.identity },
        { BodySegment.leftHand, Quaternion.identity },
        { BodySegment.rightUpperArm, Quaternion.identity },
        { BodySegment.rightLowerArm, Quaternion.identity },
        { BodySegment.rightHand, Quaternion.identity }
    };

    private DataQueueByDevice<Bluetooth.Rotation> dataQueue;

    private Dictionary<BodySegment, Quaternion> _RotationBySegment = new Dictionary<BodySegment, Quaternion>();

    /// <summary>
    /// Returns the dictionary itself, not a copy. It starts empty and gets a segment's key only on
    /// that segment's first sample.
    /// </summary>
    public Dictionary<BodySegment, Quaternion> RotationBySegment => _RotationBySegment;

    private object locker = new object();

    private int updateInterval = 20;
    public bool IsUpdating { get; private set; }

    private Quaternion frontQuaternion = Quaternion.identity;

    public SegmentInfoUpdater(DataQueueByDevice<Bluetooth.Rotation> dataQueue)
    {
        this.dataQueue = dataQueue;
        Instance = this;
    }

    public void StartUpdate()
    {
        IsUpdating = true;
    }

    public void StopUpdate()
    {
        IsUpdating = false;
    }

    public void SetDeviceSegmentBindingInfo(BodyDeviceData bodyDeviceData)
    {
        this.bodyDeviceData = bodyDeviceData;
    }

    public void SetFront(Quaternion front)
    {
        frontQuaternion = front;
    }

    public void Update(string deviceName,Bluetooth.Rotation data)
    {
        var hash = deviceName.GetHashCode();
        // Casts 0 to 7 to BodySegment and relies on those being the eight keys set up above. A
        // device bound to several segments updates each of them, and bodyDeviceData must be set
        // first.
        for (int i = 0; i < SEGMENT_NUM; i++)
        {
            var segment = (BodySegment)i;
            string name;
            if(bodyDeviceData.TryGetDeviceName(segment,out name))
            {
                if(name.GetHashCode() == hash)
                {
                    CalculateTransformByBody(segment,SensorToUnityTransform(data));
                }
            }
        }
    }

    private void CalculateTransformByBody(BodySegment segment,Quaternion rawRotation)
    {
        var rotationQuaternion = Q_Conjugate(CalibrationBySegment[segment]);

        RawRotationBySegment[segment] = rawRotation;
        // Computes front * raw * conj(calibration). At the calibration pose r0, with F as the
        // front transform, C = conj(inv(F*r0)*front), so the output is F*r0*inv(F*r0)*front =
        // front; motion away from r0 shows relative to frontQuaternion.
        RotationBySegment[segment] =  FrontTransformBySegment[segment] * rawRotation * rotationQuaternion;
    }

    private Quaternion SensorToUnityTransform(Bluetooth.Rotation data)
    {

        // Keeps x and w, puts the negated sensor z into y and the sensor y into z. For example,
        // (0, 0, s, c) about the sensor z axis becomes (0, -s, 0, c), the opposite turn about
        // Unity's up axis.
        return new Quaternion(data.x, (-1f) * data.z, data.y, data.w);
    }

    private Quaternion SensorToUnityTransform(Quaternion quaternion)
    {
        return new Quaternion(quaternion.x, (-1f) * quaternion.z, quaternion.y, quaternion.w);
    }

    public void Calibration_FrontDirection()
    {
        for (int i = 0; i < SEGMENT_NUM; i++)
        {
            var segment = (BodySegment)i;
            var quaternion = RawRotationBySegment[segment];

            // Only the twist about Vector3.up, the heading, is used; the swing is discarded.
            swing_twist_decomposition(quaternion, Vector3.up,out var swing, out var twist);
            // The result rotates each segment's current heading onto frontQuaternion.
            FrontTransformBySegment[segment] = frontQuaternion * Quaternion.Inverse(twist);
        }
    }

    public void Calibration_LocalSegment()
    {
        for (int i = 0; i < SEGMENT_NUM; i++)
        {
            var segment = (BodySegment)i;
            var raw = RawRotationBySegment[segment];

            CalibrationBySegment[segment] = Q_Conjugate(Quaternion.Inverse(FrontTransformBySegment[segment] * raw) * frontQuaternion);
        }
    }
    /// <summary>
    /// Computes the same calibration as Calibration_LocalSegment and also logs a warning.
    /// </summary>
    public void Calibration_Simple()
    {
        Debug.LogWarningFormat("[SegmentInfoUpdater.Calibration_Simple]");
        for (int i = 0; i < SEGMENT_NUM; i++)
        {
            var segment = (BodySegment)i;
            var raw = RawRotationBySegment[segment];

            CalibrationBySegment[segment] = Q_Conjugate(Quaternion.Inverse(FrontTransformBySegment[segment] * raw) * frontQuaternion);
        }
    }
    private Quaternion Q_Conjugate(Quaternion q)
    {
        // Negates the vector part, which for unit quaternions equals the inverse.
        return new Quaternion(-q.x, -q.y, -q.z, q.w);
    }


    private void swing_twist_decomposition(Quaternion rotation, Vector3 direction, out Quaternion swing, out Quaternion twist)
    {
        Vector3 ra = new Vector3(rotation.x, rotation.y, rotation.z); // rotation axis
        Vector3 p = Vector3.Project(ra, direction); // project onto swing axis
        twist = new Quaternion(p.x, p.y, p.z, rotation.w);
        // Example: 90 degrees about y, (0, 0.707, 0, 0.707), projects onto itself, so twist equals
        // the rotation and swing is identity. A tilt under 180 degrees about x projects to zero
        // and normalises to identity.
        twist = twist.normalized;
        swing = rotation * Q_Conjugate(twist);
    }
}
