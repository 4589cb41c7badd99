/*
 * Unity component that builds one robot arm with the chosen gripper and then drives its joints on
 * every physics step. build_robot, or the inspector menu, must run before the getters and before
 * manual mode is used, because they dereference the robot. Joint targets come from input axes when
 * manual_control is set, or from set_joints_target and set_robot_state. FixedUpdate forwards them
 * as position or velocity goals at joint_speed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Assertions;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;
using Unity.Barracuda;
using System.Net.Configuration;

public class Controller : MonoBehaviour
{
    // -------------------- Control Params --------------------
    [Header("Control Params")]
    public float joint_speed;
    public ControlMode control_mode;
    /// <summary>
    /// Per-joint goals, sized to n_joints by build_robot; set_joints_target swaps in the caller's
    /// array rather than copying it.
    /// </summary>
    private float[] joint_targets;
    private float grip_state;
    public bool manual_control;
    private Gripper gripper;
    
    // -------------------- Robot params --------------------
    [Header("Creation Params")]
    public RobotType robot_type;
    public GripperType gripper_type;
    private Robot robot;
    /// <summary>
    /// Filled once per build_robot call; the getters return these same list objects.
    /// </summary>
    private List<Vector3> relative_joints_positions;
    private List<Vector3> relative_joints_orientations;
    /// <summary>
    /// Creates the robot class for robot_type, with sub_robot_type choosing the variant. For some
    /// variants, entries of a copy of offsets are swapped first; those branches index offsets, so
    /// they need a non-null array with at least five entries for Braccio or four for Braccio_6.
    /// Example for Braccio variant 2 with {a,b,c,d,e}: the first swap gives {a,b,c,e,d} and the
    /// second gives {a,b,e,c,d}.
    /// </summary>
    public Robot build_robot(float[] offsets = null, int sub_robot_type=0) {
        offsets = (float[])offsets?.Clone(); // the swaps below leave the caller's offsets as drawn
        switch(this.robot_type) { 
            case RobotType.Braccio: {  // center of robot at 0y, need bigger links to compansate for that
                if (sub_robot_type == 0) {
                    this.robot = new BraccioRobot(this.gripper_type, offsets);  
                }                
                else if (sub_robot_type == 1){ // flip joint_id-3 and joint_id-4
                    (offsets[3], offsets[4])  = (offsets[4], offsets[3]);
                    this.robot = new BraccioRobotv2(this.gripper_type, offsets);
                }
                else {
                    (offsets[3], offsets[4])  = (offsets[4], offsets[3]);
                    (offsets[3], offsets[2])  = (offsets[2], offsets[3]);
                    this.robot = new BraccioRobotv3(this.gripper_type, offsets);
                }
                                
                break; 
            } 
            case RobotType.Braccio_6: {  // center of robot at 0y, need bigger links to compansate for that
                if (sub_robot_type == 0) {
                    this.robot = new BraccioRobot_6DoF_v1(this.gripper_type, offsets);  
                }                
                else { 
                    (offsets[2], offsets[3])  = (offsets[3], offsets[2]);
                    this.robot = new BraccioRobot_6DoF_v2(this.gripper_type, offsets);
                }
                break; 
            } 
            case RobotType.Panda: { 
                this.robot = new PandaRobot(this.gripper_type, offsets);       
                break; 
            } 
            case RobotType.Ur3: { 
                this.robot = new UR3Robot(this.gripper_type, offsets);       
                break; 
            } 
            case RobotType.Ur3_7: { // center of robot at 0y, need bigger links to compansate for that
                if (sub_robot_type == 0) {
                    this.robot = new UR3Robot_7DoF_v1(this.gripper_type, offsets);  
                }                
                else {
                    this.robot = new UR3Robot_7DoF_v2(this.gripper_type, offsets);
                }
                break; 
            } 
        }   
        // Building creates the scene objects and returns the gripper controller, so the joint
        // count and the relative joint data can only be read after this call.
        this.gripper = this.robot.build_robot();
        // UR3 variants get a 90 degree turn about y at the root. The object is deactivated around
        // the turn so the rotated pose is picked up when the articulation is re-enabled.
        if (this.robot_type == RobotType.Ur3 || this.robot_type == RobotType.Ur3_7) {
            this.robot.root_obj.SetActive(false);
            this.robot.root_obj.transform.Rotate(0f, 90f, 0f);
            this.robot.root_obj.SetActive(true);
        }

        this.joint_targets = new float[this.robot.n_joints];
        
        this.relative_joints_positions = this.robot.get_relative_joints_positions();
        this.relative_joints_orientations = this.robot.get_relative_joints_rotations();        
        
        return this.robot;
    }
    // -------------------- Editor Support --------------------
    [ContextMenu("Create Robot")]
    public void build_robot_from_inspector() {
        // This will instantiate and init the rigid bodies
        switch(this.robot_type) { 
            // The editor path uses null offsets and the first variant of each type, except Ur3_7,
            // which uses the v2 class. It skips the UR3 turn, the target array and the cached
            // joint lists that build_robot sets up.
            case RobotType.Braccio: { 
                this.robot = new BraccioRobot(this.gripper_type, null);    
                break; 
            } 
            case RobotType.Panda: { 
                this.robot = new PandaRobot(this.gripper_type, null);       
                break; 
            } 
            case RobotType.Ur3: { 
                this.robot = new UR3Robot(this.gripper_type, null);       
                break; 
            } 
            case RobotType.Braccio_6: { 
                this.robot = new BraccioRobot_6DoF_v1(this.gripper_type, null);       
                break; 
            } 
            case RobotType.Ur3_7: { 
                this.robot = new UR3Robot_7DoF_v2(this.gripper_type, null);       
                break; 
            } 
        }  
        this.gripper = this.robot.build_robot();
    }

    // -------------------- Control Algorithm --------------------
    void FixedUpdate()
    {
        // Axis "Base" drives joint 0, "Joint1" through "Joint{n-1}" drive the others, and the
        // extra loop index n reads "Gripper". For a 6-joint robot, i runs from 0 to 6, and i = 6
        // goes to the gripper branch.
        if(manual_control) {
            print("debug manual_control");
            print(joint_targets);
            for(int i = 0; i < this.robot.n_joints+1; i++) {
                if (i == 0) { // y axis, rotation in horizontal plane - base
                    this.joint_targets[i] = Input.GetAxis("Base");
                }
                else if (i == this.robot.n_joints) { // gripper
                    this.grip_state = Input.GetAxis("Gripper");
                }
                else { // z axis, rotation in vertical plane
                    this.joint_targets[i] = Input.GetAxis("Joint"+i.ToString());
                }
            }
            this.gripper.set_gripper_state(this.grip_state);        
        }

        // Targets are resent on every step, and control_mode decides whether the robot reads them
        // as positions or as velocities.
        if (this.robot != null && this.joint_targets != null) {
            if(this.control_mode == ControlMode.Position) 
                this.robot.set_joints_target_position(this.joint_targets, this.joint_speed);
            else
                this.robot.set_joints_target_velocity(this.joint_targets, this.joint_speed);
        }
    }

    // -------------------- External Info --------------------
    public void set_joints_target(float[] targets) {
        this.joint_targets = targets;
    }
    /// <summary>
    /// One array serves as both the new robot state and the target, and it is sent straight away as
    /// a position goal. In Velocity mode, later FixedUpdate steps resend the same values as
    /// velocities.
    /// </summary>
    public void set_robot_state(float[] joints_state) {
        set_joints_target(joints_state);
        this.robot.set_robot_state(joints_state);
        this.robot.set_joints_target_position(this.joint_targets, this.joint_speed);
    }
    public float get_arm_range() {
        // A shared Robot constant that is the same for every robot type.
        return Robot.STANDARD_ARM_RANGE;
    }
    public float[] get_joints_position(){
        return this.robot.get_joints_position();
    }
    public float[] get_joints_velocities(){
        return this.robot.get_joints_velocities();
    }
    public Vector3 get_root_position(){
        return this.robot.get_root_position();
    }
    public int get_robot_n_joints(){
        return this.robot.n_joints; 
    }
    public Gripper get_gripper() {
        return this.gripper;
    }
    public List<Vector3> get_relative_joints_positions() {
        return this.relative_joints_positions;
    }
    public List<Vector3> get_relative_joints_rotations() {
        return this.relative_joints_orientations;
    }
}
