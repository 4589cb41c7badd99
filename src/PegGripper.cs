/*
 * Adapts a peg prefab to the Gripper interface. Position comes from a child one level below the
 * tracked body, rotation and velocity come from the body itself, and the state calls do nothing or
 * return null.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Assertions;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;
using Unity.Barracuda;
using System.Net.Configuration;

public class PegGripper: Gripper {
    private GameObject gripper;

    public PegGripper(GameObject gripper) {
        // The tracked body sits two first-child levels below the prefab root, and it needs a child
        // of its own for get_effector_position to work.
        this.gripper = gripper.transform.GetChild(0).transform.GetChild(0).gameObject;
    }
        
    public override Vector3 get_effector_position() {
        
        // return tip pos, not joint one
        return this.gripper.transform.GetChild(0).transform.position;
    }

    public override float get_effector_rotation() {
        return this.gripper.gameObject.transform.eulerAngles[2];
    }
    
    public override Vector3 get_effector_velocity() {
        return this.gripper.GetComponent<ArticulationBody>().velocity;
    }

    public override void reset_gripper() {
        // no gripper state
    }

    public override object get_gripper_state() {
        return null;
    }


    public override void set_gripper_state(
        float state
        ) {
        // no gripper state
    }

}
