/*
 * Runs the reaching task for ReacherAgent: it spawns the target at a random local position, resets
 * the arm to a fixed start pose, applies clamped joint targets and, in the same Act call, moves
 * the target one step along a random bounded path. The reward is the negative effector-to-target
 * distance, and observations hold scaled joint state plus world target and effector positions.
 * Target motion advances only when an action arrives, and because the direction starts at zero,
 * the first move only draws a direction.
 */
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine;


public class ReacherManager : MonoBehaviour
{
    private int seed = 42;
    public Transform reach_target;
    public float target_speed = 0.02f;
    private float[] consigne;
    /// <summary>
    /// Height band the moving target must stay strictly inside.
    /// </summary>
    private float max_y = 3.1f;
    private float min_y = 1.3f;
    private bool new_pos_is_ok = true;
    public RobotController robot_controller;
    private CollectTrajectories trajectories_recorder;
    /// <summary>
    /// Starts as Vector3.zero, which the bounds check rejects, so the first random() call only
    /// draws a direction without moving the target.
    /// </summary>
    private Vector3 direction;
    private float contour_max_radius = 3.1f;
    private float contour_min_radius = 1f;

    private float contour_x;
    /// <summary>
    /// Number of steps between forced redraws of the target direction.
    /// </summary>
    private int freq_direction_change = 200;
    private int cnt_direction_change;

    public float computeReward()
    {
        Effector gripper = robot_controller.get_effector();
        Vector3 current_pos = gripper.get_eef_position();
        Vector3 target_pos = reach_target.position;
        float diff = Vector3.Distance(current_pos, target_pos);
        // The reward is -0.3 per unit of distance and never positive: 1.0 away gives -0.3, and
        // touching gives 0.
        float distance_dependant_reward = -0.3f * diff;
        Debug.Log(gripper.get_eef_rotation());


        return distance_dependant_reward;
    }

    /// <summary>
    /// Copies init_pose unchanged without reading add_noise, so every episode starts from the same
    /// pose.
    /// </summary>
    public void SetInitStateRobot(float[] init_pose, bool add_noise = false)
    {
        float[] noisy_pose = new float[init_pose.Length];
        for (int i = 0; i < init_pose.Length; i++)
        {
            noisy_pose[i] = init_pose[i];
        }
        robot_controller.set_robot_state(noisy_pose);
    }


    public void SpawnReachTarget()
    {
        // The spawn box, x in [-2.5, -1.5], y in [1.5, 2.9], z in [-1.5, 1.5], lies within the
        // movement bounds; its largest horizontal radius is √(2.5² + 1.5²) ≈ 2.92 < 3.1.
        float z = UnityEngine.Random.Range(-1.5f, 1.5f);
        float y = UnityEngine.Random.Range(1.5f, 2.9f);
        float x = UnityEngine.Random.Range(-2.5f, -1.5f);
        reach_target.localPosition = new Vector3(x, y, z);
    }

    /// <summary>
    /// Horizontal distance from the local origin in the x–z plane.
    /// </summary>
    public float radius(Vector3 position)
    {
        float x = position[0];
        float z = position[2];
        return Mathf.Sqrt(x * x + z * z);
    }

    /// <summary>
    /// Unit vector from random angles; theta sets z, and the length is 1 for any draw.
    /// </summary>
    private Vector3 change_direction()
    {
        float phi = UnityEngine.Random.Range(
            -Mathf.PI,
            Mathf.PI
        );
        float theta = UnityEngine.Random.Range(
            -Mathf.PI / 2,
            Mathf.PI / 2
        );
        return new Vector3(
            Mathf.Cos(theta) * Mathf.Cos(phi),
            Mathf.Cos(theta) * Mathf.Sin(phi),
            Mathf.Sin(theta)
        );
    }

    private void random()
    {
        // Chenge direction of the random members around the contour part
        if (cnt_direction_change == freq_direction_change)
        {
            direction = change_direction();
            cnt_direction_change = 0;
        }
        // Candidate position one step ahead, kept only if every bound holds.
        Vector3 directionTranslation = reach_target.transform.localPosition + direction * target_speed;

        // if the new position is within authorized limits
        new_pos_is_ok =
            (directionTranslation.z <= 2.5f)
            && (directionTranslation.z >= -2.5f)
            && (direction != Vector3.zero)
            && (directionTranslation.y < max_y)
            && (directionTranslation.y > min_y)
            && (directionTranslation.x < -1.25f)
            && (radius(directionTranslation) < contour_max_radius);
        // Out-of-bounds steps are skipped and a new direction is drawn; e.g. at y = 3.09 moving up
        // by 0.02 gives 3.11, which fails y < 3.1.
        if (new_pos_is_ok)
        {
            reach_target.transform.localPosition = directionTranslation;
        }
        else
        {
            // change direction to respect bounds
            direction = change_direction();
        }
        // The counter advances on every call, so a redraw comes every 200 action steps.
        cnt_direction_change = cnt_direction_change + 1;
    }

    public void Act(ActionBuffers actionBuffers)
    {
        float[] vectorAction = new float[robot_controller.get_robot_n_joints()];
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            // Actions are clamped to [-1, 1]; the buffer needs at least one value per joint.
            vectorAction[i] = Mathf.Clamp(actionBuffers.ContinuousActions[i], -1f, 1f);
        }
        robot_controller.set_joints_target(vectorAction);
        // The target moves after the joint targets are set, once per action step.
        random();

    }

    /// <summary>
    /// Emits 2n + 6 values: joint angles, velocities divided by 1.8, then the target and effector
    /// world positions divided by the arm range; unlike the peg managers, these positions are not
    /// made relative to the robot root.
    /// </summary>
    public void getObservations(VectorSensor sensor)
    {
        Vector3 current_pos = robot_controller.get_effector().get_eef_position();
        Vector3 target_pos = reach_target.position;
        float[] current_joints_angle = robot_controller.get_joints_position();
        float[] current_joints_velocities = robot_controller.get_joints_velocities();

        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(current_joints_angle[i]);
        }
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(current_joints_velocities[i] / 1.8f);
        }
        sensor.AddObservation(target_pos.x / robot_controller.get_arm_range());
        sensor.AddObservation(target_pos.y / robot_controller.get_arm_range());
        sensor.AddObservation(target_pos.z / robot_controller.get_arm_range());
        sensor.AddObservation(current_pos.x / robot_controller.get_arm_range());
        sensor.AddObservation(current_pos.y / robot_controller.get_arm_range());
        sensor.AddObservation(current_pos.z / robot_controller.get_arm_range());
    }
}
