/*
 * ML-Agents agent for peg insertion that hands goal placement, actions, observations and reward to
 * the PegInsertionManager_ on the same GameObject. Each episode destroys the current robot and
 * moves the goal; the robot is rebuilt on the next observation request and put in its noisy start
 * pose. In evaluation mode the agent ends the episode once the manager reports success.
 */
using UnityEngine;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using RosMessageTypes.NiryoMoveit;

public class PegInsertionAgent_ : Agent
{

    PegInsertionManager_ manager;
    private float[] init_pose;
    public RobotType_ robot_type;
    private Robot_ current_robot;

    /// <summary>
    /// Panda and UR10 have their own start poses; any other robot type falls back to the Braccio
    /// pose.
    /// </summary>
    float[] get_init_pose()
    {
        if (robot_type == RobotType_.Panda)
        {
            return PandaData_.picking_init_pose;
        }
        else if (robot_type == RobotType_.UR10)
        {
            return UR10Data_.picking_init_pose;
        }
        else
        {
            return BraccioData_.picking_init_pose;
        }
    }

    public void destroy_robot()
    {
        // Clearing current_robot after destroying its root is what makes CollectObservations
        // rebuild the arm.
        if (current_robot != null)
        {
            Destroy(current_robot.get_root);
            current_robot = null;
        }
    }

    public override void Initialize()
    {
        manager = GetComponent<PegInsertionManager_>();
        init_pose = get_init_pose();

    }
    public override void OnEpisodeBegin()
    {
        destroy_robot();
        manager.SpawnGoalZone();
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        if (current_robot == null)
        {
            // The build has to come first, because get_robot and SetInitStateRobot act on the
            // newly built arm.
            manager.robot_controller.build_robot(robot_type);
            current_robot = manager.robot_controller.get_robot;
            manager.SetInitStateRobot(init_pose, true);
        }
        manager.getObservations(sensor);
    }


    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        float reward = 0.0f;
        manager.Act(actionBuffers);

        reward += manager.computeReward();
        // SetReward replaces rather than adds, so each step's reward is exactly the manager's
        // value.
        SetReward(reward);
        // Only the evaluation reward can equal 1.0 exactly, and it does so when the goal is
        // reached.
        if (!manager.train && reward == 1.0f)
        {
            EndEpisode();
        }

    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        ActionSegment<float> continuousActionsOut = actionsOut.ContinuousActions;
        // Index 0 reads the Base axis, the last index reads Gripper, and the rest read Joint1,
        // Joint2 and so on; with 7 actions that is Base, Joint1–Joint5, Gripper. Each axis name
        // has to exist in Unity's Input Manager.
        for (var i = 0; i < continuousActionsOut.Length; ++i)
        {
            if (i == 0)
            {
                continuousActionsOut[i] = Input.GetAxis("Base");
            }
            else if (i == continuousActionsOut.Length - 1)
            {
                continuousActionsOut[i] = Input.GetAxis("Gripper");
            }
            else
            {
                continuousActionsOut[i] = Input.GetAxis("Joint" + i);
            }
        }
    }


}
