/*
 * Wraps a basket end effector whose body sits four first-child levels below the given object, and
 * reports that body's world position; rotation and velocity come from Effector.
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

public class BasketEffector: Effector {    
    public BasketEffector(
        GameObject effector
        ) {
        this.effector = effector.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject;
    }
    // should be 0,0,0 as conveiner base
    public override Vector3 get_eef_position() {     
        return this.effector.transform.position;
    }
    
}
