using UnityEngine;

// BraccioRobot_6DoF_v1 with joints (and links) 2 and 3 swapped: the arm rolls after the elbow.
public class BraccioRobot_6DoF_v2 : BraccioRobot_6DoF_v1
{
    public static float[] BRACCIO_6DOF_V2_LINK_LENGTH = {0.0715f, 0.125f, 0.125f, 0.06f, 0.06f, 0.13f};
    // joints 1-5: shoulder pitch, elbow pitch, forearm roll, wrist pitch, wrist roll
    public BraccioRobot_6DoF_v2(GripperType gripper_type, float[] offsets) : base(
        gripper_type, offsets, BRACCIO_6DOF_V2_LINK_LENGTH,
        "JointVisual_z_0", "JointVisual_z_180", "JointVisual_y", "JointVisual_z_0", "JointVisual_y"
        ){
    }
}
