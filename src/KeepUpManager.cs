/*
 * Runs the keep-up scene. It throws the ball on a ballistic path from the fixed launch point (X0,
 * Y0, Z0) toward a target, sets robot joint states, turns actions into joint targets and builds
 * the observation vector. It also scores each step and detects falls. The agent calls initManager
 * once. Each episode it calls SetInitStateRobot with ThrowBall, or LoadRobotState. Each step it
 * calls Act, ball_fall, computeReward and get_should_end_episode. should_end_episode is set by a
 * test success or a test fall and cleared only by ThrowBall, while cnt_grabbed carries over
 * between steps.
 */
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using RosMessageTypes.Geometry;
using System;
using RosMessageTypes.Std;

public class KeepUpManager : MonoBehaviour
{
    [Header ("Prefabs")]
	public Transform ball;
	public Transform target;
	
    float[] consigne;

    /// <summary>
    /// The basket is a box on the effector: ±0.15 horizontally in x and z, and from 0 to 0.41 above
    /// the effector. A ball below height 0.2 counts as fallen.
    /// </summary>
    private static float BASKET_HEIGHT = 0.41f;
    private static float BASKET_HALF_SIDE = 0.15f;
    private static float FELL_THRESHOLD = 0.2f;

    /// <summary>
    /// Launch point, applied as the ball's local position.
    /// </summary>
    private static float X0 = -5.7f;
    private static float Y0 = 4f;
    private static float Z0 = 0f;
    public Controller robot_controller;
    int seed;
    public bool train;

    private bool should_end_episode = false;

    private int cnt_grabbed = 0;
    public bool get_should_end_episode(){
        return should_end_episode;
    }

    public void initManager(int robot_type){
        robot_controller.robot_type = (RobotType)robot_type;
        robot_controller.gripper_type = GripperType.Basket;
    }

    public float computeReward()
    {   
        Gripper gripper = robot_controller.get_gripper();

        if (train) { // dense reward for training
            // The penalty grows with the effector rotation's distance from 180 degrees. At 90
            // degrees it is -0.035 × π/2 ≈ -0.055.
            float rot_reward = -0.035f * Mathf.Abs(gripper.get_effector_rotation()-180) * Mathf.Deg2Rad; // let the basket look upwards

            if (check_ball_inside_basket(gripper)){
                return rot_reward + 0.15f;
            }
            else {
                Vector3 basket_pos = gripper.get_effector_position();
                Vector2 basket_pos2D = new Vector2(basket_pos[0], basket_pos[2]);
                Vector2 target_pos_2d = new Vector2(target.position[0], target.position[2]);
                // Distance is measured in the horizontal x–z plane, so at 1 m from the target the
                // reward is -0.15 plus rot_reward.
                return -0.15f * Vector2.Distance(basket_pos2D, target_pos_2d) + rot_reward; // bring the basket underneath the ball
            }
        }
        else { // test reward
            Rigidbody ball_rb = ball.GetComponent<Rigidbody>();
            if (check_ball_inside_basket(gripper)) {
                // Counts consecutive steps with the ball inside; a single step outside restarts
                // the count.
                cnt_grabbed += 1;
            }
            else {
                cnt_grabbed = 0;
            }
            // After 100 consecutive steps inside, the step gives 1 and flags the end; the count
            // restarts for any later steps.
            if (cnt_grabbed == 100){ 
                cnt_grabbed = 0;
                should_end_episode = true;
                return 1.0f;
            }
            else {
                return 0;
            }
        }
    }

    public void ThrowBall(bool load_state, int iter, double[,] catching_poses)
    {
        float x_t, y_t, z_t;

        int n_joints = robot_controller.get_robot_n_joints();

        if (!load_state){
            // In this method y_t is the lateral z coordinate and z_t is the height; random targets
            // use x in [-2.5, -1.5], lateral in [-1.5, 1.5] and a fixed height of 2.125.
            x_t = UnityEngine.Random.Range(-2.5f, -1.5f);
            y_t = UnityEngine.Random.Range(-1.5f, 1.5f);
            z_t = 2.1250f;
        }
        else {
            // load target target position
            x_t = (float)catching_poses[iter, n_joints];
            // A catching row holds n_joints angles, then target x, then height, then lateral
            // position.
            z_t = (float)catching_poses[iter, n_joints+1];
            y_t = (float)catching_poses[iter, n_joints+2];
        }

        target.transform.localPosition = new Vector3(x_t, z_t, y_t);

        float vx0 = UnityEngine.Random.Range(1.25f, 2.5f); // control initial x speed 
        float delta_x = x_t - X0;
        float delta_y = z_t - Y0;
        
        // With flight time T = delta_x / vx0, vy0 is chosen so that the height change over T
        // equals delta_y under gravity 9.81 with no drag. For example, x_t = -2 and vx0 = 2 give
        // delta_x = 3.7, delta_y = -1.875 and T = 1.85 s, so vy0 ≈ -1.01 + 9.07 = 8.06.
        float vy0 = vx0 * (delta_y/delta_x) + 9.81f * (delta_x/(2*vx0));
        // The lateral speed covers y_t − Z0, with Z0 = 0, in the same flight time.
        float vz0 = y_t * vx0/ delta_x;

        ball.rotation = Quaternion.Euler(Vector3.zero);
        Rigidbody ball_rb = ball.GetComponent<Rigidbody>();
        // VelocityChange adds to the current velocity, so leftover motion is cleared first to keep
        // the throw exact.
        ball_rb.velocity = Vector3.zero;
        ball_rb.angularVelocity = Vector3.zero;
        ball.transform.localPosition = new Vector3(X0, Y0, Z0);
        ball_rb.AddForce(new Vector3(vx0, vy0, vz0), ForceMode.VelocityChange);
        
        // Every new throw, including the training rethrow from ball_fall, clears the end flag.
        should_end_episode = false;
    }

    public void SetInitStateRobot(float[] init_pose) {
        robot_controller.set_robot_state(init_pose);
    }

    public void LoadRobotState(double[,] catching_init_pose)
    {
        // load robot state
        int iter = UnityEngine.Random.Range(0, 9);
        // Integer Range excludes 9, so only the first nine catching rows are used.
        int n_joints = robot_controller.get_robot_n_joints();
        float[] robot_joint_state = new float[n_joints];
        for (int i = 0; i < n_joints; i++){
            // Stored angles are in degrees and scaled to the controller's range by dividing by
            // 180, so 90 becomes 0.5.
            robot_joint_state[i] = (float) catching_init_pose[iter, i] /180f;
        }

        robot_controller.set_robot_state(robot_joint_state);

        // Throws toward the target stored in the same row, so the pose and the throw belong
        // together.
        ThrowBall(true, iter, catching_init_pose);
    }

    public void Act(ActionBuffers vectorAction)
    {
        float[] desired_angles = new float[robot_controller.get_robot_n_joints()];
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i ++){
            // Only the first n_joints actions are read, each clamped to [-1, 1].
            desired_angles[i] = Mathf.Clamp(vectorAction.ContinuousActions[i], -1f, 1f);
        }

        robot_controller.set_joints_target(desired_angles);
    }
    
    public void getObservations(VectorSensor sensor)
    {

        Gripper gripper = robot_controller.get_gripper();

        float[] joints_position = robot_controller.get_joints_position();
        float[] joints_velocities = robot_controller.get_joints_velocities();

        // Positions are relative to the robot root and scaled by arm range; velocities are divided
        // by 8 and joint velocities by 1.8.
        Vector3 ball_pos = ball.position - robot_controller.get_root_position();
        Vector3 gripper_pos = gripper.get_effector_position() - robot_controller.get_root_position();
        Vector3 gripper_vel = gripper.get_effector_velocity();
        Vector3 ball_vel = ball.GetComponent<Rigidbody>().velocity;

        bool ball_inside_basket = check_ball_inside_basket(gripper);

        // joints_position 7 Vectors
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++){
            sensor.AddObservation(joints_position[i]);
        }

        // joints_velocities 7 Vectors
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i++){
            sensor.AddObservation(joints_velocities[i]/1.8f);
        }

        //ball position 3 Vectors
        sensor.AddObservation(ball_pos.x/robot_controller.get_arm_range());
        sensor.AddObservation(ball_pos.y/robot_controller.get_arm_range());
        sensor.AddObservation(ball_pos.z/robot_controller.get_arm_range());

        // cup position 3 Vectors
        sensor.AddObservation(gripper_pos.x/robot_controller.get_arm_range());
        sensor.AddObservation(gripper_pos.y/robot_controller.get_arm_range());
        sensor.AddObservation(gripper_pos.z/robot_controller.get_arm_range());

        // cup velocities 3 Vector3
        sensor.AddObservation(gripper_vel.x/8);
        sensor.AddObservation(gripper_vel.y/8);
        sensor.AddObservation(gripper_vel.z/8);

        // ball velocities 3 Vector3
        sensor.AddObservation(ball_vel.x/8);
        sensor.AddObservation(ball_vel.y/8);
        sensor.AddObservation(ball_vel.z/8);

        // The total is 2 × n_joints + 13 values, for example 27 with 7 joints, and the policy
        // relies on this order.
        sensor.AddObservation(ball_inside_basket);
    }
    
    public int ball_fall()
    {
        // Training rethrows and returns -1. Test mode flags the end instead and returns 0.
        if (ball.position.y < FELL_THRESHOLD) {
            if (train){ // used for exploration
                ThrowBall(false, 0, null);
                return -1;
            }
            else {
                should_end_episode = true;
                return 0;
            }       
        }
        else {
            return 0;
        }
    }

    public bool check_ball_inside_basket(Gripper basket){
        Vector3 basket_pos = basket.get_effector_position();
        // Both ends are strict. A ball 0.2 above the effector and 0.1 off in x and z is inside; a
        // ball at exactly 0.15 off is not.
        if (Mathf.Abs(ball.position.x - basket_pos.x) < BASKET_HALF_SIDE && Mathf.Abs(ball.position.z - basket_pos.z) < BASKET_HALF_SIDE && 
            ball.position.y - basket_pos.y < BASKET_HEIGHT && ball.position.y - basket_pos.y > 0) {
            return true;
        }
        else {
            return false;
        }
    }
}
