using UnityEngine;

// BraccioRobot with joints (and links) 3 and 4 swapped: the wrist rolls before it pitches.
public class BraccioRobotv2 : BraccioRobot
{
    public static float[] BRACCIO_V2_LINK_LENGTH = {0.0715f, 0.125f, 0.125f, 0.13f, 0.06f};
    // joints 1-4: shoulder pitch, elbow pitch, wrist roll, wrist pitch
    public BraccioRobotv2(GripperType gripper_type, float[] offsets) : base(
        gripper_type, offsets, BRACCIO_V2_LINK_LENGTH,
        "JointVisual_z_0", "JointVisual_z_180", "JointVisual_y", "JointVisual_z_0"
        ){
    }
}
