/*
 * Runs an ML-Agents agent that keeps a thrown ball in a basket and hands all scene work to a
 * KeepUpManager on the same GameObject. Each episode destroys the robot and flips a coin on
 * whether to start from a stored catching pose. The robot is rebuilt lazily in the first
 * CollectObservations of the episode. It either loads a catching pose with its matching throw, or
 * sets the initial pose and throws a random ball. Every action step sets joint targets, then adds
 * the fall penalty and the shaped reward, and ends the episode on test success or when the manager
 * flags an end.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using RosMessageTypes.Geometry;
using UnityEngine.UI;
using System;

public class KeepUpAgent : Agent
{
    KeepUpManager manager;

    float episode_mean_reward;

    float[] init_pose;
    double[,] catching_poses;

    public int robot_type = 0;

    Robot current_robot;

    bool use_catching_pose = false;

    /// <summary>
    /// Type 0 selects Panda data, 1 selects UR3, and any other value selects Braccio.
    /// </summary>
    double[,] get_catching_poses(int robot_type) {
        if (robot_type == 0){
            return PandaData.catching_poses;
        }
        else if (robot_type == 1){
            return UR3Data.catching_poses;
        }
        else {
            return BraccioData.catching_poses;
        }
    }

    float[] get_init_pose() {        
        if (robot_type == 0){
            return PandaData.picking_init_pose;
        }
        else if (robot_type == 1){
            return UR3Data.picking_init_pose;
        }
        else {
            return BraccioData.picking_init_pose;
        }
    }

    public void destroy_robot() {
        if (current_robot != null) {
            Destroy(current_robot.root_obj);
            current_robot = null;
        }
    }

    public override void Initialize() {
        manager = GetComponent<KeepUpManager>();
        // Runs before any build, because it sets the robot type and the basket gripper that
        // build_robot uses.
        manager.initManager(robot_type);
        catching_poses = get_catching_poses(robot_type);
        init_pose = get_init_pose();
    }

    public override void OnEpisodeBegin()
    {   
        destroy_robot();
        // True in roughly half of the episodes.
        use_catching_pose = UnityEngine.Random.Range(0f,1f) > 0.5f;
    }

    public override void CollectObservations(VectorSensor sensor)
    {   
        if (current_robot == null) {
            current_robot = manager.robot_controller.build_robot();

            // Catching poses are used only in training; test episodes always use the initial pose
            // and a random throw.
            if (use_catching_pose && manager.train) {
                manager.LoadRobotState(catching_poses);
            }
            else {
                manager.SetInitStateRobot(init_pose);
                manager.ThrowBall(false, 0, null);
            }
        }

        manager.getObservations(sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        float reward = 0f;
        
        manager.Act(actionBuffers);

        // In training a fallen ball gives -1 and is rethrown at once, so that step's reward is -1
        // plus the shaped reward.
        reward = manager.ball_fall();
        reward += manager.computeReward();

        episode_mean_reward += reward;
        SetReward(reward);

        // Only the test reward can be exactly 1 here, since ball_fall gives 0 outside training.
        if (!manager.train && reward == 1f){
            EndEpisode();
        }
        else if (manager.get_should_end_episode()){
            EndEpisode();
        }

    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {

        ActionSegment<float> continuousActions = actionsOut.ContinuousActions;
        var num_actions = continuousActions.Length;

        // The first action reads the Base axis, the last reads Gripper, and index i between them
        // reads Joint i. With 8 actions that is Base, Joint1 to Joint6, then Gripper.
        for (var i = 0; i < num_actions; i++) {
            if (i == 0){
                continuousActions[i] = Input.GetAxis("Base");
            }
            else if (i == num_actions - 1) {
                continuousActions[i] = Input.GetAxis("Gripper");
            }
            else {
                continuousActions[i] = Input.GetAxis("Joint"+i.ToString()); 
            }
        }
    }
}
