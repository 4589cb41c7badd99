using UnityEngine;

// Position: actions are joint targets. Velocity: actions are joint speeds.
public enum ControlMode
{
    Position,
    Velocity
}
