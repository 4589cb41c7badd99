/*
 * Describes a seven-joint arm for Robot_ to assemble. The constructor fills the tables that
 * build_kinematic_chain reads by index: prefabs and offsets with one entry per joint plus the end
 * link, and anchor rotations with one per joint.
 */
using UnityEngine;

public class Panda : Robot_
{
    public Panda(EffectorType effector_type) : base(effector_type) 
    {
        num_DoF = 7;
        // Eight prefabs: entries 0 to 6 become driven joints, and entry 7 becomes the end link
        // that carries the effector.
        joints_visuals = new GameObject[num_DoF + 1];

        
        joints_visuals[0] = Resources.Load<GameObject>("Panda/base_link");
        joints_visuals[1] = Resources.Load<GameObject>("Panda/link_1");
        joints_visuals[2] = Resources.Load<GameObject>("Panda/link_2");
        joints_visuals[3] = Resources.Load<GameObject>("Panda/link_3");
        joints_visuals[4] = Resources.Load<GameObject>("Panda/link_4");
        joints_visuals[5] = Resources.Load<GameObject>("Panda/link_5");
        joints_visuals[6] = Resources.Load<GameObject>("Panda/link_6");
        joints_visuals[7] = Resources.Load<GameObject>("Panda/link_7");

        joint_position = new Vector3[num_DoF + 1];
        
        // Entry 0 is not read, since the base is placed at the origin.
        joint_position[0] = Vector3.zero;
        joint_position[1] = new Vector3(0.0f, 0.3330f, 0.0f);   //base_link
        joint_position[2] = Vector3.zero;                       //link_1
        joint_position[3] = new Vector3(0.316f, 0.0f, 0.0f);    //link_2
        joint_position[4] = new Vector3(0, 0, 0.0825f);         //link_3
        joint_position[5] = new Vector3(-0.3840005f, 0, -0.0825f);  //link_4
        joint_position[6] = Vector3.zero;                       //link_5
        joint_position[7] = new Vector3(0, 0, 0.088f);          //link_6
        
        joint_anchor_position = new Quaternion[num_DoF];

        joint_anchor_position[0] = Quaternion.Euler(0, 0, 90);
        joint_anchor_position[1] = Quaternion.Euler(0, 0, 0);
        joint_anchor_position[2] = Quaternion.Euler(0, 0, 0);
        joint_anchor_position[3] = Quaternion.Euler(0, 0, 0);
        joint_anchor_position[4] = Quaternion.Euler(0, 0, 180);
        joint_anchor_position[5] = Quaternion.Euler(0, 0, 0);
        joint_anchor_position[6] = Quaternion.Euler(0, 0, 0);

        joints_chain = new Joint_[num_DoF];
        eef_position = new Vector3(0, 0.1069996f, 0);
        // Turns the effector 180° about X relative to the end link.
        eef_rotation = Quaternion.Euler(180f, 0, 0);
        // Gives a build scale of 7 / 1.14 ≈ 6.14.
        TOTAL_LENGTH = 1.14f;
    }

    protected override void build_end_effector(string folder_name = "")
    {
        // Peg effectors load from Panda/PegEffector whatever folder is passed in.
        base.build_end_effector("Panda");
    }

    protected override void build_kinematic_chain()
    {
        base.build_kinematic_chain();
        // Runs after the chain is built, so the -90° turn about Y moves the whole robot with its
        // root.
        root.transform.Rotate(new Vector3(0,-90,0));
    }
}
