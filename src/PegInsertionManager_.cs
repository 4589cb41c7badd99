/*
 * Peg-insertion manager used by PegInsertionAgent_ through a RobotController and its Effector: it
 * moves the work space to a random position, resets the arm to a start pose, applies clamped joint
 * targets, builds observations and scores the effector's distance to the goal collider. The reward
 * and observation logic matches PegInsertionManager, but actions are clamped to a narrower range
 * and start-pose noise follows train rather than the caller's flag.
 */
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine;

public class PegInsertionManager_ : MonoBehaviour
{
    public GameObject goal_collider;
    public Transform work_space;
    private float[] consigne;
    public RobotController robot_controller;
    /// <summary>
    /// Distance in world units below which the effector counts as being at the goal.
    /// </summary>
    private float threshold = 0.05f;
    public bool train;
    /// <summary>
    /// Set only when an evaluation step reaches the goal.
    /// </summary>
    private bool should_end_episode;

    /// <summary>
    /// In training the reward is -0.15 per unit of distance plus a rotation penalty, replaced by
    /// +0.1 plus that penalty within 0.05; in evaluation it is 1 on success and 0 otherwise.
    /// Example: 0.4 away at 160 degrees gives -0.06 - 0.0122 ≈ -0.072.
    /// </summary>
    public float computeReward()
    {
        Effector gripper = robot_controller.get_effector();
        Vector3 current_pos = gripper.get_eef_position();
        Vector3 goal_pos = goal_collider.transform.position;
        float diff = Vector3.Distance(current_pos, goal_pos);
        if (train)
        {
            // The penalty is 0.035 per radian of deviation from 180 degrees, in either direction.
            float symmetrie_reward = -0.035f * Mathf.Abs(gripper.get_eef_rotation() - 180) * Mathf.Deg2Rad;
            if (diff < threshold)
            {
                return 0.1f + symmetrie_reward;
            }
            float distance_dependant_reward = -0.150f * diff;

            return distance_dependant_reward + symmetrie_reward;
        }
        // Success returns exactly 1 and also sets should_end_episode.
        if (diff < threshold)
        {
            should_end_episode = true;
            return 1f;
        }
        return 0f;
    }

    /// <summary>
    /// Places the work space at a random world point with x between -2.0 and -2.6, y in [0.4, 0.6]
    /// and z in [-0.6, 0.6].
    /// </summary>
    public void SpawnGoalZone()
    {
        float x = UnityEngine.Random.Range(-2f, -2.6f);
        float y = UnityEngine.Random.Range(0.4f, 0.6f);
        float z = UnityEngine.Random.Range(-0.6f, 0.6f);
        // Outside training the height is fixed at 0.5, while x and z stay random.
        if (!train)
        {
            y = 0.5f;
        }
        work_space.position = new Vector3(x, y, z);
    }

    /// <summary>
    /// The add_noise argument is not read: Gaussian jitter of up to ±0.035 per joint is added
    /// whenever train is set, and evaluation starts from the exact pose.
    /// </summary>
    public void SetInitStateRobot(float[] init_pose, bool add_noise = false)
    {
        float[] noisy_pose = new float[init_pose.Length];
        if (train)
        {
            for (int i = 0; i < init_pose.Length; i++)
            {
                noisy_pose[i] = init_pose[i] + RandomGaussian(-0.035f, 0.035f);
            }
        }
        else
        {
            for (int i = 0; i < init_pose.Length; i++)
            {
                noisy_pose[i] = init_pose[i];
            }
        }

        robot_controller.set_robot_state(noisy_pose);
    }

    public void Act(ActionBuffers actionBuffers)
    {
        float[] vectorAction = new float[robot_controller.get_robot_n_joints()];
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            // Each action is clamped to [-0.25, 0.25], so 0.6 becomes 0.25 and -1 becomes -0.25.
            vectorAction[i] = Mathf.Clamp(actionBuffers.ContinuousActions[i], -0.25f, 0.25f);
        }
        robot_controller.set_joints_target(vectorAction);

    }

    /// <summary>
    /// Emits 2n + 6 values: joint angles, velocities divided by 1.8, then goal and effector
    /// positions relative to the robot root, divided by the arm range.
    /// </summary>
    public void getObservations(VectorSensor sensor)
    {
        Effector gripper = robot_controller.get_effector();
        float[] current_joints_angle = robot_controller.get_joints_position();
        float[] current_joints_velocities = robot_controller.get_joints_velocities();

        Vector3 goal_pos = goal_collider.transform.position - robot_controller.get_root_position();
        Vector3 effector_pos = gripper.get_eef_position() - robot_controller.get_root_position();


        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(current_joints_angle[i]);
        }
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            sensor.AddObservation(current_joints_velocities[i] / 1.8f);
        }
        sensor.AddObservation(goal_pos.x / robot_controller.get_arm_range());
        sensor.AddObservation(goal_pos.y / robot_controller.get_arm_range());
        sensor.AddObservation(goal_pos.z / robot_controller.get_arm_range());
        sensor.AddObservation(effector_pos.x / robot_controller.get_arm_range());
        sensor.AddObservation(effector_pos.y / robot_controller.get_arm_range());
        sensor.AddObservation(effector_pos.z / robot_controller.get_arm_range());
        print(effector_pos.y/robot_controller.get_arm_range());
    }
    /// <summary>
    /// Polar-method sampler: it returns a normal sample with its mean at the midpoint of the range
    /// and sigma one third of the half-width, clamped to [minValue, maxValue].
    /// </summary>
    public static float RandomGaussian(float minValue = 0.0f, float maxValue = 1.0f)
    {
        float u, v, S;
        do
        {
            u = 2.0f * UnityEngine.Random.value - 1.0f;
            v = 2.0f * UnityEngine.Random.value - 1.0f;
            S = u * u + v * v;
        }
        while (S >= 1.0f);

        // Standard Normal Distribution
        float threeSigma = u * Mathf.Sqrt(-2.0f * Mathf.Log(S) / S);

        // Normal Distribution centered between the min and max value
        // and clamped following the "three-sigma rule"
        float mean = (minValue + maxValue) / 2.0f;
        float sigma = (maxValue - mean) / 3.0f;

        return Mathf.Clamp(threeSigma * sigma + mean, minValue, maxValue);
    }
}
