using UnityEngine;

// Robots built by Controller from joint visuals. HCPController draws the type as an int, so the
// order is fixed. The agents also use the upper-case spellings; UR3_6 is the 6-DoF Braccio.
public enum RobotType
{
    Panda,
    Ur3,
    Braccio,
    Ur3_7,
    Braccio_6,
    PANDA = Panda,
    UR3 = Ur3,
    UR3_7 = Ur3_7,
    UR3_6 = Braccio_6
}
