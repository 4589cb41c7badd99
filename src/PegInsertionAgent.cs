/*
 * Runs a peg insertion episode through a PegInsertionManager on the same GameObject. Initialize
 * configures the manager with the robot type set in the Inspector and caches that type's initial
 * pose. Each episode start destroys the robot and respawns the goal zone. The next observation
 * call rebuilds the robot, puts it in the initial pose, then reads the observations. Actions and
 * rewards pass through the manager; outside training, a step reward of exactly 1 ends the episode.
 */
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using UnityEngine;


public class PegInsertionAgent : Agent
{
    PegInsertionManager manager;

    float episode_mean_reward;

    float[] init_pose;

    public int robot_type;

    Robot current_robot;


    /// <summary>
    /// Any type other than Panda or Ur3 falls back to the Braccio pose.
    /// </summary>
    private float[] get_init_pose()
    {
        if (robot_type == (int)RobotType.Panda)
        {
            return PandaData.picking_init_pose;
        }
        else if (robot_type == (int)RobotType.Ur3)
        {
            return UR3Data.picking_init_pose;
        }
        return BraccioData.picking_init_pose;
    }

    /// <summary>
    /// Clearing the reference is what makes CollectObservations rebuild the robot.
    /// </summary>
    public void destroy_robot()
    {
        if (current_robot != null)
        {
            Destroy(current_robot.root_obj);
            current_robot = null;
        }
    }

    public override void Initialize()
    {
        manager = GetComponent<PegInsertionManager>();
        manager.initManager(robot_type);
        init_pose = get_init_pose();
    }

    public override void OnEpisodeBegin()
    {
        destroy_robot();
        manager.SpawnGoalZone();
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // Null only after destroy_robot, so the robot is rebuilt once per episode.
        if (current_robot == null)
        {
            current_robot = manager.robot_controller.build_robot(null, 0);
            manager.SetInitStateRobot(init_pose, false);
        }

        manager.getObservations(sensor);
    }


    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        float r = 0.0f;

        manager.Act(actionBuffers);
        r += manager.computeReward();

        episode_mean_reward += r;
        SetReward(r);

        if (!manager.train && r == 1.0f)
        {
            EndEpisode();
        }
    }


    /// <summary>
    /// Maps index 0 to "Base", the last index to "Gripper", and the indices in between to
    /// "Joint"+i.
    /// </summary>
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
