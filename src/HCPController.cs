/*
 * Builds one robot at a time with randomized link lengths. init registers each robot type's
 * per-link offset limits in a fixed order and seeds Unity's random generator with 27. It then
 * pre-generates, for every type, n_variations_per_type × sub-type-count offset vectors, each drawn
 * uniformly within ± its limit. sample_robot picks a type other than the test type, plus a
 * sub-type. generate_robots draws one offset vector from that sub-type's block, builds the robot
 * through robot_controller and sets its joint state. The call order is init, sample_robot,
 * generate_robots, then destroy_robot before the next build.
 */
using System.Collections.Generic;
using UnityEngine;

public class HCPController : MonoBehaviour
{

    private List<float[]> robot_type_link_length_offsets_val;
    /// <summary>
    /// Each entry is one link's half-range for its random offset, so 2.0F/100 allows offsets in
    /// [-0.02, 0.02].
    /// </summary>
    private static float[] ur3_link_length_offset_limit = {2.0F/100, 3.0F/100, 3.0F/100, 1.0F/100};
    private static float[] ur3_7DoF_link_length_offset_limit = {2.0F/100, 3.0F/100, 3.0F/100, 1.0F/100};
    private static float[] panda_link_length_offset_limit = {5.0F/100, 5.0F/100, 5.0F/100, 5.0F/100, 5.0F/100, 3.0F/100, 0.5F/100};
    private static float[] braccio_link_length_offset_limit = {7.0F/100, 5.0F/100, 5.0F/100, 5.0F/100, 0.5F/100};
    private static float[] braccio_6DoF_link_length_offset_limit = {7.0F/100, 5.0F/100, 2.0F/100, 5.0F/100, 5.0F/100, 0.5F/100};
    private List<float[]> robots_link_length_offset_limit = new List<float[]> {};
    private List<List<float[]> > robots_link_length_offsets_val = new List<List<float[] > > {};
    /// <summary>
    /// Sub-type counts, read by the same index as the limit list. A type with 3 sub-types gets 3 ×
    /// 140 = 420 offset vectors, split into blocks of n_variations_per_type, one block per
    /// sub-type.
    /// </summary>
    private static int[] n_robot_type = {1, 1, 3, 2, 2};
    public int n_variations_per_type = 140;
    public Controller robot_controller;
    public int robot_type;   
    public int sub_robot_type;
    private Robot current_robot;

    public void init() {
        // The Add order fixes the index that robot_type selects. It has to stay in step with
        // n_robot_type and with the RobotType cast in sample_robot.
        robots_link_length_offset_limit.Add(panda_link_length_offset_limit);
        robots_link_length_offset_limit.Add(ur3_link_length_offset_limit);
        robots_link_length_offset_limit.Add(braccio_link_length_offset_limit);
        robots_link_length_offset_limit.Add(ur3_7DoF_link_length_offset_limit);
        robots_link_length_offset_limit.Add(braccio_6DoF_link_length_offset_limit);
        // The fixed seed makes the generated offsets, and the later draws in sample_robot and
        // generate_robots, repeat from run to run.
        Random.InitState(27);
        generate_link_length_offsets();
    }

    private void generate_link_length_offsets()
    {
        int i = 0;
        foreach (float[] robot_link_offset_limit in robots_link_length_offset_limit){

            // A new list per type, so each entry of robots_link_length_offsets_val is a separate
            // object.
            robot_type_link_length_offsets_val = new List<float[]>();

            for (int j = 0; j < n_variations_per_type * n_robot_type[i]; j++) 
            {
                float[] link_length_offset_vals = new float[robot_link_offset_limit.Length];

                int l = 0;
                foreach (float ll_offset in robot_link_offset_limit) {
                    // Float Random.Range includes both ends, so an offset can reach exactly
                    // ±ll_offset.
                    link_length_offset_vals[l] = Random.Range(-ll_offset, ll_offset);
                    l++;
                }
                robot_type_link_length_offsets_val.Add(link_length_offset_vals);
            }

            i++;
            robots_link_length_offsets_val.Add(robot_type_link_length_offsets_val);
        }
    }

    public void sample_robot(int test_type) {
        
        do
        {
            // Redraws until the type differs from test_type. Random.Range with ints excludes 5, so
            // types are 0 to 4.
            robot_type = Random.Range(0,5);
        }while (robot_type == test_type);
        
        sub_robot_type = Random.Range(0, n_robot_type[robot_type]);
        robot_controller.robot_type = (RobotType)robot_type;
    }

    public void generate_robots(float[] picking_init_pose){
        // Does nothing while a robot exists, so destroy_robot must run before another one can be
        // built.
        if (current_robot == null) {
            
            // Picks inside the sub-type's block. With sub_robot_type 1 and 140 variations, the
            // index falls in [140, 280).
            int offset_index = Random.Range(sub_robot_type * n_variations_per_type, n_variations_per_type * (sub_robot_type+1));

            current_robot = robot_controller.build_robot(robots_link_length_offsets_val[robot_type][offset_index], sub_robot_type);
            robot_controller.set_robot_state(picking_init_pose);
        }
    }

    public void generate_prefab_robots(int robot_type){
        if (current_robot == null) {
            // Uses the type passed in directly, builds without link offsets and leaves the joint
            // state unset.
            robot_controller.robot_type = (RobotType)robot_type;
            current_robot = robot_controller.build_robot();
        }
    }

    public void destroy_robot() {
        if (current_robot != null) {
            Destroy(current_robot.root_obj);
            current_robot = null;
        }
    }

}
