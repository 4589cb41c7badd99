/*
 * Provides the scene logic for a pick-and-place task using a vacuum effector. In training the
 * reward is shaped by distances. In evaluation it is a two-step signal: when the object comes
 * within 0.15 of the place target the vacuum is released and 0 is returned, and the next call
 * returns 1.0, which the agent uses to end the episode. Each observation has 2n+10 values for an
 * n-joint robot, for example 22 for six joints. Every method casts the controller's effector to
 * VacuumEffector, so the robot's effector must be of that type.
 */
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;

public class PickAndPlaceManager_ : MonoBehaviour
{
    public Transform pick_target;

    public Transform place_target;

    float[] consigne;

    public RobotController robot_controller;

    bool eval_mode = false;

    int seed;

    int cnt = 0;

    VacuumEffector effector;

    public bool train;

    /// <summary>
    /// Set when the object reaches the place target in evaluation, and cleared by the next
    /// computeReward call, which then returns 1.0.
    /// </summary>
    bool should_restart;

    public Transform table;


    // based on current robot state and whether the object has stuck to the gripper 
    // reward the robot for reaching correct stage 
    public float computeReward()
    {
        effector = (VacuumEffector)robot_controller.get_effector();

        float reward;

        bool has_stuck = effector.is_sticking();

        float effector_to_target = Vector3.Distance(effector.get_eef_position(), pick_target.transform.position);
        float picking_zone_to_placing_zone = Vector3.Distance(place_target.transform.position, pick_target.transform.position);

        if (train)
        {
            if (has_stuck)
            {
                // Carrying the object to 0.5 from the place target gives 1.2/e^0.5, about 0.728;
                // the reward approaches 1.2 at zero distance.
                reward = 1.2f / Mathf.Exp(picking_zone_to_placing_zone);
            }
            else
            {
                // An effector 2 units from the object gives -0.6.
                reward = -0.3f * effector_to_target;
            }
            return reward;
        }
        else
        {
            if (should_restart)
            {
                should_restart = false;
                return 1.0f;
            }
            else
            {
                // Releasing the vacuum here drops the object at the goal before the next call
                // reports success.
                if (picking_zone_to_placing_zone < 0.15f)
                {
                    effector.reset_vacuum();
                    should_restart = true;

                    return 0.0f;
                }
            }
            return 0.0f;
        }
    }


    /// <summary>
    /// Components are written as (y, z, x): the first draw becomes local x, 0.5921 becomes height,
    /// and the second draw becomes local z. The object's velocities are zeroed so it rests where
    /// placed.
    /// </summary>
    public void SpawnTarget()
    {
        cnt = 0;
        float x, y, z = 0.5921f;
        y = Random.Range(-3, -1.6f);
        x = Random.Range(-0.65f, 0.65f);

        pick_target.rotation = Quaternion.Euler(Vector3.zero);
        Rigidbody rb = pick_target.GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        pick_target.transform.localPosition = new Vector3(y, z, x);
    }


    /// <summary>
    /// Rows 0–4 are drawn, so the table needs at least five rows. Each row holds n joint angles in
    /// degrees (divided by 180 here) followed by the object's local x, y, z.
    /// </summary>
    public void LoadRobotState(double[,] picking_init_pose)
    {
        cnt = 0;
        int i = Random.Range(0, 5);
        int joint_values_to_load = robot_controller.get_robot_n_joints();

        pick_target.rotation = Quaternion.Euler(Vector3.zero);

        float[] joint_values = new float[joint_values_to_load];
        for (int j = 0; j < joint_values_to_load; j++)
        {
            joint_values[j] = (float)picking_init_pose[i, j] / 180.0f;
        }

        pick_target.transform.localPosition = new Vector3(
            (float)picking_init_pose[i, joint_values_to_load],
            (float)picking_init_pose[i, joint_values_to_load + 1],
            (float)picking_init_pose[i, joint_values_to_load + 2]);

        robot_controller.set_robot_state(joint_values);

        effector = (VacuumEffector)robot_controller.get_effector();
        // Turns the vacuum to 1.0 after the joints are set.
        effector.set_vacuum_state(1.0f);
    }

    public void SetInitStateRobot(float[] init_pose)
    {
        robot_controller.set_robot_state(init_pose);
    }
    public void SpawnTargetZone()
    {
        // Components are written as (z, y, x), so the first draw sets local x.
        float z = Random.Range(-2.53f, -1.714f);
        float y = Random.Range(1.25f, 2.125f);
        float x = Random.Range(1.26f, 2.19f);

        place_target.transform.localPosition = new Vector3(z, y, x);
    }


    public void Act(ActionBuffers actionBuffers)
    {
        float[] jointsTarget = new float[robot_controller.get_robot_n_joints()];
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            // Joint targets are clamped to ±0.45, tighter than the ±1 used for the effector; an
            // action of 0.8 becomes 0.45.
            jointsTarget[i] = Mathf.Clamp(actionBuffers.ContinuousActions[i], -0.45f, 0.45f);
        }

        // The last action always controls the vacuum, whatever the joint count.
        float effector_action = actionBuffers.ContinuousActions[actionBuffers.ContinuousActions.Length - 1];
        effector_action = Mathf.Clamp(effector_action, -1.0f, 1.0f);
        effector = (VacuumEffector)robot_controller.get_effector();
        effector.set_vacuum_state(effector_action);
        robot_controller.set_joints_target(jointsTarget);
    }


    public void getObservations(VectorSensor sensor)
    {
        effector = (VacuumEffector)robot_controller.get_effector();

        // 1 while the object sticks to the effector, 0 otherwise.
        int effectorState = 0;
        float[] joints_position = robot_controller.get_joints_position();
        float[] joints_velocities = robot_controller.get_joints_velocities();

        Vector3 pick_target_dir = (pick_target.transform.position - robot_controller.get_root_position());
        Vector3 place_target_dir = (place_target.transform.position - robot_controller.get_root_position());
        Vector3 effector_position = (effector.get_eef_position() - robot_controller.get_root_position());

        if (effector.is_sticking())
        {
            effectorState = 1;
        }
        // Order: joint positions, then velocities divided by 1.8, then the pick and place
        // directions, the stick flag and the effector position. The last three are relative to the
        // robot root and divided by the arm range.
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(joints_position[i]);
        }

        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(joints_velocities[i] / 1.8f);
        }

        sensor.AddObservation(pick_target_dir.x / robot_controller.get_arm_range());
        sensor.AddObservation(pick_target_dir.y / robot_controller.get_arm_range());
        sensor.AddObservation(pick_target_dir.z / robot_controller.get_arm_range());

        sensor.AddObservation(place_target_dir.x / robot_controller.get_arm_range());
        sensor.AddObservation(place_target_dir.y / robot_controller.get_arm_range());
        sensor.AddObservation(place_target_dir.z / robot_controller.get_arm_range());

        sensor.AddObservation(effectorState);

        sensor.AddObservation(effector_position.x / robot_controller.get_arm_range());
        sensor.AddObservation(effector_position.y / robot_controller.get_arm_range());
        sensor.AddObservation(effector_position.z / robot_controller.get_arm_range());

        // targetFell respawns the object itself when its world height is below 0.15.
        if (targetFell())
        {
            SpawnTarget();
        }

        // used with differential kinematics arms with absolute actions, arm can get quite far away from the table
        if (Vector3.Distance(table.position, pick_target.transform.position) > 6f)
        {
            SpawnTarget();
        }
    }

    /// <summary>
    /// Returns true and respawns the object when its world height is below 0.15.
    /// </summary>
    public bool targetFell()
    {
        if (pick_target.transform.position.y < 0.15f)
        {
            SpawnTarget();
            return true;
        }
        return false;
    }
}
