/*
 * Runs a pick-and-place episode using the RobotType_ enum and a PickAndPlaceManager_ on the same
 * GameObject. Initialize caches the picking-pose table and the initial pose for the robot type set
 * in the Inspector. Each episode start destroys the robot, randomly decides whether to start from
 * a stored picking pose, and respawns the place target. The first observation afterward rebuilds
 * the robot through the manager's controller. It then loads a random picking pose only in training
 * when that choice came up; otherwise it spawns the pick object and applies the initial pose.
 * Outside training, a step reward of exactly 1 ends the episode.
 */
using System;
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using UnityEngine;

public class PickAndPlaceAgent_ : Agent
{
    PickAndPlaceManager_ manager;

    float episode_rwd;

    float[] init_pose;

    double[,] picking_poses;

    bool use_picking_pose;

    public RobotType_ robot_type;

    Robot_ current_robot;

    private double[,] get_picking_poses()
    {
        if (robot_type == RobotType_.Panda)
        {
            return PandaData_.picking_poses;
        }
        else if (robot_type == RobotType_.UR10)
        {
            return UR10Data_.picking_poses;
        }
        // Any type other than Panda or UR10 uses the Braccio tables.
        return BraccioData_.picking_poses;
    }

    public override void Initialize()
    {
        manager = GetComponent<PickAndPlaceManager_>();

        picking_poses = get_picking_poses();
        init_pose = get_init_pose();
    }

    /// <summary>
    /// Clearing current_robot makes the next CollectObservations build a new robot.
    /// </summary>
    public void destroy_robot()
    {
        if (current_robot != null)
        {
            Destroy(current_robot.get_root);
            current_robot = null;
        }
    }

    private float[] get_init_pose()
    {
        if (robot_type == RobotType_.Panda)
        {
            return PandaData_.picking_init_pose;
        }
        else if (robot_type == RobotType_.UR10)
        {
            return UR10Data_.picking_init_pose;
        }
        return BraccioData_.picking_init_pose;
    }


    public override void OnEpisodeBegin()
    {
        destroy_robot();

        // About half of all episodes take the picking-pose start; evaluation ignores the choice.
        use_picking_pose = UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f;

        manager.SpawnTargetZone();
        episode_rwd = 0;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        if (current_robot == null)
        {
            manager.robot_controller.build_robot(robot_type);
            // Holding the built robot here lets destroy_robot remove it at the next episode start.
            current_robot = manager.robot_controller.get_robot;
            // In the picking-pose branch the object is placed by LoadRobotState, so SpawnTarget is
            // not called.
            if (use_picking_pose && manager.train)
            {
                manager.LoadRobotState(picking_poses);
            }
            else
            {
                manager.SpawnTarget();
                manager.SetInitStateRobot(init_pose);
            }
        }
        manager.getObservations(sensor);
    }


    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        float r = 0.0f;

        manager.Act(actionBuffers);
        r = manager.computeReward();

        SetReward(r);
        episode_rwd += r;

        if (!manager.train && r == 1.0f)
        {
            EndEpisode();
        }
    }


    public override void Heuristic(in ActionBuffers actionsOut)
    {
        ActionSegment<float> continuousActions = actionsOut.ContinuousActions;

        for (int i = 0; i < continuousActions.Length; i++)
        {
            if (i == 0)
            {
                continuousActions[i] = Input.GetAxis("Base");
            }
            else if (i == continuousActions.Length - 1)
            {
                continuousActions[i] = Input.GetAxis("Gripper");
            }
            else
            {
                continuousActions[i] = Input.GetAxis("Joint" + i);
            }
        }
    }
}
