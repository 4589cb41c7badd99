/*
 * Wraps a peg end effector two first-child levels below the given object. It reports the position
 * of that body's own first child, while rotation and velocity are read from the body itself
 * through Effector.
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

public class PegEffector: Effector {    
    public PegEffector(
        GameObject effector
        ) {
        this.effector = effector.transform.GetChild(0).GetChild(0).gameObject;
    }
    public override Vector3 get_eef_position() {     
        // return peg tip
        return this.effector.transform.GetChild(0).transform.position;
    }
    
}
