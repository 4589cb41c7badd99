// Stand-in for the BioIK solver asset: no solver runs here. The component only holds Solution,
// the joint angles in radians, which the host sets as the solver would.
using UnityEngine;

namespace BioIK
{
    public class BioIK : MonoBehaviour
    {
        public double[] Solution = new double[0];
    }
}
