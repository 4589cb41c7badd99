/// <summary>
/// Six fixed joint values used as an initial picking pose.
/// </summary>
public static class Braccio_6Data
{
    public readonly static float[] picking_init_pose = new float[] { 0.008f, 0.0217f, -0.008f, 0.3767f, 0.6014f, 0f };
}
