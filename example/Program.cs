// The host: dotnet run --project example -- SCENE [ROBOT] [--steps N] [--train] [--axis NAME=VALUE]...
// [--record FILE]. It builds the scene named after the class that the host starts, runs frames and
// prints what the project's code computed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Unity.MLAgents;
using RosMessageTypes.NiryoMoveit;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

/// <summary>
/// Parses the arguments into the static fields below, then dispatches on the scene name to one
/// runner; each runner builds objects through Scenes, advances the engine with EngineHost.RunFrame
/// and prints what it reads back.
/// </summary>
public static class Program
{
    /// <summary>
    /// The last positional argument after the scene name, read in different ways per scene: as a
    /// robot enum name by robot_ and robot_old, as an integer test type by the HCP scenes, or as
    /// comma-separated joint values by mover_service_request; null when absent.
    /// </summary>
    static string robot;
    /// <summary>
    /// -1 means --steps was not given, so each runner falls back to its own default: 10 agent
    /// steps, 200 demo frames or 20 frames per manual mode.
    /// </summary>
    static int steps = -1;
    /// <summary>
    /// Passed to the agent scenes, which copy it into their managers' train field.
    /// </summary>
    static bool train;
    /// <summary>
    /// File name given to CollectTrajectories; when non-null the demo scenes also set
    /// record_trajectories.
    /// </summary>
    static string record;

    public static int Main(string[] args)
    {
        // Both the current thread and new threads use the invariant culture, so float.Parse on
        // --axis values and int.Parse accept '.' as the decimal point whatever the machine's
        // locale is.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Exit code 2 marks bad usage, here and for an unknown scene name.
        if (args.Length == 0)
        {
            Console.WriteLine("usage: SCENE [ROBOT] [--steps N] [--train] [--axis NAME=VALUE]... [--record FILE]");
            return 2;
        }
        // Starts at 1 because args[0] is the scene name. Any token that is not an option becomes
        // robot, so a later positional token replaces an earlier one. Options with a value advance
        // i past it; an option given last without its value throws IndexOutOfRangeException.
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i] == "--steps") steps = int.Parse(args[++i]);
            else if (args[i] == "--train") train = true;
            else if (args[i] == "--record") record = args[++i];
            else if (args[i] == "--axis")
            {
                // Expects NAME=VALUE: "Horizontal=0.5" sets axis Horizontal to 0.5 for everything
                // that reads Input; a token without '=' makes axis[1] throw.
                string[] axis = args[++i].Split('=');
                Input.SetAxis(axis[0], float.Parse(axis[1]));
            }
            else robot = args[i];
        }
        // A fixed seed makes UnityEngine.Random draw the same sequence on every run, so the
        // printed numbers can be compared between runs.
        UnityEngine.Random.InitState(1);
        // Scene names with a trailing underscore, and ReacherAgent and BallCatcherAgent, use
        // RobotController with RobotType_; the others use Controller with RobotType. The second
        // argument to run is its default step count.
        switch (args[0])
        {
            case "ReacherAgent": run(Scenes.reacher_agent(robot_(RobotType_.Panda)), 10); break;
            case "PegInsertionAgent_": run(Scenes.peg_insertion_agent_(robot_(RobotType_.Panda), train), 10); break;
            case "PickAndPlaceAgent_": run(Scenes.pick_and_place_agent_(robot_(RobotType_.Panda), train), 10); break;
            case "BallCatcherAgent": run(Scenes.ball_catcher_agent(robot_(RobotType_.Panda), train), 10); break;
            case "PegInsertionAgent": run(Scenes.peg_insertion_agent(robot_old(RobotType.Panda), train), 10); break;
            case "PicknPlaceAgent": run(Scenes.pick_n_place_agent(robot_old(RobotType.Panda), train), 10); break;
            case "KeepUpAgent": run(Scenes.keep_up_agent(robot_old(RobotType.Panda), train), 10); break;
            // Here robot is an integer test type, 0 when absent, cast to RobotType inside Scenes.
            case "PaP_HCP_agent": run(Scenes.pap_hcp_agent(robot == null ? 0 : int.Parse(robot), train), 10); break;
            case "HCPController": hcp_controller(); break;
            case "ReacherRandom": demo(Scenes.reacher_random(robot_(RobotType_.Panda), record)); break;
            case "RandomMovement": demo(Scenes.random_movement(robot_old(RobotType.Panda), record)); break;
            case "Controller": controller(robot_old(RobotType.Panda)); break;
            case "RobotController": robot_controller(robot_(RobotType_.Panda)); break;
            case "Contacts": contacts(); break;
            case "MoverServiceRequest": mover_service_request(); break;
            default: Console.WriteLine("unknown scene " + args[0]); return 2;
        }
        // Exit code 1 when EngineHost recorded any error during the run, otherwise 0.
        return EngineHost.Errors.Count == 0 ? 0 : 1;
    }

    /// <summary>
    /// Case-insensitive name lookup, so "panda" works; an unknown name throws ArgumentException
    /// before any scene is built.
    /// </summary>
    static RobotType_ robot_(RobotType_ fallback) => robot == null ? fallback : Enum.Parse<RobotType_>(robot, true);
    static RobotType robot_old(RobotType fallback) => robot == null ? fallback : Enum.Parse<RobotType>(robot, true);

    /// <summary>
    /// At most three decimals with trailing zeros dropped: 0.5 prints as 0.5, 1.23456 as 1.235, 2.0
    /// as 2.
    /// </summary>
    static string f(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
    static string f(IEnumerable<float> v) => "[" + string.Join(", ", v.Select(f)) + "]";
    static string f(Vector3 v) => "(" + f(v.x) + ", " + f(v.y) + ", " + f(v.z) + ")";

    // runs the agent's steps, printing what each one computed
    static void run(Agent agent, int default_steps)
    {
        // episodes remembers the last CompletedEpisodes value seen, so a change is detected
        // between frames.
        int n = steps < 0 ? default_steps : steps, episodes = 0;
        float total = 0;
        for (int step = 1; step <= n; step++)
        {
            EngineHost.RunFrame();
            // The reward is read after the frame, so total also sums the rewards of frames that
            // end an episode.
            total += agent.LastReward;
            Console.WriteLine($"step {step}: {agent.LastObservations.Length} observations {f(agent.LastObservations)}");
            Console.WriteLine($"  actions {f(agent.LastActions)} reward {f(agent.LastReward)}");
            // When the count rose since the last frame, the new count is stored and one line
            // printed; two episodes ending in one frame give a single line whose number jumps by
            // two.
            if (agent.CompletedEpisodes > episodes)
            {
                episodes = agent.CompletedEpisodes;
                Console.WriteLine($"  episode {episodes} ended, reward {f(agent.CumulativeReward)}");
            }
        }
        Console.WriteLine($"{agent.GetType().Name}: {n} steps, {episodes} episodes ended, total reward {f(total)}");
    }

    static void demo(MonoBehaviour demo)
    {
        // Scenes.shadow put these components on the demo's own GameObject, which is why
        // GetComponent finds them.
        var ik = demo.GetComponent<BioIK.BioIK>();
        var shadow = demo.GetComponent<ShadowRobot>();
        // Only ReacherRandom and RandomMovement can come here; any other demo type throws
        // InvalidCastException.
        Transform target = demo is ReacherRandom r ? r.reach_target : ((RandomMovement)demo).reach_target;
        int n = steps < 0 ? 200 : steps;
        for (int step = 1; step <= n; step++)
        {
            // The IK solution is written before the frame, so that frame's updates read the new
            // base angle.
            Scenes.solve_ik(ik, target);
            EngineHost.RunFrame();
            // Prints every 25th frame and the last one: with --steps 60, frames 25, 50 and 60 are
            // shown.
            if (step % 25 == 0 || step == n)
                Console.WriteLine($"step {step}: target {f(target.position)} desired angles {f(shadow.desired_angles)}");
        }
        // i and traj_length are read from CollectTrajectories, which Scenes.shadow added with a
        // traj_length of 100.
        if (record != null)
            Console.WriteLine($"recorder at row {demo.GetComponent<CollectTrajectories>().i} of {demo.GetComponent<CollectTrajectories>().traj_length}, file Assets/trajectories/{record}");
    }

    static void show(string label, Controller c)
    {
        // Every value printed comes from the controller's getters, so this shows the state after
        // the last frame that ran.
        Gripper g = c.get_gripper();
        Console.WriteLine($"{label}: {c.get_robot_n_joints()} joints {f(c.get_joints_position())} root {f(c.get_root_position())}");
        Console.WriteLine($"  gripper {g.GetType().Name} at {f(g.get_effector_position())} rotation {f(g.get_effector_rotation())} velocity {f(g.get_effector_velocity())} state {g.get_gripper_state()}");
    }

    static void show(string label, RobotController c)
    {
        Effector e = c.get_effector();
        Console.WriteLine($"{label}: {c.get_robot_n_joints()} joints {f(c.get_joints_position())} root {f(c.get_root_position())}");
        Console.WriteLine(e == null ? "  no effector" : $"  effector {e.GetType().Name} at {f(e.get_eef_position())} rotation {f(e.get_eef_rotation())} velocity {f(e.get_eef_velocity())}");
    }

    // drives the joint targets and the gripper from the axes, in position then velocity mode
    static void manual(MonoBehaviour c, Action<string> show_state)
    {
        // The same frame count is used for each mode, so 20 frames in Position mode are followed
        // by 20 in Velocity mode.
        int n = steps < 0 ? 20 : steps;
        foreach (string mode in new[] { "Position", "Velocity" })
        {
            // Controller and RobotController share no type here, so each is cast on its own; any
            // other MonoBehaviour throws InvalidCastException.
            if (c is Controller old) { old.control_mode = Enum.Parse<ControlMode>(mode); old.manual_control = true; }
            else { ((RobotController)c).control_mode = Enum.Parse<ControlMode>(mode); ((RobotController)c).manual_control = true; }
            // The controller is not rebuilt between the modes, so velocity mode starts from the
            // joint state that position mode left.
            for (int i = 0; i < n; i++) EngineHost.RunFrame();
            show_state($"manual control, {mode.ToLower()} mode, {n} frames");
        }
    }

    /// <summary>
    /// Sub-type indices for each RobotType: Braccio has three, Braccio_6 and Ur3_7 have two, every
    /// other type only 0; each index is passed to build_robot.
    /// </summary>
    static int[] sub_types(RobotType t) => t == RobotType.Braccio ? new[] { 0, 1, 2 } : t == RobotType.Braccio_6 || t == RobotType.Ur3_7 ? new[] { 0, 1 } : new[] { 0 };

    /// <summary>
    /// Indexed by the enum value, so the array must follow RobotType's declaration order; a value
    /// of 5 or more throws IndexOutOfRangeException.
    /// </summary>
    static int n_links(RobotType t) => new[] { 7, 4, 5, 4, 6 }[(int)t];

    static void controller(RobotType robot_type)
    {
        foreach (GripperType gripper in Enum.GetValues<GripperType>())
        {
            // The engine is cleared between cases, so each printed state belongs only to the robot
            // built in that case.
            EngineHost.Clear();
            // The controller's fields are set while its object is inactive, and only then is it
            // switched on and built.
            var c = Scenes.controller(Scenes.inactive("Controller"), robot_type, gripper);
            c.gameObject.SetActive(true);
            c.build_robot_from_inspector();
            EngineHost.RunFrame();
            show($"Create Robot {robot_type} with {gripper}", c);
        }
        foreach (int sub in sub_types(robot_type))
        {
            EngineHost.Clear();
            var c = Scenes.controller(Scenes.inactive("Controller"), robot_type, GripperType.Peg);
            c.gameObject.SetActive(true);
            // One zero offset per link; the array length comes from n_links, so the two tables
            // must agree for the robot type.
            Robot built = c.build_robot(new float[n_links(robot_type)], sub);
            EngineHost.RunFrame();
            show($"build_robot {robot_type} sub-type {sub} ({built.GetType().Name}, links {f(built.links_length)})", c);
        }
        EngineHost.Clear();
        var manual_c = Scenes.controller(Scenes.inactive("Controller"), robot_type, GripperType.Pinch);
        manual_c.gameObject.SetActive(true);
        manual_c.build_robot();
        // The lambda captures manual_c, so each label is printed with the state after that mode's
        // frames.
        manual(manual_c, label => show(label, manual_c));
    }

    static void robot_controller(RobotType_ robot_type)
    {
        // One build for every EffectorType value, each on an empty engine.
        foreach (EffectorType effector in Enum.GetValues<EffectorType>())
        {
            EngineHost.Clear();
            var c = Scenes.robot_controller(Scenes.inactive("RobotController"), robot_type, effector);
            c.gameObject.SetActive(true);
            c.build_robot_from_inspector();
            EngineHost.RunFrame();
            show($"Create Robot {robot_type} with {effector}", c);
        }
        EngineHost.Clear();
        // Created as a Panda with an End effector, then rebuilt by build_robot(robot_type), so the
        // robot printed is the one passed to the call and not the inspector's.
        var manual_c = Scenes.robot_controller(Scenes.inactive("RobotController"), RobotType_.Panda, EffectorType.End);
        manual_c.gameObject.SetActive(true);
        manual_c.build_robot(robot_type);
        show($"build_robot {robot_type}", manual_c);
        manual(manual_c, label => show(label, manual_c));
    }

    static void hcp_controller()
    {
        // The positional argument is an integer test type here, 0 when it is absent.
        int test_type = robot == null ? 0 : int.Parse(robot);
        HCPController hcp = Scenes.hcp_controller();
        // init, sample_robot and generate_robots run in this order before the frame; robot_type is
        // read after sample_robot to pick the start pose.
        hcp.init();
        hcp.sample_robot(test_type);
        float[] pose = Scenes.picking_init_pose(hcp.robot_type);
        hcp.generate_robots(pose);
        EngineHost.RunFrame();
        // the built robot, as the inspector would show it
        var built = (Robot)typeof(HCPController).GetField("current_robot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hcp);
        // A second instance of the built class, constructed with null offsets, gives the
        // comparison lengths; the printed offsets are the per-index differences, so 0.14 built
        // against 0.125 prints 0.015. The class needs a (GripperType, float[]) constructor.
        float[] plain = ((Robot)Activator.CreateInstance(built.GetType(), GripperType.Vacuum, null)).links_length;
        Console.WriteLine($"test type {test_type}: robot type {(RobotType)hcp.robot_type}, sub-type {hcp.sub_robot_type}, {built.GetType().Name}");
        Console.WriteLine($"  offsets {f(built.links_length.Select((l, i) => l - plain[i]))} link lengths {f(built.links_length)}");
        show("  built", hcp.robot_controller);
        // The root is kept before destroy_robot so it can be checked afterwards; Unity's
        // overloaded == makes a destroyed object compare equal to null.
        GameObject root = built.root_obj;
        hcp.destroy_robot();
        Console.WriteLine($"destroy_robot: root destroyed {root == null}");
    }

    static void contacts()
    {
        // VacuumGripper and VacuumEffector: a contact along the suction cup's +y, then Stick,
        // Unstick, a contact exit and a reset
        GameObject vacuum_object = GameObject.Instantiate(Resources.Load<GameObject>("VacuumGripper"));
        var vacuum = new VacuumGripper(vacuum_object);
        GameObject effector_object = GameObject.Instantiate(Resources.Load<GameObject>("VacuumEffector"));
        var effector = new VacuumEffector(effector_object);
        // Child 0 of child 0 is the suction cup, the object whose collision messages are sent by
        // hand below.
        GameObject cup = effector_object.transform.GetChild(0).GetChild(0).gameObject;
        var cube = new GameObject("Cube");
        // Without gravity the cube stays where it is, so only the sent messages decide whether
        // contact happens.
        cube.AddComponent<Rigidbody>().useGravity = false;
        var cube_collider = cube.AddComponent<BoxCollider>();
        EngineHost.RunFrame();
        // Builds a contact at the cup's own position with the given normal, naming the cube as the
        // other object.
        Collision touch(Vector3 normal) => new Collision(cube, new ContactPoint(cup.transform.position, normal, cube_collider));
        // The first contact is along +x, so the Stick state that follows shows whether a side
        // contact is enough to stick.
        cup.SendMessage("OnCollisionEnter", touch(new Vector3(1, 0, 0)));
        // In these calls 1 asks to stick and -1 to unstick, as the printed labels name them.
        effector.set_vacuum_state(1);
        EngineHost.RunFrame();
        Console.WriteLine($"VacuumEffector, side contact, Stick: state {effector.get_vacuum_state()} sticking {effector.is_sticking()}");
        cup.SendMessage("OnCollisionEnter", touch(new Vector3(0, 1, 0)));
        EngineHost.RunFrame();
        Console.WriteLine($"  +y contact: sticking {effector.is_sticking()} joint on cube {cube.GetComponent<FixedJoint>() != null}");
        effector.set_vacuum_state(-1);
        EngineHost.RunFrame();
        Console.WriteLine($"  Unstick: sticking {effector.is_sticking()} joint on cube {cube.GetComponent<FixedJoint>() != null}");
        effector.set_vacuum_state(1);
        EngineHost.RunFrame();
        Console.WriteLine($"  Stick again: sticking {effector.is_sticking()}");
        cup.SendMessage("OnCollisionExit", touch(new Vector3(0, 1, 0)));
        EngineHost.RunFrame();
        Console.WriteLine($"  contact exit: sticking {effector.is_sticking()} joint on cube {cube.GetComponent<FixedJoint>() != null}");
        cup.SendMessage("OnCollisionEnter", touch(new Vector3(0, 1, 0)));
        EngineHost.RunFrame();
        effector.reset_vacuum();
        EngineHost.RunFrame();
        Console.WriteLine($"  reset: state {effector.get_vacuum_state()} sticking {effector.is_sticking()} position {f(effector.get_eef_position())}");
        // The VacuumGripper's cup sits at the same child path, and gets a +y contact before Stick.
        vacuum_object.transform.GetChild(0).GetChild(0).gameObject.SendMessage("OnCollisionEnter", touch(new Vector3(0, 1, 0)));
        vacuum.set_gripper_state(1);
        EngineHost.RunFrame();
        Console.WriteLine($"VacuumGripper, +y contact, Stick: state {vacuum.get_gripper_state()} sticking {vacuum.is_sticking()} rotation {f(vacuum.get_effector_rotation())}");
        vacuum.reset_gripper();
        EngineHost.RunFrame();
        Console.WriteLine($"  reset: state {vacuum.get_gripper_state()} sticking {vacuum.is_sticking()}");

        // ContactDetector: Plane, then stays and an exit on "bottom"
        var detector = new GameObject("Cube").AddComponent<ContactDetector>();
        var plane = new GameObject("Plane");
        var bottom = new GameObject("bottom");
        // These collisions carry only the other object, so the detector can go only by the names
        // Plane and bottom.
        detector.gameObject.SendMessage("OnCollisionEnter", new Collision(plane));
        Console.WriteLine($"ContactDetector: Plane touched, fell {detector.fell()}");
        detector.gameObject.SendMessage("OnCollisionStay", new Collision(bottom));
        Console.WriteLine($"  first stay on bottom: grabbed {detector.grabbed()}");
        // A second identical stay shows whether grabbed depends on repeated stays and not just the
        // first one.
        detector.gameObject.SendMessage("OnCollisionStay", new Collision(bottom));
        Console.WriteLine($"  second stay on bottom: grabbed {detector.grabbed()}");
        detector.gameObject.SendMessage("OnCollisionExit", new Collision(bottom));
        Console.WriteLine($"  exit: grabbed {detector.grabbed()} cnt {detector.cnt}");

        // PinchGripper with PincherController: closing, holding, opening
        GameObject pinch_object = GameObject.Instantiate(Resources.Load<GameObject>("PinchGripper"));
        var pinch = new PinchGripper(pinch_object);
        // 1, 0 and -1 are the closing, holding and opening states; each runs 20 frames so the
        // fingers can move before printing.
        foreach (float state in new[] { 1f, 0f, -1f })
        {
            pinch.set_gripper_state(state);
            for (int i = 0; i < 20; i++) EngineHost.RunFrame();
            Console.WriteLine($"PinchGripper {pinch.get_gripper_state()}: grip {f(pinch.get_pinch_value())} fingers at {f(pinch.get_effector_position())}");
        }

        // CollisionManager: stays with both fingers, then a finger leaves
        var held = new GameObject("Object").AddComponent<CollisionManager>();
        // The fingers come from the PincherController on the gripper prefab's first child.
        var pincher = pinch_object.transform.GetChild(0).GetComponent<PincherController>();
        // Each finger contact carries that finger's own Collider and a +x normal at the held
        // object's position.
        Collision finger(GameObject f) => new Collision(f, new ContactPoint(held.transform.position, new Vector3(1, 0, 0), f.GetComponent<Collider>()));
        // Each pass sends one stay per finger, so after pass k there have been 2k stays, the
        // number shown in the label.
        for (int stay = 1; stay <= 3; stay++)
        {
            held.gameObject.SendMessage("OnCollisionStay", finger(pincher.fingerA));
            held.gameObject.SendMessage("OnCollisionStay", finger(pincher.fingerB));
            Console.WriteLine($"CollisionManager, stays with both fingers ({2 * stay}): holding {held.getHolding()}");
        }
        // Only FingerB leaves; FingerA's last stay is still the most recent contact it sent.
        held.gameObject.SendMessage("OnCollisionExit", finger(pincher.fingerB));
        Console.WriteLine($"  FingerB leaves: holding {held.getHolding()}");
    }

    static void mover_service_request()
    {
        // Registration has to come first, because the read below looks the deserializer up by
        // RosMessageName.
        MoverServiceRequest.Register();
        // Joint values default to six numbers, or come from the comma-separated argument, parsed
        // with the invariant culture set in Main.
        double[] joints = robot == null ? new[] { 0.1, -0.25, 0.5, 0, 1.2, -0.7 } : robot.Split(',').Select(double.Parse).ToArray();
        var request = new MoverServiceRequest(new NiryoMoveitJointsMsg(joints));
        var serializer = new MessageSerializer();
        serializer.Write(request);
        byte[] bytes = serializer.GetBytes();
        // Round trip: the bytes written above are read back by the registered function and cast to
        // the request type.
        var read = (MoverServiceRequest)MessageRegistry.GetDeserializeFunction(request.RosMessageName)(new MessageDeserializer(bytes));
        Console.WriteLine($"sent {bytes.Length} bytes under {request.RosMessageName}");
        Console.WriteLine(read.ToString());
        // SequenceEqual compares the doubles exactly, so any loss in the round trip shows up as
        // false.
        Console.WriteLine($"read back equal: {read.joints_input.joints.SequenceEqual(joints)}");
    }
}
