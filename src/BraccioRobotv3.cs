using UnityEngine;

// BraccioRobotv2 with joints (and links) 2 and 3 swapped: the arm rolls before the elbow.
public class BraccioRobotv3 : BraccioRobot
{
    public static float[] BRACCIO_V3_LINK_LENGTH = {0.0715f, 0.125f, 0.13f, 0.125f, 0.06f};
    // joints 1-4: shoulder pitch, arm roll, elbow pitch, wrist pitch
    public BraccioRobotv3(GripperType gripper_type, float[] offsets) : base(
        gripper_type, offsets, BRACCIO_V3_LINK_LENGTH,
        "JointVisual_z_0", "JointVisual_y", "JointVisual_z_180", "JointVisual_z_0"
        ){
    }
}
