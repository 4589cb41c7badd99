// Tests of the rules, branches and error paths that the tasks rest on, through the project's own
// classes as the scenes in example/Scenes.cs join them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;

/// <summary>
/// Every test starts with EngineHost.Clear() before it builds its scene, and most then seed
/// UnityEngine.Random, so each scene's random draws repeat from run to run. The keyboard axes are
/// static and shared by all tests, so a test that leaves one set could change how the heuristic
/// drives the next scene.
/// </summary>
public class RuleTests
{
    // the keyboard axes persist between tests: every test sets the ones the heuristic reads
    static void axes(float gripper = 0)
    {
        // Sets Base and the seven axes Joint1 to Joint7 to zero, and the gripper axis to the given
        // value.
        Input.SetAxis("Base", 0);
        for (int i = 1; i < 8; i++) Input.SetAxis("Joint" + i, 0);
        Input.SetAxis("Gripper", gripper);
    }

    /// <summary>
    /// Reads a private instance field by reflection. The lookup only finds fields declared on
    /// `type` itself, not on its base classes, which is why callers pass the declaring class
    /// (Effector, Controller, VacuumGripper). If the name is absent, GetField returns null and the
    /// call throws.
    /// </summary>
    static T field<T>(Type type, object o, string name) =>
        (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    /// <summary>
    /// Runs one engine frame. The host collects exceptions raised inside components, so asserting
    /// the list is empty fails the test at the frame that raised one, not later.
    /// </summary>
    static void frame() { EngineHost.RunFrame(); Assert.Empty(EngineHost.Errors); }

    // a contact of `other` on the suction cup, with the given world normal
    static void touch(GameObject cup, GameObject other, Vector3 normal, string message = "OnCollisionEnter") =>
        cup.SendMessage(message, new Collision(other, new ContactPoint(cup.transform.position, normal, null)));

    // a table of rows: n joint angles (degrees) then three values, all distinct per row
    static double[,] rows(int n, Func<int, double[]> tail)
    {
        // Nine rows; each has n joint columns followed by three tail columns.
        var r = new double[9, n + 3];
        for (int i = 0; i < 9; i++)
        {
            // Joint j of row i is 5i + 3j - 20 degrees: for example row 2, joint 1 is 10 + 3 - 20
            // = -7. Joint 0 runs from -20 (row 0) to 20 (row 8) in steps of 5, which is what
            // row_of inverts. For example, row 3 has joint 0 at -5 degrees, read back as -5/180,
            // and (-5 + 20) / 5 gives 3.
            for (int j = 0; j < n; j++) r[i, j] = 5 * i + 3 * j - 20;
            // tail(i) is called once per tail column, so it must return at least three values and
            // should not depend on being called only once.
            for (int k = 0; k < 3; k++) r[i, n + k] = tail(i)[k];
        }
        return r;
    }

    // the row that a load picked, found from the first joint (5 i - 20 degrees)
    static int row_of(float joint0) => (int)Math.Round((joint0 * 180 + 20) / 5);

    /// <summary>
    /// Passes when the Euclidean distance is strictly below the tolerance. The message prints both
    /// vectors, because Vector3 has no readable failure text here.
    /// </summary>
    static void near(Vector3 expected, Vector3 actual, float tolerance) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"{expected.x} {expected.y} {expected.z} vs {actual.x} {actual.y} {actual.z}");

    /// <summary>
    /// Checks the peg reward in both scene generations, first in training mode and then in test
    /// mode, where only reaching the goal pays.
    /// </summary>
    [Fact]
    public void peg_insertion_rewards()
    {
        // The bool argument selects training mode. Each builder returns the agent, the reward
        // function, getters for the effector's position and rotation, and the goal object that the
        // test moves around.
        var generations = new Func<bool, (Agent, Func<float>, Func<Vector3>, Func<float>, GameObject)>[]
        {
            train =>
            {
                var a = Scenes.peg_insertion_agent_(RobotType_.Panda, train);
                var m = a.GetComponent<PegInsertionManager_>();
                return (a, m.computeReward, () => m.robot_controller.get_effector().get_eef_position(),
                        () => m.robot_controller.get_effector().get_eef_rotation(), m.goal_collider);
            },
            train =>
            {
                var a = Scenes.peg_insertion_agent(RobotType.Panda, train);
                var m = a.GetComponent<PegInsertionManager>();
                return (a, m.computeReward, () => m.robot_controller.get_gripper().get_effector_position(),
                        () => m.robot_controller.get_gripper().get_effector_rotation(), m.goal_collider);
            },
        };
        // the axes go back to rest for the other tests
        try
        {
            // Both generations run the same checks with the same expected numbers, so any
            // difference between them in the reward formula fails here.
            foreach (var build in generations)
            {
                EngineHost.Clear();
                // Seed 3 makes the scene's random placements repeat from run to run.
                UnityEngine.Random.InitState(3);
                axes();
                // the arm off its start pose, so that the rotation term is not zero
                Input.SetAxis("Joint1", 0.3f);
                // Built in training mode.
                var (agent, reward, eef, rot, goal) = build(true);
                // Thirty frames with Joint1 held at 0.3 turn the arm far enough that the
                // effector's rotation differs from 180.
                for (int i = 0; i < 30; i++) frame();
                // Puts the goal at distance d from the effector. The offset (0.6d, 0, -0.8d) has
                // length sqrt(0.36 + 0.64)·d = d, so at(0.3) places it exactly 0.3 away.
                void at(float d) => goal.transform.position = eef() + new Vector3(0.6f * d, 0, -0.8f * d);
                // The expected rotation penalty, in radians. For example, a rotation of 170 gives
                // -0.035 · 10 · π/180 ≈ -0.0061.
                float rot_term = -0.035f * Mathf.Abs(rot() - 180) * Mathf.Deg2Rad;
                // Without this, a zero rotation term would let a reward that ignores rotation
                // pass.
                Assert.True(Math.Abs(rot_term) > 1e-3, "rotation term " + rot_term);
                at(0.3f);
                // At 0.3 the distance term is -0.15 · 0.3 = -0.045, plus the rotation term,
                // compared to 4 decimals.
                Assert.Equal(-0.15f * 0.3f + rot_term, reward(), 4);
                at(0.051f);
                // 0.051 is still paid by the linear term.
                Assert.Equal(-0.15f * 0.051f + rot_term, reward(), 4);
                at(0.049f);
                // 0.049 instead pays a flat 0.1 in place of the distance term, so the switch lies
                // between 0.049 and 0.051.
                Assert.Equal(0.1f + rot_term, reward(), 4);

                // Rebuilt in test mode, with the axes back at zero.
                EngineHost.Clear();
                axes();
                (agent, reward, eef, rot, goal) = build(false);
                frame();
                at(0.051f);
                // In test mode, being near the goal but not close enough pays exactly 0.
                Assert.Equal(0f, reward());
                frame();
                // A further frame at that distance gives a reward of 0 and ends no episode.
                Assert.Equal((0f, 0), (agent.LastReward, agent.CompletedEpisodes));
                // the effector moves in the physics step, after the reward of the frame
                at(0.049f);
                // This frame pays 1 and completes the first episode.
                frame();
                Assert.Equal((1f, 1), (agent.LastReward, agent.CompletedEpisodes));
            }
        }
        finally { axes(); }
    }

    /// <summary>
    /// Checks the pick-and-place reward for a stuck object and a free one, the release at the place
    /// zone, and that a resting cube ignores the robot.
    /// </summary>
    [Fact]
    public void pick_and_place_rewards()
    {
        // The named tuple lets the checks below read both generations alike; cup returns the
        // object that receives the suction contact.
        var generations = new Func<bool, (Agent agent, Func<float> reward, Transform pick, Transform place, Func<Vector3> eef,
                                            Func<bool> stuck, Func<object> state, Func<float> rot, Func<GameObject> cup)>[]
        {
            train =>
            {
                var m = Scenes.pick_and_place_agent_(RobotType_.Panda, train).GetComponent<PickAndPlaceManager_>();
                // Looks the effector up on each call, so the getters below always read the current
                // one.
                VacuumEffector e() => (VacuumEffector)m.robot_controller.get_effector();
                // rot() is 0 for this generation, so its expected rewards below carry no rotation
                // term.
                return (m.GetComponent<Agent>(), m.computeReward, m.pick_target, m.place_target, () => e().get_eef_position(),
                        () => e().is_sticking(), () => e().get_vacuum_state(), () => 0f,
                        () => field<GameObject>(typeof(Effector), e(), "effector"));
            },
            train =>
            {
                var m = Scenes.pick_n_place_agent(RobotType.Panda, train).GetComponent<PicknPlaceManager>();
                Gripper g() => m.robot_controller.get_gripper();
                // For this generation the rotation term is -0.15 · |rotation / 180|; for example,
                // a rotation of 90 gives -0.075.
                return (m.GetComponent<Agent>(), m.computeReward, m.pick_zone, m.place_zone, () => g().get_effector_position(),
                        () => g().is_sticking(), () => g().get_gripper_state(),
                        () => -0.15f * Mathf.Abs(g().get_effector_rotation() / 180f),
                        () => field<VacuumController>(typeof(VacuumGripper), g(), "grip_controller").gameObject);
            },
        };
        // the axes go back to rest for the other tests
        try
        {
            // Each generation runs a training pass and a test pass, and each pass rebuilds the
            // scene with the same seed.
            foreach (var build in generations)
            {
                // a contact along the cup's +y, once the robot is built
                void suck(Func<GameObject> cup, Transform pick) => touch(cup(), pick.gameObject, cup().transform.rotation * Vector3.up);

                // training: stuck pays for bringing the object to the place zone, else reaching it
                EngineHost.Clear();
                // The same seed 5 is used again for the test-mode build, so both passes place pick
                // and place alike.
                UnityEngine.Random.InitState(5);
                // With the gripper axis at 1, the heuristic keeps suction on, so the contact sent
                // below sticks on the next frame.
                axes(1);
                var p = build(true);
                // One frame first, so the robot exists and has a pose before the contact is sent.
                frame();
                suck(p.cup, p.pick);
                frame();
                Assert.True(p.stuck());
                // While stuck, the reward is 1.2 / e^d, where d is the distance from the pick
                // object to the place target. A distance of 0 pays 1.2; a distance of 1 pays about
                // 0.441.
                Assert.Equal(1.2f / Mathf.Exp(Vector3.Distance(p.place.position, p.pick.position)) + p.rot(), p.reward(), 4);
                // Gripper axis 0 turns suction off on the next frame.
                axes(0);
                frame();
                Assert.False(p.stuck());
                // Once free, the reward is -0.3 times the effector's distance to the pick object.
                float not_stuck = -0.3f * Vector3.Distance(p.eef(), p.pick.position) + p.rot();
                // Makes sure the effector is far enough away for the free-object formula to be
                // told apart from zero.
                Assert.True(not_stuck < -0.05f);
                Assert.Equal(not_stuck, p.reward(), 4);

                // test: the object at the place zone releases it, then the next step pays 1 and ends
                EngineHost.Clear();
                UnityEngine.Random.InitState(5);
                axes(1);
                p = build(false);
                frame();
                suck(p.cup, p.pick);
                frame();
                // Stuck after the contact, with no reward paid yet in test mode.
                Assert.True(p.stuck() && p.agent.LastReward == 0);
                // 0.16 along x from the object is not yet at the place zone.
                p.place.position = p.pick.position + new Vector3(0.16f, 0, 0);
                Assert.Equal(0f, p.reward());
                // Calling the reward again changes nothing: it stays 0 and the object stays stuck,
                // so computing the reward alone does not release.
                Assert.Equal(0f, p.reward());
                Assert.True(p.stuck());
                // 0.14 above the object counts as at the place zone.
                p.place.position = p.pick.position + new Vector3(0, 0.14f, 0);
                // In this frame the object is released: the reward stays 0, the FixedJoint is
                // removed, the vacuum reports Unstick and no episode has ended.
                frame();
                Assert.Equal(0f, p.agent.LastReward);
                Assert.False(p.stuck() || p.pick.GetComponent<FixedJoint>() != null);
                Assert.Equal(VacuumState.Unstick, p.state());
                Assert.Equal(0, p.agent.CompletedEpisodes);
                frame();
                // Only the frame after the release pays 1 and ends the episode.
                Assert.Equal((1f, 1), (p.agent.LastReward, p.agent.CompletedEpisodes));
            }

            // a cube resting on the table stays there wherever the robot stands
            axes();
            // The same resting-cube check runs for all three manager kinds.
            foreach (var build in new Func<(Transform, Func<GameObject>)>[]
            {
                () => { var m = Scenes.pick_and_place_agent_(RobotType_.Panda, true).GetComponent<PickAndPlaceManager_>();
                        // The root is fetched through a getter, so it is read after the frame has
                        // run.
                        return (m.pick_target, () => m.robot_controller.get_robot.get_root); },
                () => { var m = Scenes.pick_n_place_agent(RobotType.Panda, true).GetComponent<PicknPlaceManager>();
                        return (m.pick_zone, () => field<Robot>(typeof(Controller), m.robot_controller, "robot").root_obj); },
                () => { var m = Scenes.pap_hcp_agent(0, true).GetComponent<PaP_HCP_manager>();
                        return (m.pick_zone, () => field<Robot>(typeof(Controller), m.robot_controller, "robot").root_obj); },
            })
            {
                EngineHost.Clear();
                var (cube, root) = build();
                // A frame before the move, so the scene has settled.
                frame();
                // Moves the whole robot 10 m along z, away from the table.
                root().transform.position = new Vector3(0, 0, 10);
                Vector3 on_table = cube.position;
                frame();
                // Within 0.1 mm after a full physics frame, the cube is neither dragged along by
                // the robot nor moved by the step.
                near(on_table, cube.position, 1e-4f);
            }
        }
        finally { axes(); }
    }

    /// <summary>
    /// Checks the ball-in-basket bounds, the 100-step catch reward, and how a fall is handled in
    /// test and in training.
    /// </summary>
    [Fact]
    public void basket_rules()
    {
        // The last getter checks the ball against a separate basket at the origin, not against the
        // robot's own basket.
        var generations = new Func<bool, (Func<float>, Func<int>, Func<bool>, Action, Transform, Func<Vector3>, Func<bool>)>[]
        {
            train =>
            {
                var m = Scenes.ball_catcher_agent(RobotType_.Panda, train).GetComponent<BallCatcherManager>();
                // Instantiated at the origin with no rotation, so the ball's world position is its
                // offset from this basket.
                var basket = new BasketEffector(GameObject.Instantiate(Resources.Load<GameObject>("BasketEffector"), Vector3.zero, Quaternion.identity));
                return (m.computeReward, m.ball_fall, m.get_should_end_episode, () => m.ThrowBall(false, 0, null), m.ball,
                        () => m.robot_controller.get_effector().get_eef_position(), () => m.check_ball_inside_basket(basket));
            },
            train =>
            {
                var m = Scenes.keep_up_agent(RobotType.Panda, train).GetComponent<KeepUpManager>();
                var basket = new BasketGripper(GameObject.Instantiate(Resources.Load<GameObject>("BasketGripper"), Vector3.zero, Quaternion.identity));
                return (m.computeReward, m.ball_fall, m.get_should_end_episode, () => m.ThrowBall(false, 0, null), m.ball,
                        () => m.robot_controller.get_gripper().get_effector_position(), () => m.check_ball_inside_basket(basket));
            },
        };
        foreach (var build in generations)
        {
            EngineHost.Clear();
            // Seed 11 fixes the scene's random draws.
            UnityEngine.Random.InitState(11);
            axes();
            // Built in test mode.
            var (reward, fall, end, throw_ball, ball, eef, inside_origin_basket) = build(false);
            frame();
            // the bounds, against a basket at the origin so that the offsets are exact
            foreach (var (x, y, z, expected) in new[] { (0.15f, 0.2f, 0f, false), (-0.15f, 0.2f, 0f, false), (0f, 0.2f, 0.15f, false),
                     (0f, 0f, 0f, false), (0f, 0.41f, 0f, false), (0.1499f, 0.4099f, -0.1499f, true), (-0.1499f, 0.0001f, 0.1499f, true) })
            {
                // The cases bracket the bounds. ±0.1499 in x and z passes, while ±0.15 fails;
                // heights 0.0001 and 0.4099 pass, while 0 and 0.41 fail.
                ball.position = new Vector3(x, y, z);
                Assert.True(expected == inside_origin_basket(), $"{x} {y} {z}");
            }

            // test: 1 only on the 100th consecutive step inside the robot's basket
            Vector3 in_basket = eef() + new Vector3(0.05f, 0.2f, -0.05f);
            // Sets the ball and computes one reward with no frame in between, so each call counts
            // as one step.
            float step(Vector3 at) { ball.position = at; return reward(); }
            for (int i = 0; i < 50; i++) Assert.Equal(0f, step(in_basket));
            // One step outside the basket resets the count: the 50 earlier steps plus 99 later
            // ones would otherwise have passed 100.
            Assert.Equal(0f, step(eef() + new Vector3(0, 0.5f, 0)));
            for (int i = 0; i < 99; i++) Assert.Equal(0f, step(in_basket));
            // After 99 consecutive steps the episode is not yet marked to end.
            Assert.False(end());
            // The 100th consecutive step pays 1 and marks the episode to end.
            Assert.Equal((1f, true), (step(in_basket), end()));
            // The step after pays 0 again.
            Assert.Equal(0f, step(in_basket));

            // test: a fall ends the episode without a penalty or a rethrow; a throw clears the end
            throw_ball();
            // A new throw clears the end flag.
            Assert.False(end());
            // Height 0.21 is above the fall line, so it is not a fall.
            ball.position = new Vector3(-2, 0.21f, 0);
            Assert.Equal((0, false), (fall(), end()));
            ball.position = new Vector3(-2, 0.19f, 0);
            // Height 0.19 is a fall: in test mode it returns 0 and marks the end.
            Assert.Equal((0, true), (fall(), end()));
            // In test mode the ball is left where it fell.
            near(new Vector3(-2, 0.19f, 0), ball.position, 1e-6f);

            // training: a fall costs 1 and throws the ball again from the launch point
            EngineHost.Clear();
            (reward, fall, end, throw_ball, ball, eef, inside_origin_basket) = build(true);
            // Rebuilt in training mode, without re-seeding.
            frame();
            ball.position = new Vector3(-2, 0.21f, 0);
            Assert.Equal(0, fall());
            // Above the line, the ball is not moved.
            near(new Vector3(-2, 0.21f, 0), ball.position, 1e-6f);
            ball.position = new Vector3(-2, 0.19f, 0);
            // A velocity is set before the fall, so the check below shows that the rethrow
            // replaces it.
            ball.GetComponent<Rigidbody>().velocity = new Vector3(0, -3, 0);
            // In training, a fall returns -1.
            Assert.Equal(-1, fall());
            // The ball is back at the launch point, given in its local frame.
            near(new Vector3(-5.7f, 4, 0), ball.localPosition, 1e-6f);
            // The new throw's x speed lies between 1.25 and 2.5, toward +x.
            Assert.InRange(ball.GetComponent<Rigidbody>().velocity.x, 1.25f, 2.5f);
            // In training, a fall does not mark the episode to end.
            Assert.False(end());
        }
    }

    // runs frames until the ball passes the target's x and checks where it crossed it
    static void flies_to(Transform ball, Vector3 target)
    {
        // Starts equal to the start position, so the bracket check still works if the loop never
        // runs.
        Vector3 before = ball.position;
        // At most 190 frames; the loop stops on the first frame that puts the ball at or past the
        // target's x.
        for (int i = 0; i < 190 && ball.position.x < target.x; i++)
        {
            // Keeps the position from before the last frame, so the crossing lies between before
            // and after.
            before = ball.position;
            frame();
        }
        Vector3 after = ball.position;
        // Fails if the ball never reached the target's x within the frame budget.
        Assert.True(before.x <= target.x && target.x <= after.x, "the ball did not reach the target's x");
        // between two steps the arc is within g dt^2 / 8 of the chord
        Vector3 crossing = before + (after - before) * ((target.x - before.x) / (after.x - before.x));
        // The crossing is interpolated linearly on x and must be within 1 cm of the target.
        near(target, crossing, 0.01f);
    }

    [Fact]
    public void throw_reaches_its_target()
    {
        EngineHost.Clear();
        // Seed 13; the keep-up scenes below are not re-seeded and continue the same sequence.
        UnityEngine.Random.InitState(13);
        axes();
        // Built in test mode.
        var catcher = Scenes.ball_catcher_agent(RobotType_.Panda, false).GetComponent<BallCatcherManager>();
        frame();
        catcher.ThrowBall(false, 0, null);
        // The throw starts from the launch point (-5.7, 4, 0) in the ball's local frame.
        near(new Vector3(-5.7f, 4, 0), catcher.ball.localPosition, 1e-6f);
        // The catcher's target height is 2.125.
        Assert.Equal(2.125f, catcher.target.position.y, 5);
        flies_to(catcher.ball, catcher.target.position);

        // Load 0 checks a plain throw; load 1 checks a throw after a stored pose is loaded.
        for (int load = 0; load < 2; load++)
        {
            EngineHost.Clear();
            var keep_up = Scenes.keep_up_agent(RobotType.Panda, false).GetComponent<KeepUpManager>();
            frame();
            if (load == 0) keep_up.ThrowBall(false, 0, null);
            else
            {
                // a stored catching pose throws toward the target of its own row: x, height, lateral
                int n = keep_up.robot_controller.get_robot_n_joints();
                // Each row's tail is a target's x, height and lateral offset. Row 0 gives (-2.4,
                // 1.8, -1); row 8 gives (-1.6, 2.2, 0.6).
                var table = rows(n, i => new[] { -2.4 + 0.1 * i, 1.8 + 0.05 * i, -1 + 0.2 * i });
                keep_up.LoadRobotState(table);
                // The row that was loaded is found from the first joint's reading.
                int r = row_of(keep_up.robot_controller.get_joints_position()[0]);
                // The target must match that row's tail to 1e-5.
                near(new Vector3((float)table[r, n], (float)table[r, n + 1], (float)table[r, n + 2]), keep_up.target.position, 1e-5f);
            }
            // In both loads the ball starts at the same launch point.
            near(new Vector3(-5.7f, 4, 0), keep_up.ball.localPosition, 1e-6f);
            flies_to(keep_up.ball, keep_up.target.position);
        }
    }

    /// <summary>
    /// Checks that LoadRobotState reads joints from a row's first n columns and the pick position
    /// from its last three, for three managers.
    /// </summary>
    [Fact]
    public void load_robot_state_row_layout()
    {
        // Each builder returns the load method, a joint reader, the pick transform, and a getter
        // for the gripper or vacuum state.
        var managers = new Func<(Action<double[,]>, Func<float[]>, Transform, Func<object>)>[]
        {
            () =>
            {
                var m = Scenes.pick_n_place_agent(RobotType.Panda, false).GetComponent<PicknPlaceManager>();
                return (m.LoadRobotState, m.robot_controller.get_joints_position, m.pick_zone, () => m.robot_controller.get_gripper().get_gripper_state());
            },
            () =>
            {
                var m = Scenes.pick_and_place_agent_(RobotType_.Panda, false).GetComponent<PickAndPlaceManager_>();
                return (m.LoadRobotState, m.robot_controller.get_joints_position, m.pick_target,
                        () => ((VacuumEffector)m.robot_controller.get_effector()).get_vacuum_state());
            },
            () =>
            {
                var m = Scenes.pap_hcp_agent((int)RobotType.Braccio, false).GetComponent<PaP_HCP_manager>();
                return (m.LoadRobotState, m.robot_controller.get_joints_position, m.pick_zone, () => m.robot_controller.get_gripper().get_gripper_state());
            },
        };
        foreach (var build in managers)
        {
            EngineHost.Clear();
            // Seed 17 fixes the draws, including the row that the load picks.
            UnityEngine.Random.InitState(17);
            axes();
            var (load, joints, pick, vacuum) = build();
            frame();
            // n is taken from the built robot, so the table's width matches its joints.
            int n = joints().Length;
            // The tails are the pick's local x, y and z. Row 0 gives (-2.2, 0.6, -0.4).
            var table = rows(n, i => new[] { -2.2 + 0.05 * i, 0.6 + 0.01 * i, -0.4 + 0.1 * i });
            load(table);
            // Loading a state turns suction on at once, before any frame.
            Assert.Equal(VacuumState.Stick, vacuum());
            // A frame moves the joints to the loaded pose.
            frame();
            float[] state = joints();
            int r = row_of(state[0]);
            // Each joint reads back as its table value in degrees divided by 180, to 4 places. For
            // example, -20 reads as -0.1111.
            for (int j = 0; j < n; j++) Assert.Equal((float)(table[r, j] / 180), state[j], 4);
            // The pick object is moved to the row's tail in its local frame.
            near(new Vector3((float)table[r, n], (float)table[r, n + 1], (float)table[r, n + 2]), pick.localPosition, 1e-5f);
        }
    }

    /// <summary>
    /// Checks that both RandomGaussian methods stay within their range and have the expected mean
    /// and spread.
    /// </summary>
    [Fact]
    public void random_gaussian_bounded_and_centred()
    {
        EngineHost.Clear();
        // Seed 19 makes the 20000 draws repeat from run to run.
        UnityEngine.Random.InitState(19);
        foreach (Func<float, float, float> gaussian in new Func<float, float, float>[] { PegInsertionManager_.RandomGaussian, PegInsertionManager.RandomGaussian })
        {
            var draws = Enumerable.Range(0, 20000).Select(_ => gaussian(2f, 5f)).ToList();
            // Draws must lie within [2, 5], ends included.
            Assert.All(draws, d => Assert.InRange(d, 2f, 5f));
            // The mean must be within 0.02 of the centre, 3.5.
            Assert.InRange(draws.Average(), 3.48, 3.52);
            // not uniform: sigma is a sixth of the range
            double sd = Math.Sqrt(draws.Select(d => (d - 3.5) * (d - 3.5)).Average());
            // Expected about (5 - 2) / 6 = 0.5; a uniform draw over [2, 5] would give about 0.87
            // and fail.
            Assert.InRange(sd, 0.45, 0.55);
        }
    }

    /// <summary>
    /// Checks where the reach target spawns, and how it moves when Act is given zero actions.
    /// </summary>
    [Fact]
    public void reacher_target_bounds()
    {
        EngineHost.Clear();
        axes();
        var m = Scenes.reacher_agent(RobotType_.Panda).GetComponent<ReacherManager>();
        frame();
        // Seeded after the frame, so the spawn draws below start from this seed.
        UnityEngine.Random.InitState(23);
        for (int i = 0; i < 2000; i++)
        {
            m.SpawnReachTarget();
            Vector3 p = m.reach_target.localPosition;
            // Spawn box in local coordinates: x in [-2.5, -1.5], y in [1.5, 2.9], z in [-1.5,
            // 1.5].
            Assert.True(p.x >= -2.5f && p.x <= -1.5f && p.y >= 1.5f && p.y <= 2.9f && p.z >= -1.5f && p.z <= 1.5f, $"{p.x} {p.y} {p.z}");
        }
        // Eight zero actions, so any movement comes from the manager, not from the actions.
        var actions = new ActionBuffers(new float[8]);
        Vector3 last = m.reach_target.localPosition;
        int moves = 0;
        for (int i = 0; i < 5000; i++)
        {
            m.Act(actions);
            Vector3 p = m.reach_target.localPosition;
            // While moving, the target stays in a looser box than the spawn box.
            Assert.True(p.y > 1.3f && p.y < 3.1f && p.x < -1.25f && Mathf.Abs(p.z) <= 2.5f, $"y {p.y} x {p.x} z {p.z}");
            Assert.True(m.radius(p) < 3.1f);
            float step = Vector3.Distance(p, last);
            // Each Act moves the target at most 0.02, with 1e-5 of float slack.
            Assert.True(step < 0.02f + 1e-5f);
            if (step > 0.019f) moves++;
            last = p;
        }
        // More than half of the 5000 calls move the target almost a full 0.02 step.
        Assert.True(moves > 2500, "moves " + moves);
    }

    /// <summary>
    /// The largest allowed link-length offset, indexed by robot type and then by link.
    /// </summary>
    static readonly float[][] offset_limits =
    {
        new[] { .05f, .05f, .05f, .05f, .05f, .03f, .005f },
        new[] { .02f, .03f, .03f, .01f },
        new[] { .07f, .05f, .05f, .05f, .005f },
        new[] { .02f, .03f, .03f, .01f },
        new[] { .07f, .05f, .02f, .05f, .05f, .005f },
    };

    // the limits follow the links that Controller.build_robot swaps for the sub-types
    static readonly Dictionary<(int, int), float[]> swapped_limits = new Dictionary<(int, int), float[]>
    {
        // For these type and sub-type pairs the links are swapped, so their limits move with them.
        // For example, in (2, 1) the small last limit, 0.005, sits at link 3.
        [(2, 1)] = new[] { .07f, .05f, .05f, .005f, .05f },
        [(2, 2)] = new[] { .07f, .05f, .005f, .05f, .05f },
        [(4, 1)] = new[] { .07f, .05f, .05f, .02f, .05f, .005f },
    };

    /// <summary>
    /// Indexed by robot type and then by sub-type; each class's position in its row is its sub-type
    /// number.
    /// </summary>
    static readonly Type[][] robot_classes =
    {
        new[] { typeof(PandaRobot) }, new[] { typeof(UR3Robot) },
        new[] { typeof(BraccioRobot), typeof(BraccioRobotv2), typeof(BraccioRobotv3) },
        new[] { typeof(UR3Robot_7DoF_v1), typeof(UR3Robot_7DoF_v2) },
        new[] { typeof(BraccioRobot_6DoF_v1), typeof(BraccioRobot_6DoF_v2) },
    };

    /// <summary>
    /// Checks the robot that HCPController samples and builds: its class, its link offsets, and
    /// that it is built only once and then destroyed.
    /// </summary>
    [Fact]
    public void hcp_controller_samples_and_builds()
    {
        EngineHost.Clear();
        HCPController hcp = Scenes.hcp_controller();
        // init must run before sampling.
        hcp.init();
        var seen = new HashSet<(int, int)>();
        float total_offset = 0;
        // Forty samples, so each of the five types is passed as test_type eight times.
        for (int k = 0; k < 40; k++)
        {
            int test_type = k % 5;
            hcp.sample_robot(test_type);
            int type = hcp.robot_type, sub = hcp.sub_robot_type;
            // sample_robot never draws the type it is given.
            Assert.NotEqual(test_type, type);
            Assert.InRange(type, 0, 4);
            Assert.InRange(sub, 0, robot_classes[type].Length - 1);
            seen.Add((type, sub));

            // Builds the sampled robot in that type's picking pose.
            hcp.generate_robots(Scenes.picking_init_pose(type));
            var built = field<Robot>(typeof(HCPController), hcp, "current_robot");
            Assert.IsType(robot_classes[type][sub], built);
            // A robot of the same class built with no offsets gives the plain link lengths to
            // compare against.
            float[] plain = ((Robot)Activator.CreateInstance(built.GetType(), GripperType.Vacuum, null)).links_length;
            float[] limits = swapped_limits.TryGetValue((type, sub), out float[] l) ? l : offset_limits[type];
            for (int i = 0; i < plain.Length; i++)
            {
                float offset = built.links_length[i] - plain[i];
                // Each link's offset must be within its limit, with 1e-6 of float slack.
                Assert.True(Math.Abs(offset) <= limits[i] + 1e-6f, $"type {type} sub {sub} link {i} offset {offset} limit {limits[i]}");
                total_offset += Math.Abs(offset);
            }

            // a second build while a robot exists does nothing
            Gripper gripper = hcp.robot_controller.get_gripper();
            // A second build while a robot exists must keep the same robot and the same gripper.
            hcp.generate_robots(Scenes.picking_init_pose(type));
            Assert.Same(built, field<Robot>(typeof(HCPController), hcp, "current_robot"));
            Assert.Same(gripper, hcp.robot_controller.get_gripper());

            GameObject root = built.root_obj;
            hcp.destroy_robot();
            // Tested with == rather than Assert.Null, because the local still holds the reference
            // and the engine's equality reports a destroyed object as null.
            Assert.True(root == null);
            // Destroying the robot also clears the controller's reference, so the next build can
            // go ahead.
            Assert.Null(field<Robot>(typeof(HCPController), hcp, "current_robot"));
        }
        // 1 + 1 + 3 + 2 + 2 = 9 pairs, and all nine must appear in 40 samples.
        Assert.Equal(9, seen.Count);
        // The offsets must add up to more than 0.1, so they are really drawn and not all zero.
        Assert.True(total_offset > 0.1f);
    }

    /// <summary>
    /// Checks which link each drawn offset lands on for every Braccio sub-type, and that the drawn
    /// array itself is left unchanged.
    /// </summary>
    [Fact]
    public void controller_swaps_offsets_per_sub_type()
    {
        // Offsets 0.01, 0.02, … are drawn in link order. The expected column shows where each one
        // lands: for Braccio sub 1, link 3 gets 0.05 and link 4 gets 0.04.
        var cases = new (RobotType type, int sub, float[] plain, float[] expected_offsets)[]
        {
            (RobotType.Braccio, 0, BraccioRobot.BRACCIO_LINK_LENGTH, new[] { .01f, .02f, .03f, .04f, .05f }),
            (RobotType.Braccio, 1, BraccioRobotv2.BRACCIO_V2_LINK_LENGTH, new[] { .01f, .02f, .03f, .05f, .04f }),
            (RobotType.Braccio, 2, BraccioRobotv3.BRACCIO_V3_LINK_LENGTH, new[] { .01f, .02f, .05f, .03f, .04f }),
            (RobotType.Braccio_6, 0, BraccioRobot_6DoF_v1.BRACCIO_6DOF_LINK_LENGTH, new[] { .01f, .02f, .03f, .04f, .05f, .06f }),
            (RobotType.Braccio_6, 1, BraccioRobot_6DoF_v2.BRACCIO_6DOF_V2_LINK_LENGTH, new[] { .01f, .02f, .04f, .03f, .05f, .06f }),
        };
        foreach (var (type, sub, plain, expected) in cases)
        {
            EngineHost.Clear();
            // The controller is set up on an inactive object and only activated afterwards.
            Controller c = Scenes.controller(Scenes.inactive("Controller"), type, GripperType.Vacuum);
            c.gameObject.SetActive(true);
            float[] offsets = Enumerable.Range(1, plain.Length).Select(i => i / 100f).ToArray();
            Robot built = c.build_robot(offsets, sub);
            Assert.IsType(robot_classes[(int)type][sub], built);
            // For example, Braccio v3's link 2 gets 0.05 rather than 0.03, compared to 6 places.
            for (int i = 0; i < plain.Length; i++) Assert.Equal(plain[i] + expected[i], built.links_length[i], 6);
            // the drawn offsets stay as they were, for the next build that draws them
            Assert.Equal(Enumerable.Range(1, plain.Length).Select(i => i / 100f), offsets);
        }
    }

    /// <summary>
    /// Checks that suction holds the cube only for a contact along the cup's axis, and every way
    /// that the hold ends.
    /// </summary>
    [Fact]
    public void vacuum_sticks_only_along_the_cup_axis()
    {
        EngineHost.Clear();
        // turned a quarter about z, so that the cup's +y is the world's -x
        var effector_object = GameObject.Instantiate(Resources.Load<GameObject>("VacuumEffector"), new Vector3(1, 2, 3), Quaternion.Euler(0, 0, 90));
        // The effector wraps the instantiated object.
        var effector = new VacuumEffector(effector_object);
        // The cup is the first child of the object's first child.
        GameObject cup = effector_object.transform.GetChild(0).GetChild(0).gameObject;
        var cube = new GameObject("Cube");
        // No gravity, so the cube stays where it is between frames.
        cube.AddComponent<Rigidbody>().useGravity = false;
        cube.AddComponent<BoxCollider>();
        Vector3 cup_up = cup.transform.rotation * Vector3.up;
        // Confirms the quarter turn before the contact normals below rely on it.
        near(new Vector3(-1, 0, 0), cup_up, 1e-5f);
        // sticking, and the joint that holds the cube
        (bool, bool) held() => (effector.is_sticking(), cube.GetComponent<FixedJoint>() != null);
        frame();
        // A new effector starts in Unstick.
        Assert.Equal(VacuumState.Unstick, effector.get_vacuum_state());

        // A contact along world +y is not along the cup's axis, so even with suction on it does
        // not stick.
        touch(cup, cube, Vector3.up);
        // 1 turns suction on; -1 below turns it off.
        effector.set_vacuum_state(1);
        frame();
        Assert.Equal((false, false), held());

        touch(cup, cube, cup_up);
        frame();
        Assert.Equal((true, true), held());
        // The cube is held by a FixedJoint connected to the cup's ArticulationBody.
        Assert.Same(cup.GetComponent<ArticulationBody>(), cube.GetComponent<FixedJoint>().connectedArticulationBody);

        effector.set_vacuum_state(-1);
        frame();
        // Turning suction off removes the joint on the next frame.
        Assert.Equal((false, false), held());

        // the contact is still there: Stick takes hold again, until the contact ends
        effector.set_vacuum_state(1);
        frame();
        Assert.Equal((true, true), held());
        touch(cup, cube, cup_up, "OnCollisionExit");
        // The exit message releases at once, without waiting for a frame.
        Assert.Equal((false, false), held());
        frame();
        Assert.Equal((false, false), held());

        touch(cup, cube, cup_up);
        frame();
        Assert.Equal((true, true), held());
        // reset_vacuum releases at once and sets the state back to Unstick.
        effector.reset_vacuum();
        Assert.Equal((false, false), held());
        Assert.Equal(VacuumState.Unstick, effector.get_vacuum_state());
        frame();
        Assert.Equal((false, false), held());
    }

    /// <summary>
    /// Checks the order of finger contacts that CollisionManager needs before it reports holding,
    /// and that an exit clears it.
    /// </summary>
    [Fact]
    public void collision_manager_holding()
    {
        EngineHost.Clear();
        // The holding count is read from this component.
        var held = new GameObject("Object").AddComponent<CollisionManager>();
        // turned about y, so that the object's x is the world's -z
        held.transform.rotation = Quaternion.Euler(0, 90, 0);
        // The object's x axis in world terms, (0, 0, -1).
        Vector3 along_x = held.transform.rotation * Vector3.right;
        GameObject finger_a = new GameObject("FingerA"), finger_b = new GameObject("FingerB");
        // Each finger has a collider, because the contact points carry the finger's collider as
        // the other collider.
        finger_a.AddComponent<BoxCollider>();
        finger_b.AddComponent<BoxCollider>();
        // Sends a contact from the given finger at the object's position, with the given normal.
        void stay(GameObject finger, Vector3 normal, string message = "OnCollisionStay") =>
            held.gameObject.SendMessage(message, new Collision(finger, new ContactPoint(held.transform.position, normal, finger.GetComponent<Collider>())));

        stay(finger_a, along_x);
        stay(finger_a, -along_x);
        // Contacts from one finger alone, on both sides, do not count as holding.
        Assert.Equal(0, held.getHolding());
        stay(finger_b, along_x);
        stay(finger_a, -along_x);
        // Still 0 after finger B touches +x and finger A touches -x.
        Assert.Equal(0, held.getHolding());
        stay(finger_b, along_x);
        // One more stay from finger B makes it 1.
        Assert.Equal(1, held.getHolding());

        stay(finger_b, along_x, "OnCollisionExit");
        // An exit from either finger drops it to 0.
        Assert.Equal(0, held.getHolding());
        stay(finger_a, along_x);
        stay(finger_b, along_x);
        // the world's x is the object's z
        stay(finger_b, new Vector3(1, 0, 0));
        stay(finger_a, new Vector3(1, 0, 0));
        stay(finger_a, along_x);
        // Contacts along the world's x fall on the object's z and leave holding at 0.
        Assert.Equal(0, held.getHolding());
        stay(finger_a, along_x);
        // After the further stay from finger A it counts as 1 again.
        Assert.Equal(1, held.getHolding());

        stay(finger_a, along_x, "OnCollisionExit");
        // An exit from finger A also clears it.
        Assert.Equal(0, held.getHolding());
    }

    /// <summary>
    /// Checks the fall flag set by a contact with the plane, and the grab count kept from top and
    /// bottom contacts.
    /// </summary>
    [Fact]
    public void contact_detector_fell_and_grabbed()
    {
        EngineHost.Clear();
        var detector = new GameObject("Cube").AddComponent<ContactDetector>();
        // Each message carries a new object with the given name and no contact points.
        void send(string message, string name) => detector.gameObject.SendMessage(message, new Collision(new GameObject(name)));
        send("OnCollisionEnter", "Table");
        // A contact with "Table" is not a fall.
        Assert.False(detector.fell());
        send("OnCollisionEnter", "Plane");
        // A contact with "Plane" is.
        Assert.True(detector.fell());

        send("OnCollisionStay", "top");
        send("OnCollisionStay", "bottom");
        // A top contact and then one bottom contact are not yet a grab.
        Assert.False(detector.grabbed());
        send("OnCollisionStay", "bottom");
        // A second bottom contact is.
        Assert.True(detector.grabbed());
        send("OnCollisionExit", "top");
        // An exit of the top contact keeps the grab.
        Assert.True(detector.grabbed());
        send("OnCollisionExit", "bottom");
        Assert.False(detector.grabbed());
        // An exit of the bottom contact clears the grab and sets the count back to zero.
        Assert.Equal(0, detector.cnt);
        send("OnCollisionStay", "bottom");
        // After that, one bottom contact is not enough again.
        Assert.False(detector.grabbed());
    }

    /// <summary>
    /// Checks that the trajectory recorder writes rows, closes its file after traj_length rows,
    /// scales joint and grip values, and survives a missing folder.
    /// </summary>
    [Fact]
    public void collect_trajectories_file()
    {
        EngineHost.Clear();
        // Saved so the working directory can be restored in finally, since the recorder opens its
        // file under Assets/trajectories of the working directory.
        string old = Directory.GetCurrentDirectory();
        // A fresh temporary folder, so runs never share files.
        string dir = Path.Combine(Path.GetTempPath(), "rule_tests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Assets", "trajectories"));
        // Saved so the console can be restored even if an assertion throws while it is redirected.
        TextWriter console = Console.Out;
        try
        {
            Directory.SetCurrentDirectory(dir);
            string file = Path.Combine(dir, "Assets", "trajectories", "rows.txt");
            CollectTrajectories recorder(string name, int length)
            {
                var r = new GameObject("Recorder").AddComponent<CollectTrajectories>();
                r.fname = name;
                r.traj_length = length;
                return r;
            }
            // A trajectory length of 3.
            var log = recorder("rows.txt", 3);
            log.init();
            bool closed()
            {
                // An exclusive open succeeds only once no other handle is open, so it tells
                // whether the recorder has closed the file.
                try { using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return true; }
                catch (IOException) { return false; }
            }
            for (int i = 0; i < 3; i++)
            {
                log.i = i;
                log.logTrajectories(new double[] { i, 0.5 });
                // While i is below the length, each row is written and the file stays open.
                Assert.False(closed());
            }
            log.i = 3;
            // With i equal to the length, the file is closed and this row is not written.
            log.logTrajectories(new double[] { 3, 0.5 });
            Assert.True(closed());
            // Each value is followed by a space, and only the rows for i = 0, 1 and 2 are in the
            // file.
            Assert.Equal(new[] { "0 0.5 ", "1 0.5 ", "2 0.5 " }, File.ReadAllLines(file));

            var scaled = recorder("scaled.txt", 5);
            scaled.init();
            // Joint values are divided by 180: 90 gives 0.5 and -45 gives -0.25.
            scaled.log_joints_state(new[] { 90f, -45f });
            // Grip velocities are divided by 7: 14 gives 2 and 3.5 gives 0.5.
            scaled.log_grip_velocity(new[] { 14f, 3.5f });
            // The file is closed before it is read back.
            scaled.closeFile();
            Assert.Equal(new[] { "0.5 -0.25 ", "2 0.5 " }, File.ReadAllLines(Path.Combine(dir, "Assets", "trajectories", "scaled.txt")));

            // no folder: init reports it and goes on
            var output = new StringWriter();
            // The console is captured to read the message that init prints.
            Console.SetOut(output);
            // An init that cannot open its file throws nothing.
            Assert.Null(Record.Exception(() => recorder("no_such_folder/rows.txt", 3).init()));
            Console.SetOut(console);
            Assert.Contains("Exception while opening file", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
            Directory.SetCurrentDirectory(old);
            // The temporary folder and its files are removed after the working directory is
            // restored.
            Directory.Delete(dir, true);
        }
    }
}
