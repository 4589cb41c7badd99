/*
 * Kinds of gripper chosen through Controller's gripper_type field and Robot constructors.
 */
using UnityEngine;

public enum GripperType
{
    Pinch,
    Vacuum,
    Basket,
    Peg
}
