/*
 * Runs one ML-Agents pick-and-place episode for the robot type set in test_type. It passes scene
 * work to a PaP_HCP_manager and robot building to an HCPController on the same GameObject. At each
 * episode start it destroys the current robot, records the robot type on itself and on the
 * controller, picks that type's initial joint pose and picking-pose table, and respawns the pick
 * object and the place zone. CollectObservations asks the controller for the prefab robot on every
 * step, but loads a robot state only on the first observation after a reset. Each action is
 * forwarded to the manager; outside training, a step reward of exactly 1 ends the episode.
 */
using RosMessageTypes.Std;
using Unity.Robotics.ROSTCPConnector;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using UnityEngine;

public class PaP_HCP_agent : Agent
{
    PaP_HCP_manager manager;

    HCPController hcp_controller;

    /// <summary>
    /// Set true in OnEpisodeBegin and cleared after the first CollectObservations, so the robot
    /// state is loaded once per episode.
    /// </summary>
    bool episode_begin = true;

    /// <summary>
    /// Stays -1 until the first OnEpisodeBegin copies test_type into it.
    /// </summary>
    int robot_type = -1;

    float episode_rwd;

    float[] init_pose;

    double[,] picking_poses;

    /// <summary>
    /// Set true at every episode start, so CollectObservations takes the prefab branch.
    /// </summary>
    bool use_prefab_robot;

    /// <summary>
    /// Robot type index set in the Inspector and copied into both this agent and the controller at
    /// each episode start.
    /// </summary>
    public int test_type;


    static int MAX_ACTION_DIM = 8;

    /// <summary>
    /// Both components must sit on the agent's GameObject; they are initialised here, before any
    /// episode begins.
    /// </summary>
    public override void Initialize()
    {
        manager = GetComponent<PaP_HCP_manager>();
        manager.initManager();
        hcp_controller = GetComponent<HCPController>();
        hcp_controller.init();
    }


    /// <summary>
    /// Any type other than Panda or Ur3 falls back to the Braccio table.
    /// </summary>
    private double[,] get_picking_poses(int robot_type)
    {
        if (robot_type == (int)RobotType.Panda)
        {
            return PandaData.picking_poses;
        }
        else if (robot_type == (int)RobotType.Ur3)
        {
            return UR3Data.picking_poses;
        }
        return BraccioData.picking_poses;
    }


    public override void OnEpisodeBegin()
    {
        clear_robots(robot_type);
        episode_begin = true;
        use_prefab_robot = true;

        robot_type = test_type;
        // This must come before get_init_pose, which branches on the controller's robot_type and
        // not on this agent's field.
        hcp_controller.robot_type = test_type;

        get_init_pose();
        picking_poses = get_picking_poses(robot_type);

        manager.SpawnTarget();
        manager.SpawnTargetZone();
        episode_rwd = 0;
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        if (!use_prefab_robot)
        {
            hcp_controller.generate_robots(init_pose);
        }
        else
        {
            hcp_controller.generate_prefab_robots(robot_type);
            // Training starts from a random stored picking pose; evaluation starts from init_pose.
            if (episode_begin && manager.train)
            {
                manager.LoadRobotState(picking_poses);
            }
            else if (episode_begin && !manager.train)
            {
                manager.SetInitStateRobot(init_pose);
            }
        }
        episode_begin = false;
        manager.getObservations(sensor);
    }

    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        float r = 0.0f;
        manager.Act(actionBuffers);
        r = manager.computeReward();

        SetReward(r);
        episode_rwd += r;

        // The comparison is exact, so only a reward of precisely 1.0 ends the episode, and only
        // outside training.
        if (!manager.train && r == 1.0f)
        {
            EndEpisode();
        }
    }


    /// <summary>
    /// Index 0 reads the "Base" axis, the last index reads "Gripper", and each index i in between
    /// reads "Joint"+i. With 8 actions, for example, indices 1–6 map to Joint1–Joint6 and index 7
    /// to Gripper.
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

    private void clear_robots(int robot_type)
    {
        hcp_controller.destroy_robot();
    }

    /// <summary>
    /// The Braccio poses are cloned before entries are swapped, so the shared static arrays stay
    /// unchanged. Panda, Ur3 and Ur3_7 poses are used as the shared arrays themselves.
    /// </summary>
    private void get_init_pose()
    {
        Debug.Log(robot_type);
        if (hcp_controller.robot_type == (int)RobotType.Panda)
        {
            init_pose = PandaData.picking_init_pose;
        }
        else if (hcp_controller.robot_type == (int)RobotType.Ur3)
        {
            init_pose = UR3Data.picking_init_pose;
        }
        else if (hcp_controller.robot_type == (int)RobotType.Ur3_7)
        {
            if (hcp_controller.sub_robot_type == (int)SubRobotType.UR3_7_v2)
            {
                init_pose = UR3_7_v2Data.picking_init_pose;
            }
            else
            {
                init_pose = UR3_7_v1Data.picking_init_pose;
            }
        }
        else if (hcp_controller.robot_type == (int)RobotType.Braccio_6)
        {
            init_pose = (float[])Braccio_6Data.picking_init_pose.Clone();
            // The v2 variant swaps entries 2 and 3: [a,b,c,d,…] becomes [a,b,d,c,…].
            if (hcp_controller.sub_robot_type == (int)SubRobotType.BRACCIO_6_v2)
            {
                var temp = init_pose[3];
                init_pose[3] = init_pose[2];
                init_pose[2] = temp;
            }
        }
        else
        {
            init_pose = (float[])BraccioData.picking_init_pose.Clone();
            if (hcp_controller.sub_robot_type == (int)SubRobotType.BRACCIO_1)
            {
                var temp = init_pose[3];
                init_pose[3] = init_pose[4];
                init_pose[4] = temp;
            }
            else if (hcp_controller.sub_robot_type == (int)SubRobotType.BRACCIO_2)
            {
                // First entries 3 and 4 are swapped, then 2 and 3. Traced on [p0,p1,p2,p3,p4]:
                // after the first swap it is [p0,p1,p2,p4,p3], after the second [p0,p1,p4,p2,p3].
                var temp = init_pose[3];
                init_pose[3] = init_pose[4];
                init_pose[4] = temp;

                temp = init_pose[3];
                init_pose[3] = init_pose[2];
                init_pose[2] = temp;
            }
        }
    }
}
