/*
 * Abstract base for end effector wrappers. Subclasses set the effector object and report its
 * position, while the z rotation in degrees and the articulation velocity are read from that
 * object by default.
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

public abstract class Effector {
    protected GameObject effector;
    public abstract Vector3 get_eef_position();
    public virtual float get_eef_rotation() {
        return this.effector.transform.eulerAngles[2];
    }
    public virtual Vector3 get_eef_velocity() {
        return this.effector.GetComponent<ArticulationBody>().velocity;
    }
}
