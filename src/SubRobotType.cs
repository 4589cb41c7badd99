using UnityEngine;

// Variants of a RobotType, compared with HCPController.sub_robot_type. Values match the sub-types
// of Controller.build_robot: 0 is each type's first variant.
public enum SubRobotType
{
    BRACCIO_1 = 1,
    BRACCIO_2 = 2,
    UR3_7_v2 = 1,
    BRACCIO_6_v2 = 1
}
