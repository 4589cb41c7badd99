/// <summary>
/// Seven fixed joint values for an initial picking pose.
/// </summary>
public static class UR3_7_v1Data
{
    public readonly static float[] picking_init_pose =  new float[] { -0.0445f, -0.1339f, 0.6697f,
                                                       -0.4008f, -0.1101f, -0.105f, -0.06f};
}
