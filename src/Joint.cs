using UnityEngine;

// A revolute joint of the robots built by Robot. The joint visual prefab's child 0 is the body,
// whose local x axis is the rotation axis; the following joints are parented under it.
public class Joint : Joint_
{
    // lateral offset of the z joints that sit beside the link (UR3)
    public static float LENGTH_JOINT_Z = 0.1f;
    // thickness of the link visuals
    public static float LINK_WIDTH = 0.05f;

    // position is in the robot's frame, which is the world frame while the robot is built
    public Joint(GameObject link, Vector3 position, Transform parent, int index)
        : base(link, position, parent, link.name + "_" + index, Quaternion.identity, ArticulationJointType.RevoluteJoint)
    {
        this.joint_object.transform.position = position;
        this.joint_object.transform.rotation = link.transform.rotation;
        this.transform = this.parent;
    }
}
