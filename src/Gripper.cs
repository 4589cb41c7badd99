/*
 * Contract used by the controller and the robot builders: set a scalar grip state, read the
 * effector position, z rotation and velocity, reset, and read the state. is_sticking gives false
 * unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Assertions;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;

public abstract class Gripper {
    // main abstrct class for different types of grippers
    public abstract void set_gripper_state(float state);
    public abstract Vector3 get_effector_velocity();
    public abstract Vector3 get_effector_position();
    public abstract float get_effector_rotation();
    public abstract void reset_gripper();
    public abstract object get_gripper_state();
    
    public virtual bool is_sticking() {
        return false;
    }

}
