/*
 * Drives the reacher demo scene: a reach target wanders inside a bounded region while the
 * RobotController arm copies the ShadowRobot's desired joint angles every physics step. The robot
 * is built in Awake so its effector exists before Start. With record_trajectories on, the random
 * generator is seeded once there and again before each direction draw, so the target path repeats
 * between runs. While recording, each moving step logs the arm's joint state to the
 * CollectTrajectories component and advances its i counter.
 */
using UnityEngine;

public class ReacherRandom : MonoBehaviour
{
    public Transform reach_target;
    private int seed = 28;
    public float target_speed = 0.02f;
    private float contour_max_radius = 3.1f;
    private float contour_min_radius = 1f;
    /// <summary>
    /// Height band the target must stay strictly inside.
    /// </summary>
    private float max_y = 3.1f;
    private float min_y = 1.3f;
    private bool new_pos_is_ok = true;
    public bool record_trajectories;
    private CollectTrajectories trajectories_recorder;
    public RobotController robot_controller;
    public ShadowRobot shadow_robot;
    public RobotType_ robot_type;
    /// <summary>
    /// Effector fetched right after the robot is built; log_target_state reads the end-effector
    /// position from it.
    /// </summary>
    private Effector eef;

    private int freq_direction_change = 200;


    private void Awake()
    {
        // Building in Awake lets get_effector be called right away and means the robot exists
        // before any Start or FixedUpdate runs.
        robot_controller.build_robot(robot_type);
        this.eef = robot_controller.get_effector();
        if (record_trajectories)
        {
            trajectories_recorder = GetComponent<CollectTrajectories>();
            trajectories_recorder.init();
            // Seeding before Start draws the initial direction makes that direction identical in
            // every recorded run.
            Random.InitState(seed);
            seed = seed + 1;
        }
    }

    private void Start()
    {
        // (-2, 2.5, 0) lies inside the movement bounds: x < -1.25, y in (1.3, 3.1), horizontal
        // radius 2 < 3.1.
        reach_target.localPosition = new Vector3(-2f, 2.5f, 0f);

        // The initial direction components lie in [-1, 2] and are not normalized, so steps before
        // the first redraw at 200 can be up to about 3.46 × 0.02 ≈ 0.069 long.
        float x = Random.Range(-1f, 2f);
        float y = Random.Range(-1f, 2f);
        float z = Random.Range(-1f, 2f);
        direction = new Vector3(x, y, z);
    }


    public void move_robot()
    {
        // The shadow robot's desired angles are sent unchanged as joint targets.
        float[] vectorAction = shadow_robot.desired_angles;
        float[] current_joints_angle = robot_controller.get_joints_position();
        robot_controller.set_joints_target(vectorAction);
    }

    /// <summary>
    /// Horizontal distance in the x–z plane; y is ignored.
    /// </summary>
    public float radius(Vector3 position)
    {
        float x = position[0];
        float z = position[2];
        return Mathf.Sqrt(x * x + z * z);
    }

    int cnt = 0;
    float contour_x;
    Vector3 direction;
    int cnt_direction_change;
    /// <summary>
    /// When recording, reseeds before every draw; the result is a unit vector because cos²θcos²φ +
    /// cos²θsin²φ + sin²θ = 1.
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
        // The target moves only if every bound holds; otherwise it stays put this step and a new
        // direction is drawn. Example: at x = -1.26 a step of +0.02 in x gives -1.24, which fails
        // x < -1.25.
        if (new_pos_is_ok)
        {
            reach_target.transform.localPosition = directionTranslation;
        }
        else
        {
            // change direction to respect bounds
            direction = change_direction();
        }
        // The counter advances on every call, so a redraw comes every 200 calls regardless of
        // rejections.
        cnt_direction_change = cnt_direction_change + 1;
    }

    public void move_target()
    {
        // cnt has to exceed 150, so the first 151 physics steps leave the target still.
        if (cnt > 150)
        {
            if (record_trajectories)
            {
                // The joint state is logged before the target moves, and the recorder's i counter
                // goes up once per logged step.
                log_robot_state();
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
        move_target();
        move_robot();
    }

    /// <summary>
    /// Writes n joint angles followed by n joint velocities (divided by 1, so unscaled), each
    /// rounded to 4 decimals.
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
            trajectorie_state[i + n_joints] = System.Math.Round(current_joints_velocities[i] / 1, 4);
        }
        trajectories_recorder.logTrajectories(trajectorie_state);
    }
    /// <summary>
    /// Packs the target and effector world positions, each component divided by 7, into six values
    /// and sends them to the recorder.
    /// </summary>
    private void log_target_state()
    {
        double[] trajectorie_state = new double[6];
        Vector3 target_position = reach_target.position;
        Vector3 eef_position = eef.get_eef_position();

        trajectorie_state[0] = target_position.x / 7;
        trajectorie_state[1] = target_position.y / 7;
        trajectorie_state[2] = target_position.z / 7;

        trajectorie_state[3] = eef_position.x / 7;
        trajectorie_state[4] = eef_position.y / 7;
        trajectorie_state[5] = eef_position.z / 7;

        trajectories_recorder.logTrajectories(trajectorie_state);

    }
}
