// One short test for each task of the project, each through the scene that the example builds.
using System;
using System.IO;
using System.Linq;
using Xunit;
using UnityEngine;
using Unity.MLAgents;
using RosMessageTypes.NiryoMoveit;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds each example scene through the Scenes helpers, advances it with EngineHost.RunFrame, and
/// checks what the agents, controllers, effectors and recorders expose: observation lengths,
/// rewards, completed episodes, joint positions and written trajectory files. Each test calls
/// EngineHost.Clear before building a scene. It drives the robots through the global Input axes and
/// resets them afterwards. It ends with no_errors, which fails if EngineHost has recorded any
/// error. The scenes, the Input axes, the random seed and the working directory are all shared
/// process state, so the assembly attribute above makes xUnit run the tests one after another. A
/// seeded UnityEngine.Random keeps the randomised spawns reproducible from run to run.
/// </summary>
public class SceneTests
{
    /// <summary>
    /// Advances the engine n frames in a row; n of zero or less runs none.
    /// </summary>
    static void frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.RunFrame();
    }

    static void no_errors() => Assert.Empty(EngineHost.Errors);

    /// <summary>
    /// The range is inclusive on both ends, so expected 0.25 with tolerance 1e-3 accepts anything
    /// from 0.249 to 0.251.
    /// </summary>
    static void close(float expected, float actual, float tolerance = 1e-4f) =>
        Assert.InRange(actual, expected - tolerance, expected + tolerance);

    /// <summary>
    /// Returns a bool instead of asserting, so callers can test a pose against several candidates.
    /// Arrays of different lengths never match, and two empty arrays do.
    /// </summary>
    static bool near(float[] expected, float[] actual, float tolerance = 1e-4f) =>
        expected.Length == actual.Length && expected.Zip(actual, (e, a) => Math.Abs(e - a) <= tolerance).All(x => x);

    /// <summary>
    /// The array form defaults to 1e-3, looser than the scalar 1e-4. It checks the lengths first so
    /// the loop cannot index past the shorter array.
    /// </summary>
    static void close(float[] expected, float[] actual, float tolerance = 1e-3f)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++) close(expected[i], actual[i], tolerance);
    }

    // runs body in a folder of its own that has Assets/trajectories, as the Unity project has
    static void in_project(Action<string> body)
    {
        // Saved so the finally block can restore the working directory even if body throws.
        string previous = Directory.GetCurrentDirectory();
        // A GUID in "N" format gives each run a unique folder name, so leftovers from other runs
        // cannot mix into the files read back.
        string dir = Path.Combine(Path.GetTempPath(), "scenes_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Assets", "trajectories"));
        try
        {
            // Relative paths now resolve inside the temporary folder, so recorders that write to
            // Assets/trajectories land in the folder passed to body.
            Directory.SetCurrentDirectory(dir);
            body(Path.Combine(dir, "Assets", "trajectories"));
        }
        finally
        {
            // The working directory is restored before the recursive delete, so the folder being
            // removed is no longer current.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(dir, true);
        }
    }

    // test mode: the ball kept in the basket for 100 steps pays 1 and ends one episode
    static void catch_ends_one_episode(Agent agent, Transform ball, Func<Vector3> basket)
    {
        // One frame first lets the scene start its episode before the ball is held in place.
        EngineHost.RunFrame();
        for (int i = 0; i < 100; i++)
        {
            // The basket position is read again each frame because the arm may move. The ball is
            // set 0.2 above it with no velocity, so it stays put for all 100 frames.
            ball.position = basket() + new Vector3(0, 0.2f, 0);
            ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
            EngineHost.RunFrame();
        }
        // Comparing a tuple checks both values at once: a reward of exactly 1 and exactly one
        // finished episode.
        Assert.Equal((1f, 1), (agent.LastReward, agent.CompletedEpisodes));
        no_errors();
    }

    [Theory]
    [InlineData(RobotType_.Panda)]
    [InlineData(RobotType_.UR10)]
    [InlineData(RobotType_.Braccio)]
    public void reacher_agent_reaches(RobotType_ robot_type)
    {
        EngineHost.Clear();
        ReacherAgent agent = Scenes.reacher_agent(robot_type);
        // In ML-Agents a MaxStep of 0 means no step limit, so the episode cannot end on its own
        // during the 200 frames below.
        agent.MaxStep = 0;
        var manager = agent.GetComponent<ReacherManager>();
        EngineHost.RunFrame();
        int n = Scenes.dof(robot_type);
        // Two values per joint plus six, e.g. a 6-joint arm gives 18 observations.
        Assert.Equal(2 * n + 6, agent.LastObservations.Length);
        // The comparison turns into 1 or 0, so this passes only when the controller's joint count
        // equals Scenes.dof.
        close(agent.GetComponent<RobotController>().get_robot_n_joints() == n ? 1 : 0, 1);
        Vector3 spawned = manager.reach_target.localPosition;
        Assert.InRange(spawned.x, -2.5f, -1.5f);
        frames(200);
        // After 200 frames the target must have been respawned at least once.
        Assert.NotEqual(spawned, manager.reach_target.localPosition);
        // the arm has come to rest at its targets, so the effector is where the step saw it
        Effector effector = manager.robot_controller.get_effector();
        // The reward is -0.3 times the effector-to-target distance, e.g. a distance of 0.5 gives
        // -0.15.
        close(-0.3f * Vector3.Distance(effector.get_eef_position(), manager.reach_target.position), agent.LastReward);
        no_errors();
    }

    [Fact]
    public void peg_insertion_agent__inserts()
    {
        // Runs the same scene in train mode and in test mode, because the start pose and the
        // reward differ between them.
        foreach (bool train in new[] { true, false })
        {
            EngineHost.Clear();
            // A fixed seed keeps the start-pose noise and the workspace spawn the same on every
            // run.
            UnityEngine.Random.InitState(3);
            PegInsertionAgent_ agent = Scenes.peg_insertion_agent_(RobotType_.Panda, train);
            var manager = agent.GetComponent<PegInsertionManager_>();
            EngineHost.RunFrame();
            Assert.InRange(manager.work_space.position.x, -2.6f, -2f);
            // the start pose is noisy in train only
            Assert.Equal(!train, near(PandaData_.picking_init_pose, manager.robot_controller.get_joints_position()));
            // Even in train the noise keeps each joint within 0.035 of the start pose.
            close(PandaData_.picking_init_pose, manager.robot_controller.get_joints_position(), 0.035f);
            // The base axis is held at 1 for 100 frames, then released so later scenes start from
            // rest.
            Input.SetAxis("Base", 1);
            frames(100);
            Input.SetAxis("Base", 0);
            // the action 1 is clamped to 0.25
            close(0.25f, manager.robot_controller.get_joints_position()[0], 1e-3f);
            // the goal under the peg's tip: a test success ends the episode
            Effector peg = manager.robot_controller.get_effector();
            manager.goal_collider.transform.position = peg.get_eef_position();
            // Computed before the frame from the peg's current rotation. A tip at 190 degrees
            // gives -0.035 × 10 × π/180 ≈ -0.0061, so the train reward is about 0.0939.
            float rotation_term = -0.035f * Mathf.Abs(peg.get_eef_rotation() - 180) * Mathf.Deg2Rad;
            EngineHost.RunFrame();
            close(train ? 0.1f + rotation_term : 1f, agent.LastReward);
            // A train success pays 0.1 plus the rotation term but ends no episode. A test success
            // pays 1 and ends exactly one.
            Assert.Equal(train ? 0 : 1, agent.CompletedEpisodes);
            no_errors();
        }
    }

    [Fact]
    public void pick_and_place_agent__picks()
    {
        EngineHost.Clear();
        // The seed makes the sequence of eight spawns fixed, so both kinds of start pose checked
        // below appear.
        UnityEngine.Random.InitState(5);
        PickAndPlaceAgent_ agent = Scenes.pick_and_place_agent_(RobotType_.UR10, true);
        // With MaxStep 1 an episode ends after its first step, so each frame in the loop sees a
        // freshly spawned episode.
        agent.MaxStep = 1;
        var manager = agent.GetComponent<PickAndPlaceManager_>();
        bool picking = false, spawned = false;
        // Holding the gripper axis at 1 keeps the vacuum in the Stick state, checked each episode.
        Input.SetAxis("Gripper", 1);
        for (int episode = 0; episode < 8; episode++)
        {
            EngineHost.RunFrame();
            // Six joints give 2 × 6 + 10 = 22 observations.
            Assert.Equal(2 * 6 + 10, agent.LastObservations.Length);
            Vector3 place = manager.place_target.localPosition;
            Assert.InRange(place.y, 1.25f, 2.125f);
            var effector = (VacuumEffector)manager.robot_controller.get_effector();
            Assert.Equal(VacuumState.Stick, effector.get_vacuum_state());
            float[] joints = manager.robot_controller.get_joints_position();
            bool at_pose = near(UR10Data_.picking_init_pose, joints);
            spawned |= at_pose;
            // The picking poses are stored in degrees and the joints are reported divided by 180,
            // so a 90-degree entry matches a joint value of 0.5. Only the first five rows are
            // tried.
            picking |= Enumerable.Range(0, 5).Any(row => near(Enumerable.Range(0, 6).Select(j => (float)UR10Data_.picking_poses[row, j] / 180).ToArray(), joints));
            // The reward stays negative every step, since nothing is placed.
            Assert.True(agent.LastReward < 0);
        }
        // Reset so the held axis does not carry into later tests.
        Input.SetAxis("Gripper", 0);
        // Across the eight episodes, at least one must start from the initial pose and at least
        // one from a picking pose.
        Assert.True(picking && spawned);
        no_errors();
    }

    [Fact]
    public void ball_catcher_agent_catches()
    {
        foreach (bool train in new[] { true, false })
        {
            EngineHost.Clear();
            // Seeded so the ball's fall and the target spawn repeat exactly.
            UnityEngine.Random.InitState(7);
            BallCatcherAgent agent = Scenes.ball_catcher_agent(RobotType_.Braccio, train);
            agent.MaxStep = 0;
            var manager = agent.GetComponent<BallCatcherManager>();
            EngineHost.RunFrame();
            // Five Braccio joints give 2 × 5 + 13 = 23 observations.
            Assert.Equal(2 * 5 + 13, agent.LastObservations.Length);
            Vector3 target = manager.target.localPosition;
            Assert.InRange(target.x, -2.6f, -1.7f);
            bool fell = false;
            // The loop stops at the first drop or after 300 frames. In train a drop shows as a
            // reward of -1 or lower; in test it shows as one completed episode.
            for (int i = 0; i < 300 && !fell; i++)
            {
                EngineHost.RunFrame();
                fell = train ? agent.LastReward <= -1 : agent.CompletedEpisodes == 1;
            }
            Assert.True(fell);
            // In train the drop respawns the ball above y 3.5 and moves the target, checked right
            // after the reward was seen.
            if (train) Assert.True(manager.ball.position.y > 3.5f && manager.target.localPosition != target);
            no_errors();
        }
        // A fresh test-mode scene whose basket is the effector tip, to check that a catch ends an
        // episode.
        EngineHost.Clear();
        BallCatcherAgent catcher = Scenes.ball_catcher_agent(RobotType_.Braccio, false);
        var m = catcher.GetComponent<BallCatcherManager>();
        catch_ends_one_episode(catcher, m.ball, () => m.robot_controller.get_effector().get_eef_position());
    }

    [Theory]
    [InlineData(RobotType.Panda)]
    [InlineData(RobotType.Ur3)]
    [InlineData(RobotType.Braccio)]
    public void peg_insertion_agent_inserts(RobotType robot_type)
    {
        EngineHost.Clear();
        PegInsertionAgent agent = Scenes.peg_insertion_agent(robot_type, false);
        var manager = agent.GetComponent<PegInsertionManager>();
        EngineHost.RunFrame();
        int n = Scenes.dof(robot_type);
        Assert.Equal(2 * n + 6, agent.LastObservations.Length);
        // The start pose is looked up by the enum's integer value, the same index that
        // Scenes.picking_init_pose takes.
        close(Scenes.picking_init_pose((int)robot_type), manager.robot_controller.get_joints_position());
        Assert.Equal(0.5f, manager.work_space.position.y);
        // Putting the goal at the gripper tip makes the next step count as a success.
        manager.goal_collider.transform.position = manager.robot_controller.get_gripper().get_effector_position();
        EngineHost.RunFrame();
        // Test mode pays exactly 1 and closes one episode.
        Assert.Equal(1f, agent.LastReward);
        Assert.Equal(1, agent.CompletedEpisodes);
        no_errors();
    }

    [Fact]
    public void pick_n_place_agent_resets_gripper_after_199_observations()
    {
        EngineHost.Clear();
        PicknPlaceAgent agent = Scenes.pick_n_place_agent(RobotType.Ur3, false);
        agent.MaxStep = 0;
        var manager = agent.GetComponent<PicknPlaceManager>();
        // the arm holds its start pose, so the held cube doesn't sink below the table
        string[] axes = { "Base", "Joint1", "Joint2", "Joint3", "Joint4", "Joint5", "Gripper" };
        // The first six axes are set to the UR3 start pose. Held there, the arm keeps that pose
        // instead of drifting.
        for (int i = 0; i < 6; i++) Input.SetAxis(axes[i], UR3Data.picking_init_pose[i]);
        Input.SetAxis("Gripper", 1);
        frames(3);
        Assert.Equal(2 * 6 + 10, agent.LastObservations.Length);
        Gripper gripper = manager.robot_controller.get_gripper();
        // Single also asserts that the scene contains exactly one vacuum controller.
        Transform cup = UnityEngine.Object.FindObjectsOfType<VacuumController>().Single().transform;
        // Sends the collision message by hand with a contact from the pick zone, at the cup and
        // along its up direction, so the cup picks up without a physical touch.
        cup.gameObject.SendMessage("OnCollisionEnter", new Collision(manager.pick_zone.gameObject,
            new ContactPoint(cup.position, cup.rotation * Vector3.up, null)));
        // This brings the count to 193 frames, still short of 199, so the gripper must still hold.
        frames(190);
        Assert.True(gripper.is_sticking());
        // Index 2 × 6 + 6 = 18 of the observation reads 1 while the cube is held.
        Assert.Equal(1f, agent.LastObservations[2 * 6 + 6]);
        // Ten more frames make 203, past 199, and the gripper has let go. Clearing the axes runs
        // no frame, so the check below sees the state after those frames.
        frames(10);
        foreach (string axis in axes) Input.SetAxis(axis, 0);
        Assert.False(gripper.is_sticking());
        no_errors();
    }

    [Fact]
    public void keep_up_agent_starts_from_a_catching_pose_or_the_start_pose()
    {
        EngineHost.Clear();
        // Seeded so the ten spawns include both catching poses and the start pose.
        UnityEngine.Random.InitState(11);
        KeepUpAgent agent = Scenes.keep_up_agent(RobotType.Panda, true);
        // MaxStep 1 gives a new episode, and so a new start pose, on every frame.
        agent.MaxStep = 1;
        var manager = agent.GetComponent<KeepUpManager>();
        bool catching = false, start = false;
        for (int episode = 0; episode < 10; episode++)
        {
            EngineHost.RunFrame();
            // Seven Panda joints give 2 × 7 + 13 = 27 observations.
            Assert.Equal(2 * 7 + 13, agent.LastObservations.Length);
            float[] joints = manager.robot_controller.get_joints_position();
            Vector3 target = manager.target.localPosition;
            // Each of the nine catching rows holds seven joint angles in degrees, then target
            // coordinates. Column 7 is compared with target x and column 9 with target z.
            for (int row = 0; row < 9; row++)
                if (near(Enumerable.Range(0, 7).Select(j => (float)PandaData.catching_poses[row, j] / 180).ToArray(), joints))
                {
                    catching = true;
                    close((float)PandaData.catching_poses[row, 7], target.x);
                    close((float)PandaData.catching_poses[row, 9], target.z);
                }
            // When the arm starts from the start pose instead, the target x must fall in the range
            // [-2.5, -1.5].
            if (near(PandaData.picking_init_pose, joints))
            {
                start = true;
                Assert.InRange(target.x, -2.5f, -1.5f);
            }
        }
        Assert.True(catching && start);
        no_errors();
        // A test-mode scene checks the catch with the gripper tip as the basket.
        EngineHost.Clear();
        KeepUpAgent keeper = Scenes.keep_up_agent(RobotType.Panda, false);
        var m = keeper.GetComponent<KeepUpManager>();
        catch_ends_one_episode(keeper, m.ball, () => m.robot_controller.get_gripper().get_effector_position());
    }

    [Fact]
    public void pap_hcp_agent_picks_with_every_test_type()
    {
        // Test types 0 to 4 all run in test mode; only types 0 to 2 also run in train.
        for (int test_type = 0; test_type < 5; test_type++)
            foreach (bool train in test_type < 3 ? new[] { true, false } : new[] { false })
            {
                EngineHost.Clear();
                PaP_HCP_agent agent = Scenes.pap_hcp_agent(test_type, train);
                var manager = agent.GetComponent<PaP_HCP_manager>();
                EngineHost.RunFrame();
                // The observation size is 60 whatever robot is built.
                Assert.Equal(60, agent.LastObservations.Length);
                int n = manager.robot_controller.get_robot_n_joints();
                // The test type, cast to RobotType, picks the robot, so its joint count must match
                // Scenes.dof for that type.
                Assert.Equal(Scenes.dof((RobotType)test_type), n);
                float[] joints = manager.robot_controller.get_joints_position();
                if (!train)
                {
                    close(Scenes.picking_init_pose(test_type), joints);
                    continue;
                }
                // The table is chosen by test type in the order Panda, UR3, Braccio. Train runs
                // only reach here for types below 3.
                double[,] poses = new[] { PandaData.picking_poses, UR3Data.picking_poses, BraccioData.picking_poses }[test_type];
                // Only joint 1 is compared, in degrees divided by 180, against the first nine
                // rows.
                Assert.Contains(Enumerable.Range(0, 9), row => Math.Abs(joints[1] - poses[row, 1] / 180) < 1e-4);
                no_errors();
            }
    }

    [Fact]
    public void hcp_controller_builds_a_randomised_robot()
    {
        EngineHost.Clear();
        HCPController hcp = Scenes.hcp_controller();
        hcp.init();
        // With 2 passed to sample_robot, the type it picks must be a different one.
        hcp.sample_robot(2);
        Assert.NotEqual(2, hcp.robot_type);
        hcp.generate_robots(Scenes.picking_init_pose(hcp.robot_type));
        EngineHost.RunFrame();
        // current_robot is private, so it is read through reflection.
        var robot = (Robot)typeof(HCPController).GetField("current_robot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hcp);
        // A robot built directly from its type, with a vacuum gripper and null, supplies the link
        // lengths for comparison, which the randomised robot must not share.
        var plain = (Robot)Activator.CreateInstance(robot.GetType(), GripperType.Vacuum, null);
        Assert.NotEqual(plain.links_length, robot.links_length);
        close(Scenes.picking_init_pose(hcp.robot_type), hcp.robot_controller.get_joints_position());
        hcp.destroy_robot();
        // root_obj is a Unity object, and Unity's equality reports a destroyed object as null.
        Assert.True(robot.root_obj == null);
        no_errors();
    }

    [Fact]
    public void reacher_random_follows_and_records() => in_project(folder =>
    {
        EngineHost.Clear();
        ReacherRandom reacher = Scenes.reacher_random(RobotType_.UR10, "reacher.txt");
        var ik = reacher.GetComponent<BioIK.BioIK>();
        Vector3 start = Vector3.zero;
        for (int step = 1; step <= 260; step++)
        {
            // IK is solved before each frame so ShadowRobot has a fresh solution to turn into
            // desired angles.
            Scenes.solve_ik(ik, reacher.reach_target);
            EngineHost.RunFrame();
            if (step == 1) start = reacher.reach_target.localPosition;
            // The target first seen at step 1 is still in place at step 151. By step 260 it has
            // moved.
            if (step == 151) Assert.Equal(start, reacher.reach_target.localPosition);
        }
        Assert.NotEqual(start, reacher.reach_target.localPosition);
        float desired = reacher.GetComponent<ShadowRobot>().desired_angles[0];
        // After the run, joint 0 sits within 0.02 of the angle ShadowRobot asked for.
        close(desired, reacher.robot_controller.get_joints_position()[0], 0.02f);
        string[] rows = File.ReadAllLines(Path.Combine(folder, "reacher.txt"));
        // The recorder writes 100 rows of 12 space-separated values each, relative to the project
        // folder set up by in_project.
        Assert.Equal(100, rows.Length);
        Assert.Equal(12, rows[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Length);
        no_errors();
    });

    [Fact]
    public void random_movement_moves_the_target_and_records_it() => in_project(folder =>
    {
        EngineHost.Clear();
        RandomMovement mover = Scenes.random_movement(RobotType.Ur3, "target.txt");
        var ik = mover.GetComponent<BioIK.BioIK>();
        for (int step = 1; step <= 260; step++)
        {
            Scenes.solve_ik(ik, mover.reach_target);
            EngineHost.RunFrame();
        }
        // The target must have left the point (-2, 2.5, 0) by the end of the 260 steps.
        Assert.NotEqual(new Vector3(-2f, 2.5f, 0f), mover.reach_target.localPosition);
        close(mover.GetComponent<ShadowRobot>().desired_angles[0], mover.robot_controller.get_joints_position()[0], 0.02f);
        string[] rows = File.ReadAllLines(Path.Combine(folder, "target.txt"));
        Assert.Equal(100, rows.Length);
        double[] last = rows[99].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
        Assert.Equal(6, last.Length);
        // The last row has six values, and its first value must differ from -2/7 when both are
        // rounded to four decimals.
        Assert.NotEqual(-2.0 / 7, last[0], 4);
        no_errors();
    });

    [Fact]
    public void controller_builds_and_drives_every_robot()
    {
        // Distinct drops repeats that enum aliases would put in the list of values.
        foreach (RobotType robot_type in Enum.GetValues<RobotType>().Distinct())
        {
            foreach (GripperType gripper_type in Enum.GetValues<GripperType>())
            {
                EngineHost.Clear();
                Controller c = Scenes.controller(new GameObject("Controller"), robot_type, gripper_type);
                c.build_robot_from_inspector();
                EngineHost.RunFrame();
                Assert.Equal(Scenes.dof(robot_type), c.get_robot_n_joints());
                // The gripper class is named after its type, e.g. Pinch gives "PinchGripper".
                Assert.Equal(gripper_type + "Gripper", c.get_gripper().GetType().Name);
            }
            EngineHost.Clear();
            Controller manual = Scenes.controller(new GameObject("Controller"), robot_type, GripperType.Pinch);
            Robot robot = manual.build_robot();
            manual.manual_control = true;
            Input.SetAxis("Joint1", 1);
            Input.SetAxis("Gripper", 1);
            Vector3 before = manual.get_gripper().get_effector_position();
            frames(10);
            // Ten frames with Joint1 at 1 move joint 1 to 10/180 ≈ 0.0556.
            close(10f / 180, manual.get_joints_position()[1], 1e-3f);
            Assert.Equal(PinchState.Closing, manual.get_gripper().get_gripper_state());
            manual.control_mode = ControlMode.Velocity;
            // Velocity mode under the same axis adds another 10/180, giving 20/180 after ten more
            // frames.
            frames(10);
            Input.SetAxis("Joint1", 0);
            Input.SetAxis("Gripper", 0);
            close(20f / 180, manual.get_joints_position()[1], 1e-3f);
            Assert.NotEqual(before, manual.get_gripper().get_effector_position());
            // A zero array of the robot's joint count returns every joint to 0 after one frame.
            manual.set_robot_state(new float[robot.n_joints]);
            EngineHost.RunFrame();
            close(new float[robot.n_joints], manual.get_joints_position());
            no_errors();
        }
    }

    [Fact]
    public void controller_builds_every_sub_type()
    {
        // Each pair of robot type and sub-type index is paired with the class name that
        // build_robot must create.
        var expected = new (RobotType, int, string)[] {
            (RobotType.Braccio, 0, "BraccioRobot"), (RobotType.Braccio, 1, "BraccioRobotv2"), (RobotType.Braccio, 2, "BraccioRobotv3"),
            (RobotType.Braccio_6, 0, "BraccioRobot_6DoF_v1"), (RobotType.Braccio_6, 1, "BraccioRobot_6DoF_v2"),
            (RobotType.Ur3_7, 0, "UR3Robot_7DoF_v1"), (RobotType.Ur3_7, 1, "UR3Robot_7DoF_v2"),
            (RobotType.Panda, 0, "PandaRobot"), (RobotType.Ur3, 0, "UR3Robot") };
        foreach (var (robot_type, sub, name) in expected)
        {
            EngineHost.Clear();
            Controller c = Scenes.controller(new GameObject("Controller"), robot_type, GripperType.Vacuum);
            Robot robot = c.build_robot(new float[7], sub);
            Assert.Equal(name, robot.GetType().Name);
            // the gripper that the controller reports is the one on the arm
            Assert.Single(UnityEngine.Object.FindObjectsOfType<VacuumController>());
            // Every joint is set to 0.25 so the effector has to move within two frames.
            c.set_robot_state(Enumerable.Repeat(0.25f, robot.n_joints).ToArray());
            Vector3 before = c.get_gripper().get_effector_position();
            frames(2);
            Assert.NotEqual(before, c.get_gripper().get_effector_position());
            // The relative positions list has one entry fewer than the joint count.
            Assert.Equal(robot.n_joints - 1, c.get_relative_joints_positions().Count);
            UnityEngine.Object.Destroy(robot.root_obj);
            // Destroying the root removes the vacuum controller with it, so none is left for the
            // next case.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<VacuumController>());
        }
        no_errors();
    }

    [Fact]
    public void robot_controller_builds_and_drives_every_robot()
    {
        foreach (RobotType_ robot_type in new[] { RobotType_.Panda, RobotType_.UR10, RobotType_.Braccio })
        {
            foreach (EffectorType effector_type in Enum.GetValues<EffectorType>())
            {
                EngineHost.Clear();
                RobotController c = Scenes.robot_controller(new GameObject("RobotController"), robot_type, effector_type);
                c.build_robot_from_inspector();
                EngineHost.RunFrame();
                Assert.Equal(Scenes.dof(robot_type), c.get_robot_n_joints());
                // A Pinch effector reports null. The others are named after their type, e.g. End
                // gives "EndEffector".
                Assert.Equal(effector_type == EffectorType.Pinch ? null : effector_type + "Effector", c.get_effector()?.GetType().Name);
            }
            EngineHost.Clear();
            RobotController manual = Scenes.robot_controller(new GameObject("RobotController"), RobotType_.Panda, EffectorType.End);
            // The controller is created for Panda but built for the looped robot type.
            manual.build_robot(robot_type);
            manual.manual_control = true;
            Input.SetAxis("Joint1", -1);
            Vector3 before = manual.get_effector().get_eef_position();
            frames(10);
            // Joint1 at -1 moves joint 1 by -1/180 per frame in position mode, and then again in
            // velocity mode.
            close(-10f / 180, manual.get_joints_position()[1], 1e-3f);
            manual.control_mode = ControlMode.Velocity;
            frames(10);
            Input.SetAxis("Joint1", 0);
            close(-20f / 180, manual.get_joints_position()[1], 1e-3f);
            Assert.NotEqual(before, manual.get_effector().get_eef_position());
            // The effector must report a non-zero velocity as well as a new position.
            Assert.NotEqual(Vector3.zero, manual.get_effector().get_eef_velocity());
            no_errors();
        }
    }

    [Fact]
    public void pinch_gripper_closes_holds_and_opens()
    {
        EngineHost.Clear();
        var pinch = new PinchGripper(GameObject.Instantiate(Resources.Load<GameObject>("PinchGripper")));
        Vector3 open = pinch.get_effector_position();
        // State 1 closes the gripper. After ten frames it is still Closing, with the pinch value
        // at 0.2.
        pinch.set_gripper_state(1);
        frames(10);
        Assert.Equal(PinchState.Closing, pinch.get_gripper_state());
        close(0.2f, pinch.get_pinch_value());
        // State 0 keeps the pinch value where it was and reports Fixed.
        pinch.set_gripper_state(0);
        frames(10);
        close(0.2f, pinch.get_pinch_value());
        Assert.Equal(PinchState.Fixed, pinch.get_gripper_state());
        // State -1 opens the gripper fully in 20 frames, and the effector returns to where it was
        // when open.
        pinch.set_gripper_state(-1);
        frames(20);
        close(0f, pinch.get_pinch_value());
        Assert.Equal(open, pinch.get_effector_position());
        no_errors();
    }

    [Fact]
    public void effectors_report_their_tip()
    {
        EngineHost.Clear();
        var peg_object = GameObject.Instantiate(Resources.Load<GameObject>("Panda/PegEffector"));
        // The peg tip is the third-level child of the prefab root. The basket tip, below, is the
        // fourth-level child.
        Transform tip = peg_object.transform.GetChild(0).GetChild(0).GetChild(0);
        Assert.Equal(tip.position, new PegEffector(peg_object).get_eef_position());
        var peg_gripper = GameObject.Instantiate(Resources.Load<GameObject>("PegGripper"));
        Assert.Equal(peg_gripper.transform.GetChild(0).GetChild(0).GetChild(0).position, new PegGripper(peg_gripper).get_effector_position());
        var basket = GameObject.Instantiate(Resources.Load<GameObject>("BasketEffector"));
        basket.transform.rotation = Quaternion.Euler(0, 0, 30);
        Assert.Equal(basket.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).position, new BasketEffector(basket).get_eef_position());
        // A 30-degree turn about z reads as 30 on the basket and as -30 on the vacuum gripper.
        close(30f, new BasketEffector(basket).get_eef_rotation(), 1e-2f);
        var vacuum = GameObject.Instantiate(Resources.Load<GameObject>("VacuumGripper"));
        vacuum.transform.rotation = Quaternion.Euler(0, 0, 30);
        close(-30f, new VacuumGripper(vacuum).get_effector_rotation(), 1e-2f);
        no_errors();
    }

    [Fact]
    public void shadow_robot_turns_the_solution_into_desired_angles()
    {
        EngineHost.Clear();
        // The object starts inactive, so the BioIK solution is in place before ShadowRobot runs on
        // activation.
        var go = Scenes.inactive("Shadow");
        go.AddComponent<BioIK.BioIK>().Solution = new[] { Math.PI / 2, -Math.PI / 4, 0 };
        var shadow = go.AddComponent<ShadowRobot>();
        go.SetActive(true);
        EngineHost.RunFrame();
        // Each solution value in radians is divided by π: π/2 gives 0.5 and -π/4 gives -0.25.
        close(new[] { 0.5f, -0.25f, 0f }, shadow.desired_angles, 1e-6f);
        no_errors();
    }

    [Fact]
    public void mover_service_request_reads_back_what_was_sent()
    {
        // Registering puts the deserializer under "niryo_moveit/MoverService", the key looked up
        // below.
        MoverServiceRequest.Register();
        double[] joints = { 0.5, -1.25, 2, 0, 0.125, -3 };
        var serializer = new MessageSerializer();
        serializer.Write(new MoverServiceRequest(new NiryoMoveitJointsMsg(joints)));
        // The bytes written are read back through the registry, so the joints must survive the
        // round trip.
        var read = (MoverServiceRequest)MessageRegistry.GetDeserializeFunction("niryo_moveit/MoverService")(new MessageDeserializer(serializer.GetBytes()));
        Assert.Equal(joints, read.joints_input.joints);
        // The text form prints the joint values, including -1.25.
        Assert.Contains("-1.25", read.ToString());
    }

    [Fact]
    public void keyboard_axes_become_the_actions_of_every_agent()
    {
        // One scene for each agent class, each in test mode.
        Func<Agent>[] scenes = {
            () => Scenes.reacher_agent(RobotType_.Panda), () => Scenes.peg_insertion_agent_(RobotType_.Panda, false),
            () => Scenes.pick_and_place_agent_(RobotType_.Panda, false), () => Scenes.ball_catcher_agent(RobotType_.Panda, false),
            () => Scenes.peg_insertion_agent(RobotType.Panda, false), () => Scenes.pick_n_place_agent(RobotType.Panda, false),
            () => Scenes.keep_up_agent(RobotType.Panda, false), () => Scenes.pap_hcp_agent(0, false) };
        string[] axes = { "Base", "Joint1", "Joint2", "Joint3", "Joint4", "Joint5", "Joint6", "Gripper" };
        try
        {
            // The eight axes get 0.1 to 0.8 in order, so every agent's actions must match the axes
            // one to one.
            for (int i = 0; i < axes.Length; i++) Input.SetAxis(axes[i], 0.1f * (i + 1));
            foreach (var scene in scenes)
            {
                EngineHost.Clear();
                Agent agent = scene();
                EngineHost.RunFrame();
                close(new[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f }, agent.LastActions, 1e-6f);
            }
        }
        finally
        {
            // The axes are reset in finally so a failed scene does not leave them set for later
            // tests.
            foreach (string axis in axes) Input.SetAxis(axis, 0);
        }
        no_errors();
    }
}
