/// <summary>
/// Another set of seven joint values for an initial picking pose.
/// </summary>
public static class UR3_7_v2Data
{
    public readonly static float[] picking_init_pose = new float[] { -0.2506f, -0.1894f, 0.1323f,
                                                       0.7273f, -0.0502f, -0.4272f, -0.1395f};
}
