/*
 * Makes a suction gripper stick to objects. A collision counts only when every contact normal
 * points along this object's local +y axis. While vacuum_state is Stick, Update attaches that
 * object with a FixedJoint on it, connected to this ArticulationBody. Switching to Unstick, any
 * collision exit, or reset_vacuum_gripper destroys the joint and clears the state. is_sticking
 * prevents a second joint from being added while one is held.
 */
using UnityEngine;

public class VacuumController : MonoBehaviour
{

    /// <summary>
    /// Other code sets this to Stick or Unstick; Update acts on it each frame.
    /// </summary>
    [HideInInspector] public VacuumState vacuum_state;
    bool colliding = false;
    GameObject collided_object = null;
    FixedJoint suction_joint = null;
    
    bool is_sticking = false;

    void Start()
    {
        vacuum_state = VacuumState.Unstick;
    }

    void Update()
    {
        if (vacuum_state == VacuumState.Stick){ 
            // Needs a recorded suction contact and no current attachment, so at most one joint is
            // added per contact.
            if (colliding && !is_sticking) {           

                ArticulationBody vacuum_ab = GetComponent<ArticulationBody>();
                // The joint lives on the collided object, so removal later looks it up there.
                FixedJoint fj = collided_object.AddComponent<FixedJoint>();
                fj.connectedArticulationBody = vacuum_ab; // link collided object to vacuum
                is_sticking = true;                
            }
        } 
        else {
            if (is_sticking){
                if (collided_object!=null) {
                    Destroy(collided_object.GetComponent<FixedJoint>());
                }
                
                is_sticking = false;
            }
        }
    }

    void OnCollisionEnter(Collision col)
    {
        bool normal_to_suction = true;

        // Ignored while attached, so collisions during a hold do not replace collided_object.
        if (!is_sticking){
            foreach (ContactPoint contact in col.contacts)
            {
                // A contact fails unless its normalized local y rounds to 1, that is y above 0.5,
                // within about 60 degrees of +y.
                if (Mathf.Round(transform.InverseTransformVector(contact.normal).normalized.y) != 1){
                    normal_to_suction = false;
                }
                Debug.DrawRay(contact.point, contact.normal*3, Color.red);
            }
            if (normal_to_suction){
                collided_object = col.gameObject;
                colliding = true;            
            }
        }
        
    }

    /// <summary>
    /// Runs for any collider leaving, not only collided_object, and drops the attachment either
    /// way.
    /// </summary>
    void OnCollisionExit(Collision col){
        
        if (collided_object!=null) {
            Destroy(collided_object.GetComponent<FixedJoint>());
        }
        collided_object = null; 
        colliding = false;   
        is_sticking = false;
    }

    public bool sticking(){
        return is_sticking;
    }

    /// <summary>
    /// Also returns vacuum_state to Unstick, so Update will not reattach until Stick is set again.
    /// </summary>
    public void reset_vacuum_gripper(){

        if (collided_object!=null) {
            Destroy(collided_object.GetComponent<FixedJoint>());
        }
        vacuum_state = VacuumState.Unstick;
        collided_object = null; 
        colliding = false;   
        is_sticking = false;
    }

}
