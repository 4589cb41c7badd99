using UnityEngine;

// BraccioRobot_6DoF_v1 with joints (and links) 2 and 3 swapped: the arm rolls after the elbow.
public class BraccioRobot_6DoF_v2 : Robot
{
    public static float[] BRACCIO_6DOF_V2_LINK_LENGTH = {0.0715f, 0.125f, 0.125f, 0.06f, 0.06f, 0.13f};
    public BraccioRobot_6DoF_v2(GripperType gripper_type, float[] offsets) : base(
        BraccioRobot_6DoF_v1.BRACCIO_6DOF_N_JOINTS,
        BRACCIO_6DOF_V2_LINK_LENGTH,
        gripper_type,
        offsets
        ){
        // joints 1-5: shoulder pitch, elbow pitch, forearm roll, wrist pitch, wrist roll
        this.kinematic_chain = load_chain("JointVisual_z_0", "JointVisual_z_180", "JointVisual_y", "JointVisual_z_0", "JointVisual_y");
    }
    public override Gripper build_robot(){
        return this.build_serial_chain();
    }
}
