/*
 * Decides whether this object is held between the colliders named FingerA and FingerB. While both
 * fingers touch it and the deciding contact normal lies along the object's local x axis, each
 * OnCollisionStay call adds one to cnt. Once cnt reaches tempo_holding (3), holding becomes 1. It
 * stays 1 until either finger leaves, which zeroes both holding and cnt. Callers read the result
 * with getHolding and clear it with init.
 */
using UnityEngine;

public class CollisionManager : MonoBehaviour
{
    bool isTouchingFingerA;
    bool isTouchingFingerB;
    private int holding;
    private int cnt;
    private int tempo_holding = 3;

    public void init()
    {
        cnt = 0;
        holding = 0;
    }

    public int getHolding()
    {
        return holding;
    }

    void OnCollisionStay(Collision col) 
    {
        Debug.Log("colling");
        if (col.gameObject.name == "FingerA")
        {
            isTouchingFingerA = true;
        }

        if (col.gameObject.name == "FingerB")
        {
            isTouchingFingerB = true;
        }

        if (isTouchingFingerB && isTouchingFingerA)
        {
            bool fingers_normals = true;
            foreach (ContactPoint contact in col.contacts) 
            {
                if (contact.otherCollider.name == "FingerA" || contact.otherCollider.name == "FingerB") 
                {
                    // Each finger contact overwrites the flag, so the last finger contact in the
                    // list decides. A normal passes when its normalized local x rounds to ±1,
                    // meaning its magnitude is above 0.5, within about 60 degrees of the x axis.
                    fingers_normals = Mathf.Round(transform.InverseTransformVector(contact.normal).normalized.x) == -1 || Mathf.Round(transform.InverseTransformVector(contact.normal).normalized.x) == 1 ;
                }
                Debug.DrawRay(contact.point, contact.normal, Color.red);
            }
            if (fingers_normals)
            {
                cnt += 1;    
            }
        }
        // Counts qualifying stay callbacks, not seconds: the third one sets holding.
        if (cnt >= tempo_holding)
        {
            holding = 1;
        }
        
    }

    void OnCollisionExit(Collision col)
    {
        if (col.gameObject.name == "FingerA")
        {
            isTouchingFingerA = false;
            holding = 0;
            cnt = 0;
        }

        if (col.gameObject.name == "FingerB")
        {
            isTouchingFingerB = false;
            holding = 0;
            cnt = 0;
        }
    }


}
