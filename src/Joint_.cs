/*
 * Wraps one articulated link. The constructor copies a prefab under a parent transform, then sets
 * up the ArticulationBody found on the copy's first child. That child becomes parent, the
 * attachment point for the next link in the chain.
 */
using UnityEngine;

public class Joint_
{
    public GameObject joint_object;

    public ArticulationBody articulation_body;
    public Transform parent;
    public Transform transform;

    
    public Joint_(GameObject joint_object, Vector3 position, Transform parent, string name, Quaternion anchor_rotation,
                  ArticulationJointType articulation_joint_type = ArticulationJointType.SphericalJoint,
                  float stiffness = 1000000, float damping = 10)
    {
        //instantiate joint
        this.joint_object = GameObject.Instantiate(joint_object, parent);
        // The parent's own local offset is subtracted from the given position.
        this.joint_object.transform.localPosition = position - parent.localPosition;
        this.joint_object.name = name;

        //configure articulation body

        GameObject child = this.joint_object.transform.GetChild(0).gameObject;
        this.parent = child.transform;
        articulation_body = child.GetComponent<ArticulationBody>();
        articulation_body.jointType = articulation_joint_type;

        // ArticulationDrive is a struct, so the edited copy must be written back to xDrive.
        ArticulationDrive drive = articulation_body.xDrive;
        
        drive.damping = damping;
        drive.stiffness = stiffness;

        articulation_body.xDrive = drive;
        articulation_body.anchorRotation = anchor_rotation;
    }

    
}
