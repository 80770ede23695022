/*
 * Poses the humanoid model from the per-segment rotations held by the model, then publishes the
 * resulting bone local rotations back to it. Awake fills a cached rotation for each body segment,
 * starting at identity, and must run before Enable starts the update coroutine on a shared helper
 * object. Each frame, every segment that has a model rotation sets its bone's world rotation, then
 * all other bones are set back to their cached rotations and the local rotations of every segment
 * are recomputed. Disable stops the coroutine, and OnDestroy drops the caches.
 */
using System.Collections.Generic;
using UnityEngine;

public class HumanBodyController : IController
{
    public const string KeyUpdate = "KeyUpdateHumanBodyController";
    private HumanBodyView view;
    private ModelsManager models;
    private Coroutine updateCoroutine;

    List<Quaternion> _QForBodySegmentList;
    List<BodySegment> _bodySegmentTypeList;

    Dictionary<BodySegment, Quaternion> LocalRotationBySegment = new Dictionary<BodySegment, Quaternion>();
    private string[] _bodySegmentNameArray = System.Enum.GetNames(typeof(BodySegment));

    public HumanBodyController(HumanBodyView view, ModelsManager manager)
    {
        this.view = view;
        models = manager;
    }

    public void Awake()
    {
        //計算有幾種bodyPart，做成List物件
        System.Array segmentArray = System.Enum.GetValues(typeof(BodySegment));
        System.Collections.IEnumerator eInfo = segmentArray.GetEnumerator();
        int segmentCount = segmentArray.Length;

        // The lists are filled in the order Enum.GetValues returns, and later code indexes the
        // rotation cache by each segment's integer value.
        _QForBodySegmentList = new List<Quaternion>(segmentCount);
        _bodySegmentTypeList = new List<BodySegment>(segmentCount);

        while (eInfo.MoveNext())
        {
            BodySegment segment = (BodySegment)eInfo.Current;
            _bodySegmentTypeList.Add(segment);
            _QForBodySegmentList.Add(Quaternion.identity);
        }
    }

    public void OnDestroy()
    {
        _QForBodySegmentList = null;
        _bodySegmentTypeList = null;
    }

    public override void Enable()
    {
        updateCoroutine = Program_BaseScript.Singleton.Helper.StartCoroutine(UpdateSegment());
    }

    public override void Disable()
    {
        Program_BaseScript.Singleton.Helper.StopCoroutine(updateCoroutine);
    }

    private System.Collections.IEnumerator UpdateSegment()
    {
        while (true)
        {
            // Covers segment values 0 through 7 inclusive, which is eight segments.
            for (int segmentIndex = 0, segmentCount = 7; segmentIndex <= segmentCount; segmentIndex++)
            {
                BodySegment segement = (BodySegment)segmentIndex;
                bool hasSegmentInModel = models.RotationBySegment.TryGetValue(segement, out var targetRot);
                if (hasSegmentInModel)
                {
                    // From model
                    HumanBodyBones bone = HumanoidBoneMapping(segement);
                    view.animator.GetBoneTransform(bone).rotation = targetRot;

                    // For internal update
                    _QForBodySegmentList[(int)segement] = targetRot;

                    // Setting a parent bone's world rotation also turns its children, so the other
                    // bones are set back to their cached world rotations.
                    RefreshOtherPartBoneQuternion(segement);
                    // Runs once for each segment found, so it can run several times per frame.
                    UpdateLocalRotation();
                }
            }
            yield return null;
        }
    }

    private void RefreshOtherPartBoneQuternion(BodySegment type)
    {
        for (int i = _bodySegmentTypeList.Count, j = 0; j < i; j++)
        {
            BodySegment nowType = _bodySegmentTypeList[j];
            if (nowType != type)
            {
                HumanBodyBones bone = HumanoidBoneMapping(nowType);
                view.animator.GetBoneTransform(bone).rotation = _QForBodySegmentList[(int)nowType];
            }
        }
    }

    private void UpdateLocalRotation()
    {
        for (int i = _bodySegmentNameArray.Length, j = 0; j < i; j++)
        {
            BodySegment bodySegmentType = (BodySegment)j;
            UpdateLocalRotationForDeploy(bodySegmentType);
        }
    }

    private void UpdateLocalRotationForDeploy(BodySegment segment)
    {
        Quaternion localRotation = view.animator.GetBoneTransform(HumanoidBoneMapping(segment)).localRotation;

        if (!LocalRotationBySegment.ContainsKey(segment))
        {
            LocalRotationBySegment.Add(segment, localRotation);
        }
        else
        {
            LocalRotationBySegment[segment] = localRotation;
        }

        // The same dictionary instance is assigned on every call, so the model sees later changes
        // made to it.
        models.LocalRotationBySegment = LocalRotationBySegment;
    }


    private HumanBodyBones HumanoidBoneMapping(BodySegment segment)
    {
        switch (segment)
        {
            case BodySegment.head:
                return HumanBodyBones.Head;
            case BodySegment.body:
                return HumanBodyBones.UpperChest;
            case BodySegment.leftUpperArm:
                return HumanBodyBones.LeftUpperArm;
            case BodySegment.leftLowerArm:
                return HumanBodyBones.LeftLowerArm;
            case BodySegment.leftHand:
                return HumanBodyBones.LeftHand;
            case BodySegment.rightUpperArm:
                return HumanBodyBones.RightUpperArm;
            case BodySegment.rightLowerArm:
                return HumanBodyBones.RightLowerArm;
            case BodySegment.rightHand:
                return HumanBodyBones.RightHand;
            // Any unmapped segment is logged and falls back to the upper chest bone.
            default:
                Debug.LogFormat("[HumanBodyController.HumanoidBoneMapping] No found {0}", segment.ToString());
                return HumanBodyBones.UpperChest;
        }
    }

}
