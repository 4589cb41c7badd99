/*
 * Wraps a vacuum end effector whose body, two first-child levels down, carries a VacuumController.
 * It maps a scalar command to stick or unstick, reports sticking, resets the controller, and gives
 * the world position of the body's box collider center.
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

public class VacuumEffector: Effector {    
    private VacuumController vacuum_controller;
    public VacuumEffector(
        GameObject eef
        ) {
        this.effector = eef.transform.GetChild(0).transform.GetChild(0).gameObject;
        vacuum_controller = this.effector.GetComponent<VacuumController>();
    }
    public void set_vacuum_state(
        float state
    ) {
        VacuumState vacuum_state = convert_to_vacuum_state(
            state
            );
        this.vacuum_controller.vacuum_state = vacuum_state;
    }
    private VacuumState convert_to_vacuum_state(
        float state
        ) {
        // Any positive value sticks, while zero, negatives and NaN unstick; for example, 0.5
        // sticks and 0 releases.
        if(state > 0) {
            return (VacuumState.Stick);
        }
        else {
            return (VacuumState.Unstick);
        }
        
    }
    public VacuumState get_vacuum_state() {
        return this.vacuum_controller.vacuum_state;
    }
    public bool is_sticking() {
        return this.vacuum_controller.sticking();
    }

    public override Vector3 get_eef_position() {     
        // The collider center is local, so TransformPoint applies the body's position, rotation
        // and scale to give world coordinates.
        Vector3 box_center = this.effector.GetComponent<BoxCollider>().center;
        return this.effector.transform.TransformPoint(box_center);
    }
    public void reset_vacuum() {
        this.vacuum_controller.reset_vacuum_gripper();
    }
}
