/*
 * Adapts a gripper whose first child holds a PincherController to the Gripper interface. It turns
 * a signed command into a pinch state and reads position and velocity from the fingers.
 */
using UnityEngine;

public class PinchGripper : Gripper
{
    PincherController grip_controller;
    public PinchGripper(GameObject gripper)
    {
        grip_controller = gripper.transform.GetChild(0).GetComponent<PincherController>();
        
    }

    public override void set_gripper_state(float state)
    {
        // Only the sign matters: 0.3 gives Closing, -0.3 Opening, 0 Fixed.
        PinchState grip = convert_to_grip_state(state);
        grip_controller.gripState = grip;
    }

    public override object get_gripper_state()
    {
        return grip_controller.gripState;
    }

    public float get_pinch_value()
    {
        return grip_controller.grip;
    }

    public override Vector3 get_effector_position()
    {
        float x = (grip_controller.fingerA.transform.position.x+ grip_controller.fingerB.transform.position.x)/2;
        // Height comes from fingerA alone, while x and z are the midpoint of both fingers.
        float y = grip_controller.fingerA.transform.position.y;
        float z = (grip_controller.fingerA.transform.position.z + grip_controller.fingerB.transform.position.z) / 2;

        return new Vector3(x, y, z);
    }

    public override float get_effector_rotation()
    {
        return 0;
    }

    public override Vector3 get_effector_velocity()
    {
        // The velocity of fingerA's body stands for the whole effector.
        return grip_controller.fingerA.GetComponent<ArticulationBody>().velocity;
    }

    private PinchState convert_to_grip_state(float grip_state)
    {
        if (grip_state > 0) return PinchState.Closing;
        if (grip_state < 0) return PinchState.Opening;

        return PinchState.Fixed;
    }

    public override void reset_gripper()
    {
        
    }

}
