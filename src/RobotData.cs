/// <summary>
/// Per-robot holder for a table of picking poses and a start pose.
/// </summary>
abstract public class RobotData
{
    public double[,] picking_poses;
    public float[] picking_init_pose;

}
