/*
 * Builds a seven-joint UR3-style arm from prefab pieces. A y joint directly after the base carries
 * the first link, and a single fixed link carries the second. build_robot stacks the pieces at a
 * running height, parents each to the previous joint or to that fixed link, then spawns the
 * gripper, moves and tilts it to the top, and attaches it to the last joint.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Assertions;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;

public class UR3Robot_7DoF_v2: Robot{
    /// <summary>
    /// Slot 0 comes before the loop, and the six non-fixed pieces fill slots 1 to 6.
    /// </summary>
    public static int UR3_N_JOINTS = 7;
    public float OFFSET_GRIPPER_UR3 = -0.35f;
    public static float[] UR3_LINK_LENGTH = {0.090f, 0.428f, 0.400f, 0.070f};
    public UR3Robot_7DoF_v2(GripperType gripper_type, float[] offsets):base(
        UR3_N_JOINTS, 
        UR3_LINK_LENGTH,
        gripper_type,
        offsets
        ){
        var joint_base = Resources.Load<GameObject>("JointVisual_z_0");
        var joint_2 = Resources.Load<GameObject>("JointVisual_z_180");
        var joint_end =  Resources.Load<GameObject>("JointVisual_z_end");
        var joint_3 = Resources.Load<GameObject>("JointVisual_y");
        var fixed_joint = Resources.Load<GameObject>("JointFixed");
        this.kinematic_chain =  new GameObject[]{
            // base, 2b, 2d, 3b, 4, 3, 2e
            joint_base, joint_3,
            joint_2, fixed_joint,
            joint_base, joint_3, 
            joint_end
        };
    }
    public override Gripper build_robot(){
        this.build_root();
        // first arm always build below hat
        var joint_idx = 1;
        int new_link_idx = 1;
        float height = this.links_length[0];
        Vector3 position = Vector3.zero;
        GameObject dynamic_link = null;
        // Traced: base joint in slot 1 at 0.090, y joint in slot 2 rescaled to 0.428 (height
        // 0.518), z_180 joint in slot 3, a fixed link of 0.400 (height 0.918), base joint in slot
        // 4 on that link, y joint in slot 5 rescaled to 0.070 (height 0.988), and end joint in
        // slot 6.
        foreach (GameObject link in kinematic_chain){
            if (link.name == "JointVisual_z_0") {
                // create joints
                position = Vector3.up * height;
                // new_link_idx reaches 3 only after the fixed link, so the second base joint hangs
                // from it; the fixed link must come earlier in the list because dynamic_link
                // starts null.
                if (new_link_idx == 3)
                    this.joints_chain[joint_idx] = new Joint(link, position, dynamic_link.transform, joint_idx);
                else
                    this.joints_chain[joint_idx] = new Joint(link, position, this.joints_chain[joint_idx-1].transform, joint_idx);
            }
            else if(link.name == "JointVisual_z_180") {
                position = Vector3.up * height + Vector3.left * Joint.LENGTH_JOINT_Z;
                this.joints_chain[joint_idx] = new Joint(link, position, this.joints_chain[joint_idx-1].transform, joint_idx);
            }
            else if(link.name == "JointVisual_y") {
                // Every y joint here is shifted by LENGTH_JOINT_Z.
                position = Vector3.up * height + Vector3.left * Joint.LENGTH_JOINT_Z;
                this.joints_chain[joint_idx] = new Joint(link, position, this.joints_chain[joint_idx-1].transform, joint_idx);
                this.rescale_joints(joint_idx, new_link_idx, 2);
                height += this.links_length[new_link_idx];
                new_link_idx++;
            }
            else if(link.name == "JointFixed") {
                // The fixed link here stays on the vertical axis and hangs from the z_180 joint in
                // the slot before.
                position = Vector3.up * height;
                dynamic_link = GameObject.Instantiate(link, position, link.transform.rotation);
                dynamic_link.transform.parent = this.joints_chain[joint_idx-1].transform;
                var dynamic_link_rescaler = dynamic_link.transform.GetChild(0);

                dynamic_link_rescaler.localScale = new Vector3(Joint.LINK_WIDTH, this.links_length[new_link_idx]/2, Joint.LINK_WIDTH);
                dynamic_link_rescaler.localPosition = new Vector3(0, this.links_length[new_link_idx]/2, 0);

                height += this.links_length[new_link_idx];
                // Cancels the end-of-loop increment, so the next joint reuses this slot.
                joint_idx -= 1;
                new_link_idx++;
            }
            else if(link.name == "JointVisual_z_end") {
                position = Vector3.up * height + Vector3.left * Joint.LENGTH_JOINT_Z;
                this.joints_chain[joint_idx] = new Joint(link, position, this.joints_chain[joint_idx-1].transform, joint_idx);
            }
            else{
                UnityEngine.Debug.Log("wwwttttffff !!");
            }
            joint_idx ++;
        }
        Gripper gripper_controller = null;
        // Each gripper is spawned on the axis with its prefab rotation and is then moved and
        // tilted by the shared steps below.
        switch(this.gripper_type) { 
            case GripperType.Pinch: { 
                this.gripper = Resources.Load<GameObject>("PinchGripper");
                this.gripper = GameObject.Instantiate(this.gripper, Vector3.up * height, this.gripper.transform.rotation);
                gripper_controller = new PinchGripper(this.gripper);
                break; 
            } 
            case GripperType.Vacuum: { 
                this.gripper = Resources.Load<GameObject>("VacuumGripper");
                this.gripper = GameObject.Instantiate(this.gripper, Vector3.up * height, this.gripper.transform.rotation);
                gripper_controller = new VacuumGripper(this.gripper);               
                break; 
            } 
            case GripperType.Basket: { 
                this.gripper = Resources.Load<GameObject>("BasketGripper");
                this.gripper = GameObject.Instantiate(this.gripper, Vector3.up * height, this.gripper.transform.rotation);
                gripper_controller = new BasketGripper(this.gripper);  
                break; 
            } 
            case GripperType.Peg: { 
                this.gripper = Resources.Load<GameObject>("PegGripper");
                this.gripper = GameObject.Instantiate(this.gripper, Vector3.up * height, this.gripper.transform.rotation);
                gripper_controller = new PegGripper(this.gripper);   
                break; 
            } 
            default: { 
                UnityEngine.Debug.Log("wrong gripper type");
                break; 
            } 
        }
        // The final position is the top height shifted by LENGTH_JOINT_Z, 0.988 for this chain,
        // with a -90 degree pitch about x.
        this.gripper.transform.position = Vector3.up * height + Vector3.left * Joint.LENGTH_JOINT_Z;
        this.gripper.transform.rotation = this.gripper.transform.rotation * Quaternion.Euler(-90f,0,0);
        this.gripper.transform.GetChild(0).localPosition = new Vector3(0,OFFSET_GRIPPER_UR3,0);
        
        // Slot n_joints-1 is 6, the end joint; only the first child got the -0.35 offset.
        this.gripper.transform.parent = this.joints_chain[this.n_joints-1].transform;
        return gripper_controller;
    }
    /// <summary>
    /// Reaches the mesh search_depth first-child levels below the joint and scales it from
    /// links_length[len_idx].
    /// </summary>
    protected override void rescale_joints(int joint_idx, int len_idx, int search_depth){
        var scaling_transform = this.joints_chain[joint_idx].transform;
        for(int i = 0; i < search_depth; i++) {
            scaling_transform = scaling_transform.GetChild(0);
        }
        scaling_transform.localScale = new Vector3(Joint.LINK_WIDTH, this.links_length[len_idx]/2, Joint.LINK_WIDTH);
        scaling_transform.localPosition = new Vector3(0,this.links_length[len_idx]/2,0); 
    }
}
