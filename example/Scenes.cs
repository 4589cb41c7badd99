// Builds what each Unity scene would hold from the project's classes, with the inspector fields
// that a scene sets: objects are made inactive, set up, then switched on, as a scene loads.
using UnityEngine;
using Unity.MLAgents;

/// <summary>
/// Every scene factory follows the same order: an inactive GameObject, a manager, a controller with
/// inspector values, the agent or demo component, and activation last, so the components start up
/// with all their fields already set.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Shared by every controller built here; a change takes effect only for controllers built
    /// afterwards.
    /// </summary>
    public static float joint_speed = 50f;

    /// <summary>
    /// Panda has 7 joints, UR10 6, and any other RobotType_ 5.
    /// </summary>
    public static int dof(RobotType_ robot_type)
    {
        return robot_type == RobotType_.Panda ? 7 : robot_type == RobotType_.UR10 ? 6 : 5;
    }

    /// <summary>
    /// Indexed by the RobotType value, so the array must follow the enum's declaration order; a
    /// value of 5 or more throws IndexOutOfRangeException.
    /// </summary>
    public static int dof(RobotType robot_type)
    {
        return new[] { 7, 6, 5, 7, 6 }[(int)robot_type];
    }

    /// <summary>
    /// Callers set fields on the object while it is inactive, then call SetActive(true) themselves.
    /// </summary>
    public static GameObject inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // a scene object; the pick target and the work space don't fall, since nothing collides here
    public static Transform thing(string name, Vector3 position, bool falls = false)
    {
        // The position is in world space, because the new object has no parent.
        var go = new GameObject(name);
        go.transform.position = position;
        if (falls) go.AddComponent<Rigidbody>();
        return go.transform;
    }

    /// <summary>
    /// Gets a Rigidbody with gravity off, so the object holds its position until a force or joint
    /// moves it.
    /// </summary>
    static Transform resting(string name, Vector3 position)
    {
        Transform t = thing(name, position, true);
        t.GetComponent<Rigidbody>().useGravity = false;
        return t;
    }

    public static RobotController robot_controller(GameObject go, RobotType_ robot_type, EffectorType effector_type)
    {
        // Only sets fields, with Position as the starting mode; the robot itself is built after
        // the object is switched on.
        var controller = go.AddComponent<RobotController>();
        controller.robot_type = robot_type;
        controller.effector_type = effector_type;
        controller.joint_speed = joint_speed;
        controller.control_mode = ControlMode.Position;
        return controller;
    }

    public static Controller controller(GameObject go, RobotType robot_type, GripperType gripper_type)
    {
        var controller = go.AddComponent<Controller>();
        controller.robot_type = robot_type;
        controller.gripper_type = gripper_type;
        controller.joint_speed = joint_speed;
        controller.control_mode = ControlMode.Position;
        return controller;
    }

    /// <summary>
    /// ContinuousActionSize sets how many actions the agent takes, and MaxStep 200 bounds each
    /// episode's length.
    /// </summary>
    static T agent<T>(GameObject go, int n_actions) where T : Agent
    {
        T agent = go.AddComponent<T>();
        agent.ContinuousActionSize = n_actions;
        agent.MaxStep = 200;
        return agent;
    }

    public static ReacherAgent reacher_agent(RobotType_ robot_type)
    {
        var go = inactive("ReacherAgent");
        var manager = go.AddComponent<ReacherManager>();
        manager.robot_controller = robot_controller(go, robot_type, EffectorType.End);
        manager.reach_target = thing("Target", Vector3.zero);
        // One action per joint plus one more: a Panda gets 7 + 1 = 8.
        var reacher = agent<ReacherAgent>(go, dof(robot_type) + 1);
        reacher.robot_type = robot_type;
        go.SetActive(true);
        return reacher;
    }

    public static PegInsertionAgent_ peg_insertion_agent_(RobotType_ robot_type, bool train)
    {
        var go = inactive("PegInsertionAgent_");
        var manager = go.AddComponent<PegInsertionManager_>();
        manager.robot_controller = robot_controller(go, robot_type, EffectorType.Peg);
        manager.work_space = thing("WorkSpace", new Vector3(-2.3f, 0.5f, 0));
        // The goal is parented under the work space at the same point, so moving the work space
        // carries the goal with it.
        manager.goal_collider = thing("GoalCollider", new Vector3(-2.3f, 0.5f, 0)).gameObject;
        manager.goal_collider.transform.parent = manager.work_space;
        manager.train = train;
        var peg = agent<PegInsertionAgent_>(go, dof(robot_type) + 1);
        peg.robot_type = robot_type;
        go.SetActive(true);
        return peg;
    }

    public static PickAndPlaceAgent_ pick_and_place_agent_(RobotType_ robot_type, bool train)
    {
        var go = inactive("PickAndPlaceAgent_");
        var manager = go.AddComponent<PickAndPlaceManager_>();
        manager.robot_controller = robot_controller(go, robot_type, EffectorType.Vacuum);
        // The cube rests without gravity and holds the height given here until something moves it.
        manager.pick_target = resting("Cube", new Vector3(-2, 0.5921f, 0));
        manager.place_target = thing("PlaceZone", new Vector3(-2, 1.5f, 1.5f));
        manager.table = thing("Table", new Vector3(-2, 0, 0));
        manager.train = train;
        var pick = agent<PickAndPlaceAgent_>(go, dof(robot_type) + 1);
        pick.robot_type = robot_type;
        go.SetActive(true);
        return pick;
    }

    public static BallCatcherAgent ball_catcher_agent(RobotType_ robot_type, bool train)
    {
        var go = inactive("BallCatcherAgent");
        var manager = go.AddComponent<BallCatcherManager>();
        manager.robot_controller = robot_controller(go, robot_type, EffectorType.Basket);
        // The ball has gravity, so it drops from its start height as soon as frames run.
        manager.ball = thing("Ball", new Vector3(-5.7f, 4, 0), true);
        manager.target = thing("Target", Vector3.zero);
        manager.train = train;
        var catcher = agent<BallCatcherAgent>(go, dof(robot_type) + 1);
        catcher.robot_type = robot_type;
        go.SetActive(true);
        return catcher;
    }

    public static PegInsertionAgent peg_insertion_agent(RobotType robot_type, bool train)
    {
        var go = inactive("PegInsertionAgent");
        var manager = go.AddComponent<PegInsertionManager>();
        manager.robot_controller = controller(go, robot_type, GripperType.Peg);
        manager.work_space = thing("WorkSpace", new Vector3(-2.3f, 0.5f, 0));
        manager.goal_collider = thing("GoalCollider", new Vector3(-2.3f, 0.5f, 0)).gameObject;
        manager.goal_collider.transform.parent = manager.work_space;
        manager.train = train;
        var peg = agent<PegInsertionAgent>(go, dof(robot_type) + 1);
        // The old agents store the robot type as an int, not as the enum.
        peg.robot_type = (int)robot_type;
        go.SetActive(true);
        return peg;
    }

    public static PicknPlaceAgent pick_n_place_agent(RobotType robot_type, bool train)
    {
        var go = inactive("PicknPlaceAgent");
        var manager = go.AddComponent<PicknPlaceManager>();
        manager.robot_controller = controller(go, robot_type, GripperType.Vacuum);
        manager.pick_zone = resting("Cube", new Vector3(-2, 0.5921f, 0));
        manager.place_zone = thing("PlaceZone", new Vector3(-2, 1.5f, 1.5f));
        manager.table = thing("Table", new Vector3(-2, 0, 0));
        manager.train = train;
        var pick = agent<PicknPlaceAgent>(go, dof(robot_type) + 1);
        pick.robot_type = (int)robot_type;
        go.SetActive(true);
        return pick;
    }

    public static KeepUpAgent keep_up_agent(RobotType robot_type, bool train)
    {
        var go = inactive("KeepUpAgent");
        var manager = go.AddComponent<KeepUpManager>();
        manager.robot_controller = controller(go, robot_type, GripperType.Basket);
        manager.ball = thing("Ball", new Vector3(-5.7f, 4, 0), true);
        manager.target = thing("Target", Vector3.zero);
        manager.train = train;
        var keep_up = agent<KeepUpAgent>(go, dof(robot_type) + 1);
        keep_up.robot_type = (int)robot_type;
        go.SetActive(true);
        return keep_up;
    }

    public static PaP_HCP_agent pap_hcp_agent(int test_type, bool train)
    {
        var go = inactive("PaP_HCP_agent");
        var manager = go.AddComponent<PaP_HCP_manager>();
        // test_type is cast straight to RobotType, so it must be a declared enum value.
        manager.robot_controller = controller(go, (RobotType)test_type, GripperType.Vacuum);
        manager.pick_zone = resting("Cube", new Vector3(-2, 0.5921f, 0));
        manager.place_zone = thing("PlaceZone", new Vector3(-2, 1.5f, 1.5f));
        manager.table = thing("Table", new Vector3(-2, 0, 0));
        manager.train = train;
        // HCPController and the manager share one controller instance, so both work on the same
        // robot.
        go.AddComponent<HCPController>().robot_controller = manager.robot_controller;
        // the widest arm has 7 joints, and the gripper takes the last action
        var pap = agent<PaP_HCP_agent>(go, 8);
        // The agent gets the raw test type, the same integer used for the controller's robot type.
        pap.test_type = test_type;
        go.SetActive(true);
        return pap;
    }

    public static HCPController hcp_controller()
    {
        var go = inactive("HCPController");
        var hcp = go.AddComponent<HCPController>();
        // Starts as a Panda with a Vacuum gripper; sample_robot can change the robot type later.
        hcp.robot_controller = controller(go, RobotType.Panda, GripperType.Vacuum);
        go.SetActive(true);
        return hcp;
    }

    // the start pose of each RobotType, in the order of its values
    public static float[] picking_init_pose(int robot_type)
    {
        // Indexed by the RobotType value; each call builds a new array, but the entry returned is
        // the shared static pose array, so writing into it changes that pose for every later
        // caller.
        return new[] { PandaData.picking_init_pose, UR3Data.picking_init_pose, BraccioData.picking_init_pose,
                       UR3_7_v1Data.picking_init_pose, Braccio_6Data.picking_init_pose }[robot_type];
    }

    static GameObject shadow(GameObject go, int n_joints, string record)
    {
        // Solution has one entry per joint; solve_ik writes only entry 0.
        go.AddComponent<BioIK.BioIK>().Solution = new double[n_joints];
        var recorder = go.AddComponent<CollectTrajectories>();
        recorder.fname = record;
        // The recorder holds 100 rows; Program prints its row counter against this length.
        recorder.traj_length = 100;
        go.AddComponent<ShadowRobot>();
        return go;
    }

    public static ReacherRandom reacher_random(RobotType_ robot_type, string record)
    {
        // The shadow components are added before the demo component, so the
        // GetComponent<ShadowRobot> call below finds them.
        var go = shadow(inactive("ReacherRandom"), dof(robot_type), record);
        var reacher = go.AddComponent<ReacherRandom>();
        reacher.robot_controller = robot_controller(go, robot_type, EffectorType.End);
        reacher.shadow_robot = go.GetComponent<ShadowRobot>();
        reacher.reach_target = thing("Target", Vector3.zero);
        reacher.robot_type = robot_type;
        // Recording is switched on exactly when a file name was given.
        reacher.record_trajectories = record != null;
        go.SetActive(true);
        return reacher;
    }

    public static RandomMovement random_movement(RobotType robot_type, string record)
    {
        var go = shadow(inactive("RandomMovement"), dof(robot_type), record);
        var mover = go.AddComponent<RandomMovement>();
        mover.robot_controller = controller(go, robot_type, GripperType.Vacuum);
        mover.shadow_robot = go.GetComponent<ShadowRobot>();
        mover.reach_target = thing("Target", Vector3.zero);
        mover.robot_type = (int)robot_type;
        mover.record_trajectories = record != null;
        go.SetActive(true);
        return mover;
    }

    // what the IK solver would hand ShadowRobot: the base turned toward the target (radians)
    public static void solve_ik(BioIK.BioIK ik, Transform target)
    {
        // Atan2(z, -x) gives the base angle: a target at (-1, 0, 0) yields 0, at (0, 0, 1) π/2 ≈
        // 1.571, and at (1, 0, 0) π.
        ik.Solution[0] = Mathf.Atan2(target.position.z, -target.position.x);
    }
}
