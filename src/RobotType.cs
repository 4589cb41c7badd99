using UnityEngine;

// Robots built by Controller from joint visuals. HCPController draws the type as an int, so the
// order is fixed.
public enum RobotType
{
    Panda,
    Ur3,
    Braccio,
    Ur3_7,
    Braccio_6
}
