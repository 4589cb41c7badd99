/*
 * Base class that turns a subclass's tables into an articulated robot in the scene. build_robot
 * creates an inactive immovable root and lets build_kinematic_chain nest one Joint_ per degree of
 * freedom plus an end link. It then attaches the effector under that end link and only after that
 * activates the root. Joint commands and readings use angles divided by 180, so -1..1 spans -180°
 * to 180°, and only the first reduced-space axis of each joint is used.
 */
using UnityEngine;

public class Robot_ 
{
    protected GameObject[] joints_visuals;
    protected GameObject root;
    protected int num_DoF;


    protected float TOTAL_LENGTH;
    /// <summary>
    /// Common arm length every robot is scaled to; each subclass supplies its own TOTAL_LENGTH.
    /// </summary>
    public const float NORM_LENGTH = 7.0f;

    /// <summary>
    /// Indexed by link, with one more entry than joints_chain; the last entry places the end link.
    /// </summary>
    protected Vector3[] joint_position;
    protected Joint_[] joints_chain;
    protected Quaternion[] joint_anchor_position;

    protected GameObject end_link;
    protected EffectorType eef_type;    
    protected Effector eef;
    protected Vector3 eef_position;
    protected Quaternion eef_rotation;

    public GameObject get_root
    {
        get { return root; }
    }

    public int get_num_DoF
    {
        get { return num_DoF; }
    }

    public Effector get_eef
    {
        get { return eef; }
    }

    public Robot_(EffectorType effector_type)
    {
        eef_type = effector_type;
    }

    protected void build_root()
    {
        root = new GameObject();
        root.transform.position = Vector3.zero;
        root.name = "Root";
        root.AddComponent<ArticulationBody>().immovable = true;
        // Stays inactive until build_robot has attached the chain and effector.
        root.SetActive(false);
    }

    protected virtual void build_end_effector(string folder_name="")
    {
        GameObject effector_object = null;
        // Effectors hang from the end link's first child.
        Transform effector_parent =  end_link.transform.GetChild(0).gameObject.transform;
        Vector3 effector_scale;

        switch (eef_type)
        {
            case EffectorType.Vacuum:                
                effector_object = Resources.Load<GameObject>("VacuumEffector");
                effector_object = GameObject.Instantiate(effector_object,effector_parent);

                // Dividing by the root's scale cancels the factor set in build_kinematic_chain.
                // With root scale 13.69, a local scale of 1 becomes about 0.073, so the root does
                // not enlarge the effector.
                effector_scale = new Vector3(effector_object.transform.localScale.x / root.transform.localScale.x,
                                            effector_object.transform.localScale.y / root.transform.localScale.y,
                                            effector_object.transform.localScale.z / root.transform.localScale.z);

                effector_object.transform.localPosition = eef_position;
                effector_object.transform.localRotation = eef_rotation;
                effector_object.transform.localScale = effector_scale;

                eef = new VacuumEffector(effector_object);                
                break;

            case EffectorType.Basket:                
                effector_object =  Resources.Load<GameObject>("BasketEffector");
                effector_object = GameObject.Instantiate(effector_object,effector_parent);

                effector_scale = new Vector3(effector_object.transform.localScale.x / root.transform.localScale.x,
                                            effector_object.transform.localScale.y / root.transform.localScale.y,
                                            effector_object.transform.localScale.z / root.transform.localScale.z);

                effector_object.transform.localPosition = eef_position;
                effector_object.transform.localRotation = eef_rotation;
                effector_object.transform.localScale = effector_scale;

                eef = new BasketEffector(effector_object);
                
                break;

            case EffectorType.Peg:
                // Only the Peg prefab is looked up inside the subclass folder.
                effector_object = Resources.Load<GameObject>(folder_name+"/PegEffector");
                effector_object = GameObject.Instantiate(effector_object,effector_parent);

                effector_scale = new Vector3(effector_object.transform.localScale.x / root.transform.localScale.x,
                                            effector_object.transform.localScale.y / root.transform.localScale.y,
                                            effector_object.transform.localScale.z / root.transform.localScale.z);

                effector_object.transform.localPosition = eef_position;
                effector_object.transform.localRotation = eef_rotation;
                effector_object.transform.localScale = effector_scale;

                eef = new PegEffector(effector_object);
                break;

            case EffectorType.End:
                effector_object =  Resources.Load<GameObject>("EndEffector");
                effector_object = GameObject.Instantiate(effector_object,effector_parent);

                // No scale correction here, so this effector grows with the robot.
                effector_object.transform.localPosition = eef_position;
                effector_object.transform.localRotation = eef_rotation;
                eef = new EndEffector(effector_object);
                break;
            // Builds nothing here, so eef is not set.
            case EffectorType.Pinch:
                break;
            default:
                Debug.Log(" ********** wrong gripper type **********");
                break;
        }

        
    }

    protected virtual void build_kinematic_chain()
    {
        // parents[i] is the attachment transform of joint i; the end link attaches to the last of
        // them.
        Transform[] parents = new Transform[num_DoF];

        for (int i = 0; i < joints_visuals.Length; i++)
        {
            if (i == 0) //base
            {
                // The base sits at the root's origin, so joint_position[0] is never read.
                joints_chain[0] = new Joint_(joints_visuals[0], Vector3.zero, root.transform, "Base",
                                             joint_anchor_position[i], ArticulationJointType.SphericalJoint);
                parents[i] = joints_chain[0].parent;
            }
            else if (i == joints_visuals.Length - 1) //end effector
            {
                end_link = GameObject.Instantiate(joints_visuals[i], parents[i - 1]);
                end_link.transform.localPosition = joint_position[i] - parents[i - 1].localPosition;
                end_link.name = "EndLink";
            }
            else //other joints
            {                              
                joints_chain[i] = new Joint_(joints_visuals[i], joint_position[i], parents[i - 1],
                                             "Joint_"+i, joint_anchor_position[i], ArticulationJointType.SphericalJoint);
                parents[i] = joints_chain[i].parent;
            }
        }

        // Scaling after the loop resizes every link at once: Panda's 1.14 gives 7 / 1.14 ≈ 6.14.
        root.transform.localScale *=  NORM_LENGTH/TOTAL_LENGTH;                
    }

    public void build_robot()
    {
        build_root();
        build_kinematic_chain();
        // The empty folder reaches build_end_effector only when a subclass does not override it.
        build_end_effector("");
        root.SetActive(true);
    }

    public void set_joints_target_position(float[] targets, float joint_speed)
    {
        int i = 0;
        foreach (Joint_ joint in joints_chain)
        {
            ArticulationDrive drive = joint.articulation_body.xDrive;
            float current_pos = Mathf.Rad2Deg * joint.articulation_body.jointPosition[0];
            // Each call moves the drive target at most joint_speed * deltaTime degrees toward
            // targets[i] * 180. From 0° with target 0.5, speed 30 and deltaTime 0.02, the target
            // is set to 0.6°.
            drive.target = Mathf.MoveTowards(current_pos, targets[i] * 180, joint_speed * Time.deltaTime);
            joint.articulation_body.xDrive = drive;
            i++;
        }
    }

    public void set_joints_target_velocity(float[] targets, float joint_speed)
    {
        int i = 0;
        foreach (Joint_ joint in joints_chain)
        {     
            // A zero command keeps the drive's last target, so the joint holds where it was aimed.
            if (targets[i] != 0)
            {
                ArticulationDrive drive = joint.articulation_body.xDrive;
                float current_pos = Mathf.Rad2Deg * joint.articulation_body.jointPosition[0];

                // Adds a clamped step to the present angle: 0.5 with speed 30 and fixedDeltaTime
                // 0.02 aims 0.3° ahead.
                drive.target = Mathf.Clamp(targets[i], -1, 1) * Time.fixedDeltaTime * joint_speed + current_pos;
                
                joint.articulation_body.xDrive = drive;
            }
            i++;
        }
    }

    public float[] get_joints_velocities()
    {
        int i = 0;
        float[] velocities = new float[num_DoF];

        foreach (Joint_ joint in joints_chain)
        {
            // Raw reduced-space velocity, not divided by 180 as positions are.
            velocities[i] = joint.articulation_body.jointVelocity[0];
            i++;
        }

        return velocities;
    }

    public float[] get_joints_position()
    {
        int i = 0;
        float[] positions = new float[num_DoF];

        foreach (Joint_ joint in joints_chain)
        {
            // Radians to degrees, then divided by 180: π/2 gives 0.5.
            positions[i] = joint.articulation_body.jointPosition[0] * Mathf.Rad2Deg / 180;
            i++;
        }

        return positions;
    }

    public void set_robot_state(float[] joints_state)
    {
        int i = 0;
        foreach (Joint_ joint in joints_chain)
        {
            // Reverse of get_joints_position: 0.5 becomes π/2 radians, written straight to the
            // joint without the drive.
            ArticulationReducedSpace state = new ArticulationReducedSpace(Mathf.Deg2Rad*joints_state[i]*180);
            joint.articulation_body.jointPosition = state;
            i++;
        }
    }

    public Vector3 get_root_position()
    {
        return root.transform.position;
    }


}
