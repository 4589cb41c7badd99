/*
 * Uses the given object itself as the end effector, with no child lookup, and reports its world
 * position and z angle.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Mathematics;
using UnityEngine.Assertions;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.ConstrainedExecution;
using Unity.Barracuda;
using System.Net.Configuration;

public class EndEffector: Effector {    
    public EndEffector(
        GameObject eef
        ) {
        this.effector = eef;
    }

    public override Vector3 get_eef_position() {     
        return this.effector.transform.position;
    }
    
    /// <summary>
    /// Returns the same z angle as the base class.
    /// </summary>
    public virtual float get_eef_rotation() {
        return this.effector.transform.eulerAngles[2];
    }
}
