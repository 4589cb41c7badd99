using UnityEngine;
using System.Collections.Generic;

// A serial arm built at run time from joint visuals: joints_chain[0] turns the whole arm about the
// vertical axis, the others follow in kinematic_chain order. Joint targets and states are
// angle/180, as in Robot_.
public abstract class Robot
{
    // the arm range that scales the observations: the length that Robot_ scales every arm to
    public const float STANDARD_ARM_RANGE = Robot_.NORM_LENGTH;

    public int n_joints;
    public float[] links_length;
    public GripperType gripper_type;
    public GameObject gripper;
    public GameObject[] kinematic_chain;
    public Joint[] joints_chain;
    public GameObject root_obj;

    // offsets: null, or one value per link added to its length
    protected Robot(int n_joints, float[] links_length, GripperType gripper_type, float[] offsets)
    {
        this.n_joints = n_joints;
        this.gripper_type = gripper_type;
        this.links_length = (float[])links_length.Clone();
        if (offsets != null) {
            for (int i = 0; i < this.links_length.Length; i++) {
                this.links_length[i] += offsets[i];
            }
        }
        this.joints_chain = new Joint[n_joints];
    }

    // for the arms built by Robot.build_robot: the joint visuals of joints 1 .. n_joints-1
    protected Robot(int n_joints, float[] links_length, GripperType gripper_type, float[] offsets, params string[] chain)
        : this(n_joints, links_length, gripper_type, offsets)
    {
        this.kinematic_chain = new GameObject[chain.Length];
        for (int i = 0; i < chain.Length; i++) {
            this.kinematic_chain[i] = Resources.Load<GameObject>(chain[i]);
        }
    }

    protected void build_root()
    {
        this.root_obj = new GameObject();
        this.root_obj.name = "Root";
        this.root_obj.transform.position = Vector3.zero;
        this.root_obj.AddComponent<ArticulationBody>().immovable = true;
        // base joint, rotation about the vertical axis
        this.joints_chain[0] = new Joint(Resources.Load<GameObject>("JointVisual_y"), Vector3.zero, this.root_obj.transform, 0);
    }

    // Stacks joint i at the sum of the lengths of links 0 .. i-1 above the base, with link i drawn
    // from it to the next joint, and puts the gripper at the top. The UR3 arms build their own.
    public virtual Gripper build_robot()
    {
        this.build_root();
        this.rescale_joints(0, 0, 2);
        float height = this.links_length[0];
        for (int i = 1; i < this.n_joints; i++) {
            this.joints_chain[i] = new Joint(this.kinematic_chain[i-1], Vector3.up * height, this.joints_chain[i-1].transform, i);
            this.rescale_joints(i, i, 2);
            height += this.links_length[i];
        }
        return this.build_gripper(Vector3.up * height, Quaternion.identity);
    }

    protected Gripper build_gripper(Vector3 position, Quaternion rotation)
    {
        switch(this.gripper_type) {
            case GripperType.Pinch:
                return new PinchGripper(this.attach_gripper("PinchGripper", position, rotation));
            case GripperType.Vacuum:
                return new VacuumGripper(this.attach_gripper("VacuumGripper", position, rotation));
            case GripperType.Basket:
                return new BasketGripper(this.attach_gripper("BasketGripper", position, rotation));
            case GripperType.Peg:
                return new PegGripper(this.attach_gripper("PegGripper", position, rotation));
            default:
                UnityEngine.Debug.Log("wrong gripper type");
                return null;
        }
    }

    // instantiates the gripper prefab and fixes it to the last joint
    private GameObject attach_gripper(string prefab_name, Vector3 position, Quaternion rotation)
    {
        var prefab = Resources.Load<GameObject>(prefab_name);
        this.gripper = GameObject.Instantiate(prefab, position, prefab.transform.rotation * rotation);
        this.gripper.transform.parent = this.joints_chain[this.n_joints-1].transform;
        return this.gripper;
    }

    // scales the link visual search_depth children below the joint to the length of link len_idx
    protected virtual void rescale_joints(int joint_idx, int len_idx, int search_depth)
    {
        var scaling_transform = this.joints_chain[joint_idx].transform;
        for(int i = 0; i < search_depth; i++) {
            scaling_transform = scaling_transform.GetChild(0);
        }
        scaling_transform.localScale = new Vector3(Joint.LINK_WIDTH, this.links_length[len_idx]/2, Joint.LINK_WIDTH);
        scaling_transform.localPosition = new Vector3(0,this.links_length[len_idx]/2,0);
    }

    public void set_joints_target_position(float[] targets, float speed)
    {
        for (int i = 0; i < this.n_joints; i++) {
            ArticulationBody body = this.joints_chain[i].articulation_body;
            ArticulationDrive drive = body.xDrive;
            float current_pos = Mathf.Rad2Deg * body.jointPosition[0];
            drive.target = Mathf.MoveTowards(current_pos, targets[i] * 180, speed * Time.deltaTime);
            body.xDrive = drive;
        }
    }

    public void set_joints_target_velocity(float[] targets, float speed)
    {
        for (int i = 0; i < this.n_joints; i++) {
            if (targets[i] != 0) {
                ArticulationBody body = this.joints_chain[i].articulation_body;
                ArticulationDrive drive = body.xDrive;
                float current_pos = Mathf.Rad2Deg * body.jointPosition[0];
                drive.target = Mathf.Clamp(targets[i], -1, 1) * Time.fixedDeltaTime * speed + current_pos;
                body.xDrive = drive;
            }
        }
    }

    public void set_robot_state(float[] joints_state)
    {
        for (int i = 0; i < this.n_joints; i++) {
            this.joints_chain[i].articulation_body.jointPosition = new ArticulationReducedSpace(Mathf.Deg2Rad * joints_state[i] * 180);
        }
    }

    public float[] get_joints_position()
    {
        float[] positions = new float[this.n_joints];
        for (int i = 0; i < this.n_joints; i++) {
            positions[i] = this.joints_chain[i].articulation_body.jointPosition[0] * Mathf.Rad2Deg / 180;
        }
        return positions;
    }

    public float[] get_joints_velocities()
    {
        float[] velocities = new float[this.n_joints];
        for (int i = 0; i < this.n_joints; i++) {
            velocities[i] = this.joints_chain[i].articulation_body.jointVelocity[0];
        }
        return velocities;
    }

    public Vector3 get_root_position()
    {
        return this.root_obj.transform.position;
    }

    // position of each joint in the frame of the joint before it (n_joints-1 entries)
    public List<Vector3> get_relative_joints_positions()
    {
        var positions = new List<Vector3>();
        for (int i = 1; i < this.n_joints; i++) {
            Transform prev = this.joints_chain[i-1].transform;
            Transform cur = this.joints_chain[i].transform;
            positions.Add(Quaternion.Inverse(prev.rotation) * (cur.position - prev.position));
        }
        return positions;
    }

    // rotation (Euler degrees) of each joint relative to the joint before it (n_joints-1 entries)
    public List<Vector3> get_relative_joints_rotations()
    {
        var rotations = new List<Vector3>();
        for (int i = 1; i < this.n_joints; i++) {
            Transform prev = this.joints_chain[i-1].transform;
            Transform cur = this.joints_chain[i].transform;
            rotations.Add((Quaternion.Inverse(prev.rotation) * cur.rotation).eulerAngles);
        }
        return rotations;
    }
}
