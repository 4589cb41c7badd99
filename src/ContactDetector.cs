/*
 * Tracks two contact flags for this object. fell_ latches once it hits the collider named Plane
 * and stays set until clear_fell. grabbed_ turns true on the second stay callback against "bottom"
 * and is cleared, along with cnt, when that contact ends.
 */
using UnityEngine;

public class ContactDetector : MonoBehaviour
{

    private bool grabbed_ = false;
    private bool fell_ = false;
    public int cnt = 0;

    public bool grabbed(){
        return grabbed_;
    }

    public bool fell(){
        return fell_;
    }

    public void clear_fell(){
        fell_ = false;
    }

    void OnCollisionEnter(Collision col) 
    {
        if (col.gameObject.name == "Plane") 
        {
            fell_ = true;
        }
    }

    void OnCollisionExit(Collision col) 
    {
        if (col.gameObject.name == "bottom")
        {
            grabbed_ = false;
            cnt = 0;
        }
    }

    void OnCollisionStay(Collision col) 
    {
        if (col.gameObject.name == "bottom"){
            cnt += 1;
            if (cnt >= 2) {grabbed_ = true;}
        }
    }

}
