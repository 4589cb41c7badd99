using UnityEngine;

// Drives the two prismatic fingers of the pinch gripper. grip goes from 0 (open) to 1 (closed):
// it moves toward 1 while Closing, toward 0 while Opening, and holds while Fixed.
public class PincherController : MonoBehaviour
{
    public PinchState gripState = PinchState.Fixed;
    public float grip = 0.0f;
    // grip change per second
    public float speed = 1.0f;
    // finger displacement from open to closed
    public float travel = 0.025f;
    public GameObject fingerA;
    public GameObject fingerB;

    void FixedUpdate()
    {
        if (gripState == PinchState.Closing)
        {
            grip = Mathf.MoveTowards(grip, 1.0f, speed * Time.fixedDeltaTime);
        }
        else if (gripState == PinchState.Opening)
        {
            grip = Mathf.MoveTowards(grip, 0.0f, speed * Time.fixedDeltaTime);
        }

        // the fingers face each other, so they close in opposite directions
        set_finger_target(fingerA, grip * travel);
        set_finger_target(fingerB, -grip * travel);
    }

    void set_finger_target(GameObject finger, float target)
    {
        ArticulationBody finger_body = finger.GetComponent<ArticulationBody>();
        ArticulationDrive drive = finger_body.xDrive;
        drive.target = target;
        finger_body.xDrive = drive;
    }
}
