/*
 * Kinds of end effector chosen through RobotController's effector_type field.
 */
using UnityEngine;

public enum EffectorType
{
    Vacuum,
    Basket,
    Peg,
    End,
    Pinch
}
