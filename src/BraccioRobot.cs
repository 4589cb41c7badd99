using UnityEngine;

// Arduino Braccio: base, shoulder, elbow, wrist pitch, wrist roll.
public class BraccioRobot : Robot
{
    public static int BRACCIO_N_JOINTS = 5;
    // base to shoulder, upper arm, forearm, wrist, gripper
    public static float[] BRACCIO_LINK_LENGTH = {0.0715f, 0.125f, 0.125f, 0.06f, 0.13f};
    // joints 1-4: shoulder pitch, elbow pitch, wrist pitch, wrist roll
    public BraccioRobot(GripperType gripper_type, float[] offsets) : this(
        gripper_type, offsets, BRACCIO_LINK_LENGTH,
        "JointVisual_z_0", "JointVisual_z_180", "JointVisual_z_0", "JointVisual_y"
        ){
    }
    // the variants, with their own link order
    protected BraccioRobot(GripperType gripper_type, float[] offsets, float[] links_length, params string[] chain) : base(
        BRACCIO_N_JOINTS,
        links_length,
        gripper_type,
        offsets,
        chain
        ){
    }
}
