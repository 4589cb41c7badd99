using UnityEngine;

// Robots built by RobotController from per-link prefabs.
public enum RobotType_
{
    Panda,
    UR10,
    Braccio
}
