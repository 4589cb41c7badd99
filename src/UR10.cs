/*
 * Describes a six-joint arm for Robot_ to assemble. It fills by index the prefab and offset
 * tables, with one entry per joint plus the end link, and the anchor rotations, with one per
 * joint.
 */
using UnityEngine;

public class UR10 : Robot_
{
    public UR10(EffectorType effector_type) : base(effector_type)
    {        
        num_DoF = 6;
        joints_visuals = new GameObject[num_DoF + 1];

        joints_visuals[0] = Resources.Load<GameObject>("UR10/base");
        joints_visuals[1] = Resources.Load<GameObject>("UR10/shoulder");
        joints_visuals[2] = Resources.Load<GameObject>("UR10/upperarm");
        joints_visuals[3] = Resources.Load<GameObject>("UR10/forearm");
        joints_visuals[4] = Resources.Load<GameObject>("UR10/wrist1");
        joints_visuals[5] = Resources.Load<GameObject>("UR10/wrist2");
        // The last prefab becomes the end link that carries the effector, not a driven joint.
        joints_visuals[6] = Resources.Load<GameObject>("UR10/wrist3");

        joint_position = new Vector3[num_DoF + 1];

        // Never read; the base is placed at the origin.
        joint_position[0] = Vector3.zero;   
        joint_position[1] = new Vector3(0.0f, 0.1273f, 0.0f);     //base
        joint_position[2] = new Vector3(-0.220941f, 0.0f, 0.0f);  //shoulder
        joint_position[3] = new Vector3(0.1719f, 0.6120001f, 0.0f);   //upper arm
        joint_position[4] = new Vector3(0.0f, 0.5723006f, 0.0f);  //forearm
        joint_position[5] = new Vector3(-0.1149f, 0.0f, 0.0f);    //wrist1
        joint_position[6] = new Vector3(0.0f, 0.1157001f, 0.0f);  //wrist2
        
        joint_anchor_position = new Quaternion[num_DoF];

        joint_anchor_position[0] = Quaternion.Euler(0, 0, 90);   //base                 
        joint_anchor_position[1] = Quaternion.Euler(0, 0, 180); //shoulder
        joint_anchor_position[2] = Quaternion.Euler(0, 0, 180); //upper arm
        joint_anchor_position[3] = Quaternion.Euler(0, 0, 180); //forearm
        joint_anchor_position[4] = Quaternion.Euler(0, 0, 90); //wrist1
        joint_anchor_position[5] = Quaternion.Euler(0, 0, 180); //wrist2
        

        joints_chain = new Joint_[num_DoF];
        // The effector is offset along the end link's negative x axis, unlike the y offsets used
        // for Panda and Braccio.
        eef_position = new Vector3(-0.09220001f, 0f, 0f);
        eef_rotation = Quaternion.Euler(90f, 90f, 0f);
        // Gives a build scale of 7 / 1.4038 ≈ 4.99.
        TOTAL_LENGTH = 1.4038f;
    }

    protected override void build_end_effector(string folder_name = "")
    {
        // Peg effectors load from UR10/PegEffector.
        base.build_end_effector("UR10");
    }

    protected override void build_kinematic_chain()
    {
        base.build_kinematic_chain();
        // Turns the built robot +90° about Y, the opposite way to Panda and Braccio.
        root.transform.Rotate(new Vector3(0, 90, 0));
    }
}
