/*
 * Describes a five-joint arm for Robot_ to assemble. The constructor fills the prefab, offset and
 * anchor tables that build_kinematic_chain walks by index. The two overrides fix the effector
 * folder and turn the finished root.
 */
using UnityEngine;

public class Braccio : Robot_
{
    public Braccio(EffectorType effector_type) : base(effector_type)
    {
        num_DoF = 5;
        // One prefab per joint plus a final entry that becomes the end link rather than a driven
        // joint.
        joints_visuals = new GameObject[num_DoF + 1];

        joints_visuals[0] = Resources.Load<GameObject>("Braccio/base");
        joints_visuals[1] = Resources.Load<GameObject>("Braccio/shoulder");
        joints_visuals[2] = Resources.Load<GameObject>("Braccio/elbow");
        joints_visuals[3] = Resources.Load<GameObject>("Braccio/wrist_pitch");
        joints_visuals[4] = Resources.Load<GameObject>("Braccio/wrist_roll");
        joints_visuals[5] = Resources.Load<GameObject>("Braccio/gripper_base");

        joint_position = new Vector3[num_DoF + 1];

        joint_position[0] = Vector3.zero;
        joint_position[1] = new Vector3(0.0f, 0.0715f, 0.0f);   //base
        joint_position[2] = new Vector3(0.0f, 0.125f, 0.0f);    //shoulder
        joint_position[3] = new Vector3(0.0f, 0.125f, 0.0f);    //elbow
        joint_position[4] = new Vector3(0.0f, 0.06f, 0.0f);     //wrist_pitch
        joint_position[5] = Vector3.zero;                       //wrist_roll

        joint_anchor_position = new Quaternion[num_DoF];

        joint_anchor_position[0] = Quaternion.Euler(0, 0, 90);  //base
        joint_anchor_position[1] = Quaternion.Euler(0, 0, 0);   //shoulder
        joint_anchor_position[2] = Quaternion.Euler(0, 0, 0);   //elbow
        joint_anchor_position[3] = Quaternion.Euler(0, 0, 0);   //wrist_pitch
        joint_anchor_position[4] = Quaternion.Euler(0, 0, 90);  //wrist_roll

        joints_chain = new Joint_[num_DoF];
        // The effector sits 0.13 up the end link's y axis with no extra turn.
        eef_position = new Vector3(0, 0.13f, 0);
        eef_rotation = Quaternion.identity;
        // The whole robot is scaled by NORM_LENGTH / TOTAL_LENGTH, here 7 / 0.5115 ≈ 13.69.
        TOTAL_LENGTH = 0.5115f;
    }

    protected override void build_end_effector(string folder_name = "")
    {
        // Ignores the argument, so a Peg effector always loads from Braccio/PegEffector.
        base.build_end_effector("Braccio");
    }

    protected override void build_kinematic_chain()
    {
        base.build_kinematic_chain();
        // Applied after the chain exists, so the -90° turn about Y carries every joint with the
        // root.
        root.transform.Rotate(new Vector3(0, -90, 0));
    }
}
