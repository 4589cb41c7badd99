/*
 * Moves a reach target along a random, bounded path and makes a Controller-driven arm follow the
 * joint angles held by a ShadowRobot, both in FixedUpdate. The target sits still for the first
 * physics steps, then moves target_speed along a direction that is redrawn every 200 steps or
 * whenever the next step would leave the allowed region. When record_trajectories is on, the
 * random generator is reseeded from an incrementing seed before each draw so runs can be repeated,
 * and a CollectTrajectories component on the same GameObject is initialized for logging.
 */
using UnityEngine;

public class RandomMovement : MonoBehaviour
{
    public Transform reach_target;
    /// <summary>
    /// Starting seed for repeatable recording; it goes up by one after every reseed, giving 28, 29,
    /// 30 and so on.
    /// </summary>
    private int seed = 28;
    /// <summary>
    /// Distance the target moves per step; with a unit direction that is 0.02 units per
    /// FixedUpdate.
    /// </summary>
    public float target_speed = 0.02f;
    private float contour_max_radius = 3.1f;
    private float contour_min_radius = 1f;
    private float max_y = 2.9f;
    private float min_y = 1.1f;
    private bool new_pos_is_ok = true;
    public bool record_trajectories;
    private CollectTrajectories trajectories_recorder;
    public Controller robot_controller;
    public ShadowRobot shadow_robot;
    public int robot_type;
    /// <summary>
    /// Number of steps between forced direction changes.
    /// </summary>
    private int freq_direction_change = 200;

    private Gripper gripper;


    // Start is called before the first frame update
    private void Start()
    {
        // The robot type is set on the controller before build_robot.
        robot_controller.robot_type = (RobotType)robot_type;
        robot_controller.build_robot(null, 0);
        if (record_trajectories)
        {
            trajectories_recorder = GetComponent<CollectTrajectories>();
            trajectories_recorder.init();
        }
        reach_target.localPosition = new Vector3(-2f, 2.5f, 0f);
        if (record_trajectories)
        {
            // Reseeding before the initial direction is drawn makes that first direction the same
            // in every recorded run.
            Random.InitState(seed);
            seed = seed + 1;
        }
        // The initial direction has components in [-1, 2] and is not normalized, so its steps can
        // be longer or shorter than later unit-length ones until the first redraw.
        float x = Random.Range(-1f, 2f);
        float y = Random.Range(-1f, 2f);
        float z = Random.Range(-1f, 2f);
        direction = new Vector3(x, y, z);
    }


    public void move_robot()
    {
        // The shadow robot's desired angles go straight to the controller as joint targets.
        float[] vectorAction = shadow_robot.desired_angles;
        float[] current_joints_angle = robot_controller.get_joints_position();
        robot_controller.set_joints_target(vectorAction);
    }

    /// <summary>
    /// Horizontal distance from the local origin in the x–z plane; y is ignored.
    /// </summary>
    public float radius(Vector3 position)
    {
        float x = position[0];
        float z = position[2];
        return Mathf.Sqrt(x * x + z * z);
    }

    /// <summary>
    /// Counts the idle physics steps before the target starts moving.
    /// </summary>
    int cnt = 0;
    float contour_x;
    Vector3 direction;
    int cnt_direction_change;
    /// <summary>
    /// Returns a unit vector from random spherical angles, with theta setting the z component;
    /// because cos²θ(cos²φ + sin²φ) + sin²θ = 1, its length is always 1.
    /// </summary>
    private Vector3 change_direction()
    {
        if (record_trajectories)
        {
            Random.InitState(seed);
            seed = seed + 1;
        }
        float phi = Random.Range(
            -Mathf.PI,
            Mathf.PI
        );
        float theta = Random.Range(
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
        // Candidate position one step ahead; it is kept only if it passes every bound.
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
        // A rejected step leaves the target in place for this step and draws a new direction, and
        // a zero direction is always rejected. Example: at y = 2.89 moving straight up gives 2.91,
        // which fails y < 2.9.
        if (new_pos_is_ok)
        {
            reach_target.transform.localPosition = directionTranslation;
        }
        else
        {
            // change direction to respect bounds
            direction = change_direction();
        }
        // The counter advances on accepted and rejected steps alike, so a redraw comes every 200
        // calls whether or not a bound was hit.
        cnt_direction_change = cnt_direction_change + 1;
    }

    public void move_target()
    {
        // cnt has to exceed 150, so the first 151 calls only count; after that each call moves the
        // target, logging its state first when recording.
        if (cnt > 150)
        {
            if (record_trajectories)
            {
                log_target_state();
                trajectories_recorder.i++;
            }
            random();
        }
        else
        {
            cnt++;
        }
    }

    private void FixedUpdate()
    {
        // Each physics step moves the target before giving the robot its new joint targets.
        move_target();
        move_robot();
    }

    /// <summary>
    /// Builds 2n values rounded to 4 decimals, joint angles followed by velocities divided by 1.8
    /// (12 values for 6 joints), and passes them to the recorder.
    /// </summary>
    private void log_robot_state()
    {
        int n_joints = robot_controller.get_robot_n_joints();
        float[] current_joints_angle = robot_controller.get_joints_position();
        float[] current_joints_velocities = robot_controller.get_joints_velocities();
        double[] trajectorie_state = new double[2 * n_joints];
        for (int i = 0; i < n_joints; i++)
        {
            trajectorie_state[i] = System.Math.Round(current_joints_angle[i], 4);
            trajectorie_state[i + n_joints] = System.Math.Round(current_joints_velocities[i] / 1.8, 4);
        }
        trajectories_recorder.logTrajectories(trajectorie_state);
    }

    private void log_target_state()
    {
        // Packs the target's world position and the current direction, each component divided by
        // 7, into six values.
        double[] trajectorie_state = new double[6];
        Vector3 target_position = reach_target.position;

        trajectorie_state[0] = target_position.x / 7;
        trajectorie_state[1] = target_position.y / 7;
        trajectorie_state[2] = target_position.z / 7;

        trajectorie_state[3] = direction.x / 7;
        trajectorie_state[4] = direction.y / 7;
        trajectorie_state[5] = direction.z / 7;

        trajectories_recorder.logTrajectories(trajectorie_state);

    }
}
