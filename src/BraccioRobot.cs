using UnityEngine;

// Arduino Braccio: base, shoulder, elbow, wrist pitch, wrist roll.
public class BraccioRobot : Robot
{
    public static int BRACCIO_N_JOINTS = 5;
    // base to shoulder, upper arm, forearm, wrist, gripper
    public static float[] BRACCIO_LINK_LENGTH = {0.0715f, 0.125f, 0.125f, 0.06f, 0.13f};
    public BraccioRobot(GripperType gripper_type, float[] offsets) : base(
        BRACCIO_N_JOINTS,
        BRACCIO_LINK_LENGTH,
        gripper_type,
        offsets
        ){
        // joints 1-4: shoulder pitch, elbow pitch, wrist pitch, wrist roll
        this.kinematic_chain = load_chain("JointVisual_z_0", "JointVisual_z_180", "JointVisual_z_0", "JointVisual_y");
    }
    public override Gripper build_robot(){
        return this.build_serial_chain();
    }
}
