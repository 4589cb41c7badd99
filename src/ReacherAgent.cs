/*
 * ML-Agents agent for the reaching task that hands target placement, actions, observations and
 * reward to the ReacherManager on the same GameObject. Each episode destroys the arm and respawns
 * the target; the arm is rebuilt on the next observation call and set to its start pose. The agent
 * never calls EndEpisode itself.
 */
using UnityEngine;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Unity.MLAgents;
using System;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using RosMessageTypes.NiryoMoveit;

public class ReacherAgent : Agent
{
    ReacherManager manager;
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
        // Seeding with 42 at initialization makes the target spawns and target moves repeat
        // between runs.
        UnityEngine.Random.InitState(42);
        manager = GetComponent<ReacherManager>();
        init_pose = get_init_pose();
    }
    public override void OnEpisodeBegin()
    {
        destroy_robot();
        manager.SpawnReachTarget();
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        if (current_robot == null)
        {
            // The build has to come before get_robot and SetInitStateRobot, which use the new arm;
            // add_noise is passed as true, but ReacherManager copies the pose unchanged.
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
        // SetReward replaces the step's reward with the manager's value instead of adding to it.
        SetReward(reward);
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        // Index 0 reads Base, the last index reads Gripper and the others read Joint1, Joint2 and
        // so on; each axis name has to exist in Unity's Input Manager.
        ActionSegment<float> continuousActionsOut = actionsOut.ContinuousActions;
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
