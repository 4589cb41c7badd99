/*
 * Runs the ball-catching scene through a RobotController and its Effector. ThrowBall launches the
 * ball from a fixed point on a ballistic arc that reaches a target. SetInitStateRobot poses the
 * arm, and Act turns clamped actions into joint targets. getObservations writes positions and
 * velocities in a fixed scaled order. Each step the agent calls ball_fall, then computeReward,
 * then reads get_should_end_episode. In training the reward is dense, and a fall gives a penalty
 * and a rethrow. In test mode only 100 consecutive steps inside the basket score, and both a
 * success and a fall end the episode. ThrowBall is the only place that clears the end flag.
 */
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using RosMessageTypes.Geometry;
using System;
using RosMessageTypes.Std;

public class BallCatcherManager : MonoBehaviour
{
    [Header ("Prefabs")]
	public Transform ball;
	public Transform target;
	
    float[] consigne;

    /// <summary>
    /// The basket is a box on the effector, ±0.15 in x and z and 0 to 0.41 above it. A ball below
    /// world height 0.2 has fallen.
    /// </summary>
    private static float BASKET_HEIGHT = 0.41f;
    private static float BASKET_HALF_SIDE = 0.15f;
    private static float FELL_THRESHOLD = 0.2f;

    /// <summary>
    /// Launch point of every throw, set as the ball's local position.
    /// </summary>
    private static float X0 = -5.7f;
    private static float Y0 = 4f;
    private static float Z0 = 0f;
    public RobotController robot_controller;
    int seed;
    public bool train;

    private bool should_end_episode = false;

    private int cnt_grabbed = 0;
    public bool get_should_end_episode(){
        return should_end_episode;
    }

    public float computeReward()
    {   
        Effector gripper = robot_controller.get_effector();

        if (train) { // dense reward for training
            // The rotation penalty is only added outside the basket. At 270 degrees it is -0.035 ×
            // π/2 ≈ -0.055.
            float rot_reward = -0.035f * Mathf.Abs(gripper.get_eef_rotation()-180) * Mathf.Deg2Rad; // let the basket look upwards

            if (check_ball_inside_basket(gripper)){
                // Inside the basket the reward is a flat 0.15 with no rotation term.
                return 0.15f;
            }
            else {
                Vector3 basket_pos = gripper.get_eef_position();
                Vector2 basket_pos2D = new Vector2(basket_pos[0], basket_pos[2]);
                Vector2 target_pos_2d = new Vector2(target.position[0], target.position[2]);
                // Horizontal distance uses x and z only. A basket 2 m from the target scores -0.3
                // plus the rotation term.
                return -0.15f * Vector2.Distance(basket_pos2D, target_pos_2d) + rot_reward; // bring the basket underneath the ball
            }
        }
        else { // test reward
            Rigidbody ball_rb = ball.GetComponent<Rigidbody>();
            if (check_ball_inside_basket(gripper)) {
                // Consecutive-step counter that persists across calls and resets on any step
                // outside.
                cnt_grabbed += 1;
            }
            else {
                cnt_grabbed = 0;
            }
            // The hundredth consecutive inside step pays 1 and flags the end.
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
            // y_t is the lateral z coordinate and z_t the height. Random targets have x in [-2.6,
            // -1.7], lateral in [-1.5, 1.5] and height 2.125.
            x_t = UnityEngine.Random.Range(-2.6f, -1.7f);
            y_t = UnityEngine.Random.Range(-1.5f, 1.5f);
            z_t = 2.1250f;
        }
        else {
            // load target target position
            x_t = (float)catching_poses[iter, n_joints];
            // Rows store n_joints values first, then target x, height and lateral position.
            z_t = (float)catching_poses[iter, n_joints+1]; 
            y_t = (float)catching_poses[iter, n_joints+2];
        }

        target.transform.localPosition = new Vector3(x_t, z_t, y_t);

        float vx0 = UnityEngine.Random.Range(1.25f, 2.5f); // control initial x speed 
        float delta_x = x_t - X0;
        float delta_y = z_t - Y0;
        
        // Flight time is T = delta_x / vx0, and vy0 makes the ball drop delta_y over T under
        // gravity 9.81 without drag. For example, x_t = -1.7 and vx0 = 2.5 give delta_x = 4, T =
        // 1.6 s and vy0 ≈ -1.17 + 7.85 = 6.68.
        float vy0 = vx0 * (delta_y/delta_x) + 9.81f * (delta_x/(2*vx0));
        // Covers the lateral offset from Z0 = 0 in time T, so y_t = 1 with the numbers above gives
        // 0.625.
        float vz0 = y_t * vx0/ delta_x;

        ball.rotation = Quaternion.Euler(Vector3.zero);
        Rigidbody ball_rb = ball.GetComponent<Rigidbody>();
        // The impulse adds to the existing velocity, so the old motion is zeroed first.
        ball_rb.velocity = Vector3.zero;
        ball_rb.angularVelocity = Vector3.zero;
        ball.transform.localPosition = new Vector3(X0, Y0, Z0);
        ball_rb.AddForce(new Vector3(vx0, vy0, vz0), ForceMode.VelocityChange);
        
        // Every new throw, including the rethrow from ball_fall, clears the end flag.
        should_end_episode = false;
    }

    public void SetInitStateRobot(float[] init_pose) {
        robot_controller.set_robot_state(init_pose);
    }

    public void Act(ActionBuffers vectorAction)
    {
        float[] desired_angles = new float[robot_controller.get_robot_n_joints()];
        for (int i = 0; i < robot_controller.get_robot_n_joints(); i ++){
            // Reads only n_joints actions, each limited to [-1, 1].
            desired_angles[i] = Mathf.Clamp(vectorAction.ContinuousActions[i], -1f, 1f);
        }

        robot_controller.set_joints_target(desired_angles);
    }
    
    public void getObservations(VectorSensor sensor)
    {

        Effector gripper = robot_controller.get_effector();

        float[] joints_position = robot_controller.get_joints_position();
        float[] joints_velocities = robot_controller.get_joints_velocities();

        // Positions are taken relative to the robot root and divided by arm range; velocities are
        // divided by 8 and joint velocities by 1.8.
        Vector3 ball_pos = ball.position - robot_controller.get_root_position();
        Vector3 gripper_pos = gripper.get_eef_position() - robot_controller.get_root_position();
        Vector3 gripper_vel = gripper.get_eef_velocity();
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

        // Gives 2 × n_joints + 13 values in a fixed order that the trained policy depends on.
        sensor.AddObservation(ball_inside_basket);
    }
    
    public int ball_fall()
    {
        // Training returns -1 and rethrows at once. Test mode returns 0 and flags the end.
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

    public bool check_ball_inside_basket(Effector basket){
        Vector3 basket_pos = basket.get_eef_position();
        // All bounds are strict, so a ball level with the effector or exactly 0.15 off
        // horizontally is outside.
        if (Mathf.Abs(ball.position.x - basket_pos.x) < BASKET_HALF_SIDE && Mathf.Abs(ball.position.z - basket_pos.z) < BASKET_HALF_SIDE && 
            ball.position.y - basket_pos.y < BASKET_HEIGHT && ball.position.y - basket_pos.y > 0) {
            return true;
        }
        else {
            return false;
        }
    }
}
