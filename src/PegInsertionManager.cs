/*
 * Drives one peg-insertion arm through a Controller: it moves the goal work space to a random
 * point, sets the arm's starting joint pose, turns agent actions into clamped joint targets,
 * builds the observation vector and scores how far the effector is from the goal collider. The
 * robot and gripper types chosen in initManager are written onto the controller for its later use.
 * Each episode uses SpawnGoalZone and SetInitStateRobot, and each step uses Act, getObservations
 * and computeReward. The train flag switches between a shaped training reward and a sparse
 * evaluation reward, and only the evaluation reward raises should_end_episode.
 */
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine;

public class PegInsertionManager : MonoBehaviour
{
    public GameObject goal_collider;
    public Transform work_space;
    private float[] consigne;
    public Controller robot_controller;
    private int seed;
    /// <summary>
    /// Distance in world units below which the effector counts as being at the goal, in both reward
    /// modes.
    /// </summary>
    private float threshold = 0.05f;
    private bool is_touching;
    public bool train;

    /// <summary>
    /// Set only by a successful evaluation step in computeReward, cleared by SpawnGoalZone at the
    /// start of each episode and read through get_should_end_episode.
    /// </summary>
    private bool should_end_episode;

    public bool get_should_end_episode()
    {
        return should_end_episode;
    }

    /// <summary>
    /// The integer is cast straight to RobotType, so it has to match an enum value; the gripper is
    /// always the peg.
    /// </summary>
    public void initManager(int robot_type)
    {
        robot_controller.robot_type = (RobotType)robot_type;
        robot_controller.gripper_type = GripperType.Peg;

    }

    public float computeReward()
    {
        Gripper gripper = robot_controller.get_gripper();
        Vector3 current_pos = gripper.get_effector_position();
        Vector3 goal_pos = goal_collider.transform.position;
        float diff = Vector3.Distance(current_pos, goal_pos);
        if (train)
        {
            // The penalty grows with how far the effector rotation is from 180 degrees in either
            // direction: 200 degrees gives -0.035 * 20 * 0.01745 ≈ -0.0122, and 180 gives zero.
            float symmetrie_reward = -0.035f * Mathf.Abs(gripper.get_effector_rotation() - 180) * Mathf.Deg2Rad;
            // Inside the threshold the distance term is replaced by a fixed +0.1 bonus, so being
            // 0.03 away at 200 degrees scores about 0.0878.
            if (diff < threshold)
            {
                return 0.1f + symmetrie_reward;
            }
            // Otherwise the reward falls linearly with distance: 0.2 away at 200 degrees gives
            // -0.03 - 0.0122 ≈ -0.042.
            float distance_dependant_reward = -0.150f * diff;

            return distance_dependant_reward + symmetrie_reward;
        }
        // Evaluation is sparse, with no rotation term: exactly 1 on success, else 0.
        if (diff < threshold)
        {
            should_end_episode = true;
            return 1f;
        }
        return 0f;
    }

    public void SpawnGoalZone()
    {
        // Draws a uniform world point with x in [-2.6, -2.0], y in [0.4, 0.6] and z in [-0.6,
        // 0.6].
        float x = UnityEngine.Random.Range(-2.6f, -2.0f);
        float y = UnityEngine.Random.Range(0.4f, 0.6f);
        float z = UnityEngine.Random.Range(-0.6f, 0.6f);
        // Evaluation pins the height at 0.5 but still draws y, so the random sequence advances the
        // same way in both modes.
        if (!train)
        {
            y = 0.5f;
        }
        work_space.position = new Vector3(x, y, z);
        should_end_episode = false;
    }

    public void SetInitStateRobot(float[] init_pose, bool add_noise = false)
    {
        // The pose is copied into a new array, so the caller's init_pose is never modified.
        float[] noisy_pose = new float[init_pose.Length];
        if (add_noise)
        {
            for (int i = 0; i < init_pose.Length; i++)
            {
                // Each joint gets a Gaussian offset with mean 0 and sigma ≈ 0.0117, clamped to
                // ±0.035.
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
        // The action buffer must hold at least as many continuous actions as the robot has joints;
        // any extra actions are ignored.
        float[] vectorAction = new float[robot_controller.get_robot_n_joints()];
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++)
        {
            // Out-of-range actions are clamped, e.g. 1.4 becomes 1.
            vectorAction[i] = Mathf.Clamp(actionBuffers.ContinuousActions[i], -1f, 1f);
        }
        robot_controller.set_joints_target(vectorAction);

    }

    /// <summary>
    /// Emits 2n + 6 values for n joints: angles, then velocities divided by 1.8, then goal and
    /// effector positions relative to the robot root, divided by the arm range. A 6-joint arm gives
    /// 18 values, and the agent's observation size has to match.
    /// </summary>
    public void getObservations(VectorSensor sensor)
    {
        Gripper gripper = robot_controller.get_gripper();
        float[] current_joints_angle = robot_controller.get_joints_position();
        float[] current_joints_velocities = robot_controller.get_joints_velocities();

        Vector3 goal_pos = goal_collider.transform.position - robot_controller.get_root_position();
        Vector3 effector_pos = gripper.get_effector_position() - robot_controller.get_root_position();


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
        Debug.Log(effector_pos.y/robot_controller.get_arm_range());
    }

    /// <summary>
    /// Polar method: it draws (u, v) uniformly in the unit disc, rejecting points with S ≥ 1, and
    /// turns u into one standard normal sample; v only takes part in the rejection test.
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
        // Sigma is a third of the half-width, so the clamp at the bounds sits at three sigma; for
        // (-0.035, 0.035) the mean is 0 and sigma ≈ 0.0117.
        float sigma = (maxValue - mean) / 3.0f;

        return Mathf.Clamp(threeSigma * sigma + mean, minValue, maxValue);
    }
}
