/*
 * Adapts a vacuum gripper prefab to the Gripper interface through the VacuumController two
 * first-child levels below its root. A positive state sticks and any other value unsticks, and
 * get_gripper_state returns the controller's enum boxed as object. The position is the world-space
 * center of the controller object's box collider.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Assertions;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;

public class VacuumGripper: Gripper {
    private VacuumController grip_controller;
    public VacuumGripper(GameObject gripper) {
        this.grip_controller = gripper.transform.GetChild(0).transform.GetChild(0).GetComponent<VacuumController>();
    }
    public override void set_gripper_state(float state) {
        VacuumState grip_state = this.convert_to_grip_state(state);
        this.grip_controller.vacuum_state = grip_state;
    }
    public override object get_gripper_state() {
        return this.grip_controller.vacuum_state;
    }
    public override bool is_sticking() {
        return this.grip_controller.sticking();
    }

    public override Vector3 get_effector_position() {     
        var gripper_go = this.grip_controller.transform.gameObject;
        var center = gripper_go.GetComponent<BoxCollider>().center;        
        return this.grip_controller.transform.TransformPoint(center);
    }
    
    public override float get_effector_rotation() {
        var rot_z = this.grip_controller.gameObject.transform.eulerAngles[2];        
        // Maps Unity's 0 to 360 z angle to (-180, 180] with the sense reversed: 90 becomes -90,
        // 270 becomes 90, 180 stays 180, and 0 stays 0.
        if(rot_z > 0 && rot_z < 180) {
            rot_z *= -1;
        }
        else if(rot_z >= 180) {
            rot_z = rot_z*-1 + 360;
        }
        return rot_z;
    }
    public override Vector3 get_effector_velocity() {
        return this.grip_controller.GetComponent<ArticulationBody>().velocity;
    }
    private VacuumState convert_to_grip_state(
        float grip_state 
        ) {
        if(grip_state > 0) {
            return (VacuumState.Stick);
        }
        else {
            return (VacuumState.Unstick);
        }
        
    }
    public override void reset_gripper() {
        this.grip_controller.reset_vacuum_gripper();
    }
}
