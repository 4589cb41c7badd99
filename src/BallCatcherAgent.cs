/*
 * Runs an ML-Agents ball-catching agent that hands scene work to a BallCatcherManager on the same
 * GameObject. OnEpisodeBegin only destroys the robot. The first CollectObservations of an episode
 * rebuilds it for robot_type, puts it in that type's initial pose and throws a random ball. Each
 * action step applies joint targets, then sums the fall penalty and the shaped reward. The episode
 * ends on a test success of exactly 1 or when the manager flags an end.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using UnityEngine.UI;

public class BallCatcherAgent : Agent
{
    BallCatcherManager manager;

    float episode_mean_reward;

    float[] init_pose;

    bool use_catching_pose = false;

    public RobotType_ robot_type = RobotType_.Panda;

    Robot_ current_robot;

    /// <summary>
    /// PANDA and UR10 get their own initial pose; any other type gets the Braccio pose.
    /// </summary>
    float[] get_init_pose() {        
        if (robot_type == RobotType_.Panda){
            return PandaData_.picking_init_pose;
        }
        else if (robot_type == RobotType_.UR10){
            return UR10Data_.picking_init_pose;
        }
        else {
            return BraccioData_.picking_init_pose;
        }
    }

    public void destroy_robot() {
        if (current_robot != null) {
            // Destroys the root object through get_root and clears the reference, so the next
            // observation rebuilds the robot.
            Destroy(current_robot.get_root);
            current_robot = null;
        }
    }

    public override void Initialize() {
        manager = GetComponent<BallCatcherManager>();
        init_pose = get_init_pose();
    }

    public override void OnEpisodeBegin()
    {   
        destroy_robot();
    }

    public override void CollectObservations(VectorSensor sensor)
    {   
        if (current_robot == null) {
            // build_robot returns nothing here, so the built robot is read back from get_robot
            // afterwards.
            manager.robot_controller.build_robot(robot_type);
            current_robot = manager.robot_controller.get_robot;
            manager.SetInitStateRobot(init_pose);
            // Every episode starts from the initial pose with a random throw.
            manager.ThrowBall(false, 0, null);
        }

        manager.getObservations(sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        float reward = 0f;
        
        manager.Act(actionBuffers);

        // A fallen ball in training gives -1 and an immediate rethrow, on top of the shaped
        // reward.
        reward = manager.ball_fall();
        reward += manager.computeReward();

        episode_mean_reward += reward;
        SetReward(reward);

        // Only the test reward reaches exactly 1, after 100 consecutive steps with the ball
        // inside.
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

        // Action 0 reads Base, the last action reads Gripper, and index i in between reads Joint
        // i.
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
