/*
 * Writes rows of simulation values as space-separated text to a file under ./Assets/trajectories/.
 * init must run first to open the writer. Each log method then appends one row while the counter i
 * stays below traj_length, and the caller advances i itself. logTrajectories also closes the file
 * once i reaches traj_length.
 */
using System.IO;
using System.Globalization;
using System.Threading;
using UnityEngine;

public class CollectTrajectories : MonoBehaviour
{
    public string fname;
    
    public int traj_length;                     //number of rows to log
    private StreamWriter sw;
    private int i_ = 0;
    public int i { get { return i_; } set { i_ = value; } }

    private static string root_path = "./Assets/trajectories/";

    public void init()
    {
        // Forces '.' as the decimal separator on this thread, so numbers are written the same
        // under any locale.
        CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        ci.NumberFormat.NumberDecimalSeparator = ".";
        Thread.CurrentThread.CurrentCulture = ci;

        try
        {
            // On an IOException sw stays null, and every log call then writes nothing.
            sw = new StreamWriter(root_path+fname);
        }
        catch (IOException e)
        {
            Debug.Log("Exception while opening file : " + e.Message);            
        }
    }

    public void logTrajectories(double[] state)
    {
        if (sw != null && i_ < traj_length)
        {
            foreach (double value in state)
            {
                sw.Write(value);
                sw.Write(" ");
            }
            // Each row ends with a trailing space before the newline.
            sw.WriteLine("");
        }
        Debug.Log(i);
        // Only this method closes the file; the other log methods just stop writing past
        // traj_length.
        if (i_ == traj_length)
            closeFile();
        
    }

    public void log_joints_state(float[] state)
    {
        if (sw != null && i_ < traj_length)
        {
            foreach (float value in state)
            {
                // Turns degrees into the range used elsewhere: 90 becomes 0.5.
                sw.Write(value/180);
                sw.Write(" ");
            }
            sw.WriteLine("");
        }
    }

    public void log_grip_state(float state)
    {
        if (sw != null && i_ < traj_length)
        {            
            sw.Write(state);            
            sw.WriteLine("");
        }
    }

    public void log_grip_velocity(float[] state)
    {
        if (sw != null && i_ < traj_length)
        {            
            foreach (float value in state)
            {
                // Each value is divided by 7, so 3.5 is logged as 0.5.
                sw.Write(value/7);
                sw.Write(" ");
            }
            sw.WriteLine("");
        }
    }

    public void log_joints_velocity(float[] state)
    {
        if (sw != null && i_ < traj_length)
        {
            foreach (float value in state)
            {
                sw.Write(value);
                sw.Write(" ");
            }
            sw.WriteLine("");
        }
    }

    public void log_grip_pos(float[] state)
    {
        if (sw != null && i_ < traj_length)
        {
            foreach (float value in state)
            {
                sw.Write(value);
                sw.Write(" ");
            }
            sw.WriteLine("");
        }
    }

    public void closeFile()
    {
        Debug.Log("closing file");
        try
        {
            if (sw != null)
                sw.Close();
        }
        catch (IOException e)
        {
            Debug.Log("Exception: " + e.Message);
        }
    }

}
