using UnityEngine;

// Braccio with an extra roll joint between the shoulder and the elbow.
public class BraccioRobot_6DoF_v1 : Robot
{
    public static int BRACCIO_6DOF_N_JOINTS = 6;
    // base to shoulder, upper arm, roll joint to elbow, forearm, wrist, gripper
    public static float[] BRACCIO_6DOF_LINK_LENGTH = {0.0715f, 0.125f, 0.06f, 0.125f, 0.06f, 0.13f};
    // joints 1-5: shoulder pitch, arm roll, elbow pitch, wrist pitch, wrist roll
    public BraccioRobot_6DoF_v1(GripperType gripper_type, float[] offsets) : this(
        gripper_type, offsets, BRACCIO_6DOF_LINK_LENGTH,
        "JointVisual_z_0", "JointVisual_y", "JointVisual_z_180", "JointVisual_z_0", "JointVisual_y"
        ){
    }
    // the variant, with its own link order
    protected BraccioRobot_6DoF_v1(GripperType gripper_type, float[] offsets, float[] links_length, params string[] chain) : base(
        BRACCIO_6DOF_N_JOINTS,
        links_length,
        gripper_type,
        offsets,
        chain
        ){
    }
}
