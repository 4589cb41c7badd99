/*
 * Each frame, copies the BioIK solution into desired_angles, converting radians to degrees and
 * dividing by 180. For example, π/2 rad becomes 90 degrees, which becomes 0.5.
 */
using UnityEngine;
using BioIK;
using RosMessageTypes.Geometry;

public class ShadowRobot : MonoBehaviour {

    BioIK.BioIK bioIk;
    public float[] desired_angles;
    void Start()
    {
        bioIk = GetComponent<BioIK.BioIK>();
        desired_angles = new float[bioIk.Solution.Length];
    }
    void Update()
    {
        for (int i = 0; i < desired_angles.Length; i++)
        {
            desired_angles[i] =  (float) (bioIk.Solution[i] * Mathf.Rad2Deg) / 180f;
        }
    }

}
