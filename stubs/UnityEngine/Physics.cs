// Stand-in for UnityEngine's physics components: the engine's physics is not rebuilt. The physics
// step (EngineHost.RunFrame) moves each articulation joint straight to its drive target and turns
// or slides its body with it, moves free rigid bodies under gravity, and keeps a body held by a
// FixedJoint on the body it is connected to. Nothing collides by itself; the host hands collisions
// to GameObject.SendMessage.
using System;

namespace UnityEngine
{
    public enum ArticulationJointType { FixedJoint, PrismaticJoint, RevoluteJoint, SphericalJoint }

    public enum ForceMode { VelocityChange }

    public struct ArticulationDrive
    {
        public float target, stiffness, damping;
    }

    public struct ArticulationReducedSpace
    {
        readonly float value;
        public ArticulationReducedSpace(float a) { value = a; }
        public float this[int i] => i == 0 ? value : throw new IndexOutOfRangeException();
    }

    public class ArticulationBody : Component
    {
        public bool immovable;
        public ArticulationJointType jointType;
        public ArticulationDrive xDrive;
        public Quaternion anchorRotation = Quaternion.identity;
        public ArticulationReducedSpace jointPosition;
        public ArticulationReducedSpace jointVelocity;
        public Vector3 velocity;
        Quaternion applied_rotation = Quaternion.identity;
        Vector3 applied_offset = Vector3.zero;
        Vector3 last_position;
        bool has_last_position;

        // Angles in radians for turning joints (drive targets in degrees), metres for sliding ones.
        internal void step_joint(float dt)
        {
            if (jointType == ArticulationJointType.FixedJoint || immovable) return;
            bool turning = jointType != ArticulationJointType.PrismaticJoint;
            float target = turning ? xDrive.target * Mathf.Deg2Rad : xDrive.target;
            jointVelocity = new ArticulationReducedSpace((target - jointPosition[0]) / dt);
            jointPosition = new ArticulationReducedSpace(target);
            Vector3 axis = anchorRotation * Vector3.right;
            if (turning)
            {
                Quaternion rest = transform.localRotation * Quaternion.Inverse(applied_rotation);
                applied_rotation = Quaternion.AngleAxis(target * Mathf.Rad2Deg, axis);
                transform.localRotation = rest * applied_rotation;
            }
            else
            {
                Vector3 rest = transform.localPosition - applied_offset;
                applied_offset = transform.localRotation * axis * target;
                transform.localPosition = rest + applied_offset;
            }
        }

        internal void step_velocity(float dt)
        {
            Vector3 p = transform.position;
            velocity = has_last_position ? (p - last_position) / dt : Vector3.zero;
            last_position = p;
            has_last_position = true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;

        internal void step(float dt)
        {
            FixedJoint joint = GetComponent<FixedJoint>();
            if (joint != null && joint.connectedArticulationBody != null)
            {
                joint.hold(transform);
                velocity = joint.connectedArticulationBody.velocity;
                return;
            }
            Vector3 g = useGravity ? new Vector3(0, -9.81f, 0) : Vector3.zero;
            transform.position = transform.position + velocity * dt + g * (dt * dt / 2);
            velocity += g * dt;
        }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
    }

    public class FixedJoint : Component
    {
        public ArticulationBody connectedArticulationBody;
        Vector3 offset;
        bool has_offset;

        // Keeps the held body where it was, in the connected body's frame.
        internal void hold(Transform held)
        {
            Transform t = connectedArticulationBody.transform;
            if (!has_offset) { offset = t.InverseTransformPoint(held.position); has_offset = true; }
            held.position = t.TransformPoint(offset);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider otherCollider;
        public ContactPoint(Vector3 point, Vector3 normal, Collider otherCollider)
        {
            this.point = point; this.normal = normal; this.otherCollider = otherCollider;
        }
    }

    // Built by the host for the collision messages it hands on.
    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;
        public Collision(GameObject gameObject, params ContactPoint[] contacts)
        {
            this.gameObject = gameObject; this.contacts = contacts;
        }
    }
}
