/*
 * Unity component that creates the chosen robot and drives it every physics step. build_robot or
 * the inspector menu item makes the robot and sizes joint_targets. FixedUpdate then sends
 * joint_targets, filled by set_joints_target or by input axes in manual mode, as position or
 * velocity commands. The other methods pass queries through to the robot.
 */
using UnityEngine;

public class RobotController : MonoBehaviour
{
    public float joint_speed;
    public ControlMode control_mode;

    private float[] joint_targets;
    public bool manual_control = false;

    private Robot_ robot;
    public RobotType_ robot_type;
    public EffectorType effector_type;
    public Robot_ get_robot { get { return robot; } }

    private void switch_robot()
    {
        switch (robot_type)
        {
            case RobotType_.Panda:                
                robot = new Panda(effector_type);
                break;
            case RobotType_.UR10:
                robot = new UR10(effector_type);
                break;
            case RobotType_.Braccio:
                robot = new Braccio(effector_type);
                break;
            default:
                Debug.Log("WRONG ROBOT TYPE");
                break;
        }

        // joint_targets is recreated with one slot per joint, dropping earlier targets.
        joint_targets = new float[robot.get_num_DoF];
    }

    [ContextMenu("Create Robot")]
    public void build_robot_from_inspector()
    {
        switch_robot();
        robot.build_robot();
    }

    public void build_robot(RobotType_ robot_type)
    {        
        this.robot_type = robot_type;
        switch_robot();
        robot.build_robot();
    }

    void FixedUpdate()
    {
        if (manual_control)
        {
            // Index 0 reads the "Base" axis and index i reads the "Joint" + i axis, so those axis
            // names must exist in the input settings.
            for (int i = 0; i < robot.get_num_DoF; i++)
            {
                if (i == 0)
                {
                    joint_targets[i] = Input.GetAxis("Base");
                }
                else
                {
                    joint_targets[i] = Input.GetAxis("Joint" + i);
                }

            }
        }

        if (robot != null && joint_targets!=null)
        {
            // Position mode reads targets as joint angles divided by 180; velocity mode reads them
            // as rates clamped to -1..1.
            if (control_mode == ControlMode.Position)
            {
                robot.set_joints_target_position(joint_targets, joint_speed);
            }
            else
            {
                robot.set_joints_target_velocity(joint_targets, joint_speed);
            }
        }
    }

    public void set_joints_target(float[] targets)
    {
        // Stores the caller's array itself, so later edits to it change what FixedUpdate sends.
        joint_targets = targets;
    }

    public void set_robot_state(float[] joints_state)
    {        
        set_joints_target(joints_state);
        robot.set_robot_state(joints_state);
        // The joints are already at the new angles, so the rate-limited move sets each drive
        // target to exactly that state and the drives hold it.
        robot.set_joints_target_position(joint_targets, joint_speed);
    }

   

    public float get_arm_range()
    {
        // Every robot is scaled so its arm length equals this value.
        return Robot_.NORM_LENGTH;
    }

    public float[] get_joints_position()
    {
        return robot.get_joints_position();
    }

    public float[] get_joints_velocities()
    {
        return robot.get_joints_velocities();
    }

    public Vector3 get_root_position()
    {
        return robot.get_root_position();
    }

    public int get_robot_n_joints()
    {
        return robot.get_num_DoF;
    }

    public Effector get_effector()
    {
        return robot.get_eef;
    }

   
   
}
