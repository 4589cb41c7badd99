using UnityEngine;

// Braccio with an extra roll joint between the shoulder and the elbow.
public class BraccioRobot_6DoF_v1 : Robot
{
    public static int BRACCIO_6DOF_N_JOINTS = 6;
    // base to shoulder, upper arm, roll joint to elbow, forearm, wrist, gripper
    public static float[] BRACCIO_6DOF_LINK_LENGTH = {0.0715f, 0.125f, 0.06f, 0.125f, 0.06f, 0.13f};
    public BraccioRobot_6DoF_v1(GripperType gripper_type, float[] offsets) : base(
        BRACCIO_6DOF_N_JOINTS,
        BRACCIO_6DOF_LINK_LENGTH,
        gripper_type,
        offsets
        ){
        // joints 1-5: shoulder pitch, arm roll, elbow pitch, wrist pitch, wrist roll
        this.kinematic_chain = load_chain("JointVisual_z_0", "JointVisual_y", "JointVisual_z_180", "JointVisual_z_0", "JointVisual_y");
    }
    public override Gripper build_robot(){
        return this.build_serial_chain();
    }
}
