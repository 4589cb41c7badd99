/*
 * Handles the scene side of the HCP pick-and-place task: placing the pick object and the place
 * zone, loading robot states, applying actions, computing a shaped reward and writing the
 * observation vector. The step counter cnt is shared across calls; it is zeroed whenever the
 * object is respawned or a state is loaded. Act, computeReward and getObservations each fetch the
 * gripper again from the controller. getObservations pads the joint blocks with zeros to a
 * seven-joint layout, so a robot with up to seven joints always produces 60 values. initManager
 * must run before observations start so the reset counter is set.
 */
using System.Collections.Generic;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class PaP_HCP_manager : MonoBehaviour
{
    public Transform pick_zone;

    public Transform place_zone;

    float[] consigne;

    public Controller robot_controller;

    bool eval_mode = false;

    /// <summary>
    /// Joint slots per observation block; robots with fewer joints are padded with zeros up to this
    /// count.
    /// </summary>
    int MAX_STATE_DIM = 7;

    /// <summary>
    /// Values per joint in the relative-pose block: three for position and three for rotation.
    /// </summary>
    int RELATIVE_POSE_DIM = 6;

    int seed;

    /// <summary>
    /// Counts observation steps since the last respawn or state load; once it reaches
    /// RESET_COUNTER, the gripper is reset on every step.
    /// </summary>
    int cnt = 0;

    Gripper gripper;

    public bool train;

    /// <summary>
    /// Stays zero until initManager sets it to 199.
    /// </summary>
    int RESET_COUNTER;

    bool should_restart;

    public Transform table;


    // Start is called before the first frame update
    void Start()
    {
    }

    public void initManager()
    {
        RESET_COUNTER = 199;
    }

    /// <summary>
    /// If the object sticks to the gripper, the reward is 1.2/e^d, where d is the distance from the
    /// pick object to the place zone; d=0.5 gives about 0.728. Otherwise it is -0.3 times the
    /// distance from the effector to the object; a distance of 1.0 gives -0.3.
    /// </summary>
    public float computeReward()
    {
        gripper = robot_controller.get_gripper();
        float reward;

        bool has_stuck = gripper.is_sticking();

        float effector_to_target = Vector3.Distance(gripper.get_effector_position(), pick_zone.transform.position);
        float picking_zone_to_placing_zone = Vector3.Distance(place_zone.transform.position, pick_zone.transform.position);
        if (has_stuck)
        {
            // Grows toward 1.2 as the carried object approaches the place zone.
            reward = 1.2f / Mathf.Exp(picking_zone_to_placing_zone);
        }
        else
        {
            reward = -0.3f * effector_to_target;
        }
        // Applies in both cases: an effector rotation of 90 costs 0.075, and one of ±180 costs
        // 0.15.
        reward -= 0.15f * Mathf.Abs(gripper.get_effector_rotation() / 180.0f);


        return reward;
    }


    /// <summary>
    /// Zeros cnt and clears the object's velocities so it does not keep its motion from before.
    /// </summary>
    public void SpawnTarget()
    {
        cnt = 0;
        float x, y, z = 0.5921f;
        y = Random.Range(-3, -1.6f);
        x = Random.Range(-0.65f, 0.65f);

        pick_zone.rotation = Quaternion.Euler(Vector3.zero);
        Rigidbody rb = pick_zone.GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        // Components are written in the order (y, z, x). The "y" draw in [-3,-1.6] becomes local
        // x, the fixed 0.5921 becomes local y (height), and the "x" draw in [-0.65,0.65] becomes
        // local z.
        pick_zone.transform.localPosition = new Vector3(y, z, x);
    }


    /// <summary>
    /// Each table row holds n joint angles in degrees followed by the object's local x, y, z. A
    /// 6-joint robot therefore uses columns 0–5 as angles (divided by 180) and columns 6–8 as the
    /// position.
    /// </summary>
    public void LoadRobotState(double[,] picking_init_pose)
    {
        cnt = 0;
        int joint_values_to_load = robot_controller.get_robot_n_joints();
        // The integer Range excludes its upper bound, so rows 0–8 are drawn and the table needs at
        // least nine rows.
        int i = Random.Range(0, 9);

        pick_zone.rotation = Quaternion.Euler(Vector3.zero);

        float[] joint_values = new float[joint_values_to_load];
        for (int j = 0; j < joint_values_to_load; j++)
        {
            joint_values[j] = (float)picking_init_pose[i, j] / 180.0f;
        }

        pick_zone.transform.localPosition = new Vector3(
            (float)picking_init_pose[i, joint_values_to_load],
            (float)picking_init_pose[i, joint_values_to_load + 1],
            (float)picking_init_pose[i, joint_values_to_load + 2]);

        robot_controller.set_robot_state(joint_values);
        // Sets the gripper to 1.0 after the joints, the top of the range that Act feeds it.
        robot_controller.get_gripper().set_gripper_state(1.0f);
    }

    public void SetInitStateRobot(float[] init_pose)
    {
        robot_controller.set_robot_state(init_pose);
    }
    public void SpawnTargetZone()
    {
        // z and x defines horizontal plane
        float z = Random.Range(-2.53f, -1.714f);
        float y = Random.Range(1.25f, 2.125f);
        float x = Random.Range(1.26f, 2.19f);

        // Components are written in the order (z, y, x), so the first draw sets local x and the
        // last sets local z.
        place_zone.transform.localPosition = new Vector3(z, y, x);
    }


    /// <summary>
    /// The first n actions, where n is the robot's joint count, are clamped to [-1,1] as joint
    /// targets; the last action drives the gripper. With 8 actions and a 6-joint robot, index 6 is
    /// never read.
    /// </summary>
    public void Act(ActionBuffers actionBuffers)
    {
        gripper = robot_controller.get_gripper();

        float[] jointsTarget = new float[robot_controller.get_robot_n_joints()];

        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            jointsTarget[i] = Mathf.Clamp(actionBuffers.ContinuousActions[i], -1.0f, 1.0f);
        }

        float gripper_action = actionBuffers.ContinuousActions[actionBuffers.ContinuousActions.Length - 1];
        gripper_action = Mathf.Clamp(gripper_action, -1.0f, 1.0f);

        gripper.set_gripper_state(gripper_action);
        robot_controller.set_joints_target(jointsTarget);
    }


    public void getObservations(VectorSensor sensor)
    {
        gripper = robot_controller.get_gripper();
        int gripperState = 0;
        float[] joints_position = robot_controller.get_joints_position();
        float[] joints_velocities = robot_controller.get_joints_velocities();


        // The three directions are measured from the robot root and divided by the arm range, so a
        // point at full reach gives a value near 1 on its axis.
        Vector3 pick_zone_dir = (pick_zone.transform.position - robot_controller.get_root_position());
        Vector3 place_zone_dir = (place_zone.transform.position - robot_controller.get_root_position());
        Vector3 gripper_position = (gripper.get_effector_position() - robot_controller.get_root_position());

        sensor.AddObservation(pick_zone_dir.x / robot_controller.get_arm_range());
        sensor.AddObservation(pick_zone_dir.y / robot_controller.get_arm_range());
        sensor.AddObservation(pick_zone_dir.z / robot_controller.get_arm_range());

        sensor.AddObservation(place_zone_dir.x / robot_controller.get_arm_range());
        sensor.AddObservation(place_zone_dir.y / robot_controller.get_arm_range());
        sensor.AddObservation(place_zone_dir.z / robot_controller.get_arm_range());

        if (gripper.is_sticking())
        {
            gripperState = 1;
        }
        sensor.AddObservation(gripperState);


        sensor.AddObservation(gripper_position.x / robot_controller.get_arm_range());
        sensor.AddObservation(gripper_position.y / robot_controller.get_arm_range());
        sensor.AddObservation(gripper_position.z / robot_controller.get_arm_range());

        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(joints_position[i]);
        }

        // For example, a 6-joint robot gets size_diff = 1: one zero after the positions and one
        // after the velocities.
        int size_diff = MAX_STATE_DIM - robot_controller.get_robot_n_joints();
        if (size_diff != 0)
        {
            for (int i = 0; i < size_diff; i++)
            {
                sensor.AddObservation(0);
            }
        }

        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            // Velocities are divided by 1.8 to scale them.
            sensor.AddObservation(joints_velocities[i] / 1.8f);
        }

        if (size_diff != 0)
        {
            for (int i = 0; i < size_diff; i++)
            {
                sensor.AddObservation(0);
            }
        }

        // pályán lévő objektumoknak az origóhoz és más fontos pontokhoz viszonyított pozíciója a bemenete 

        List<Vector3> joints_relative_positions = robot_controller.get_relative_joints_positions();
        List<Vector3> joints_relative_rotations = robot_controller.get_relative_joints_rotations();

        // Covers n-1 entries, six values each. The padding below adds (7-n)*6 zeros, so this block
        // is always 36 values long; a 6-joint robot gives 30 real values plus 6 zeros.
        for (int i = 0; i < robot_controller.get_robot_n_joints() - 1; i++)
        {
            Vector3 relative_position = joints_relative_positions[i];
            Vector3 relative_rotation = joints_relative_rotations[i];

            sensor.AddObservation(relative_position.x);
            sensor.AddObservation(relative_position.y);
            sensor.AddObservation(relative_position.z);
            sensor.AddObservation(relative_rotation.x);
            sensor.AddObservation(relative_rotation.y);
            sensor.AddObservation(relative_rotation.z);
        }

        if (size_diff != 0)
        {
            for (int i = 0; i < size_diff * RELATIVE_POSE_DIM; i++)
            {
                sensor.AddObservation(0);
            }
        }

        // targetFell already respawns the object when its world height is below 0.15 before it
        // returns true.
        if (targetFell())
        {
            SpawnTarget();
        }

        // used for vacuum gripper - unstuck the block 
        if (cnt >= RESET_COUNTER)
        {
            gripper.reset_gripper();
        }
        else
        {
            cnt++;
        }

        // An object farther than 6 units from the table is put back on it.
        if (Vector3.Distance(table.position, pick_zone.transform.position) > 6f)
        {
            SpawnTarget();
        }
    }

    /// <summary>
    /// Respawns the object as a side effect whenever its world height is below 0.15.
    /// </summary>
    public bool targetFell()
    {
        if (pick_zone.transform.position.y < 0.15f)
        {
            SpawnTarget();
            return true;
        }
        return false;
    }
}
