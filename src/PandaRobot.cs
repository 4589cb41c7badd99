using UnityEngine;

// Franka Emika Panda, straightened: the real arm's offsets stacked up along the vertical axis.
public class PandaRobot : Robot
{
    public static int PANDA_N_JOINTS = 7;
    // base to shoulder, upper arm, elbow offsets (2x), forearm, wrist offset, flange
    public static float[] PANDA_LINK_LENGTH = {0.333f, 0.316f, 0.0825f, 0.0825f, 0.384f, 0.088f, 0.107f};
    // joints 1-6: shoulder pitch, arm roll, elbow pitch, forearm roll, wrist pitch, flange roll
    public PandaRobot(GripperType gripper_type, float[] offsets) : base(
        PANDA_N_JOINTS,
        PANDA_LINK_LENGTH,
        gripper_type,
        offsets,
        "JointVisual_z_0", "JointVisual_y", "JointVisual_z_180", "JointVisual_y", "JointVisual_z_0", "JointVisual_y"
        ){
    }
}
