/*
 * A ROS message carrying one array of joint values under the name niryo_moveit/NiryoMoveitJoints.
 * SerializeTo writes that array, and the private constructor behind Deserialize reads it back in
 * the same order, so the two must stay matched. The parameterless constructor starts with six
 * zeros, while the array constructor keeps the caller's array itself rather than a copy.
 */
using System;
using Unity.Robotics.ROSTCPConnector.MessageGeneration;

namespace RosMessageTypes.NiryoMoveit
{
    [Serializable]
    public class NiryoMoveitJointsMsg : Message
    {
        public const string k_RosMessageName = "niryo_moveit/NiryoMoveitJoints";
        public override string RosMessageName => k_RosMessageName;

        public double[] joints;

        public NiryoMoveitJointsMsg()
        {
            this.joints = new double[6];
        }

        public NiryoMoveitJointsMsg(double[] joints)
        {
            this.joints = joints;
        }

        public static NiryoMoveitJointsMsg Deserialize(MessageDeserializer deserializer) => new NiryoMoveitJointsMsg(deserializer);

        private NiryoMoveitJointsMsg(MessageDeserializer deserializer)
        {
            deserializer.Read(out this.joints);
        }

        public override void SerializeTo(MessageSerializer serializer)
        {
            serializer.Write(this.joints);
        }

        public override string ToString()
        {
            return "NiryoMoveitJointsMsg: " +
            "\njoints: " + string.Join(", ", joints);
        }
    }
}
