// Stand-in for the ROS TCP connector's message generation (Message, MessageSerializer,
// MessageDeserializer, MessageRegistry): the connector and a ROS server can't be had here. Values
// are written little-endian, an array after its int32 length; the registry keeps each message
// name's Deserialize function.
using System;
using System.Collections.Generic;
using System.IO;

namespace Unity.Robotics.ROSTCPConnector.MessageGeneration
{
    public abstract class Message
    {
        public abstract string RosMessageName { get; }
        public abstract void SerializeTo(MessageSerializer serializer);
    }

    public class MessageSerializer
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public MessageSerializer() { writer = new BinaryWriter(stream); }

        public void Write(Message message) => message.SerializeTo(this);

        public void Write(double[] values)
        {
            writer.Write(values.Length);
            foreach (double v in values) writer.Write(v);
        }

        public byte[] GetBytes() => stream.ToArray();
    }

    public class MessageDeserializer
    {
        readonly BinaryReader reader;
        public MessageDeserializer(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }

        public void Read(out double[] values)
        {
            values = new double[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = reader.ReadDouble();
        }
    }

    public static class MessageRegistry
    {
        static readonly Dictionary<string, Func<MessageDeserializer, Message>> registry = new Dictionary<string, Func<MessageDeserializer, Message>>();

        public static void Register<T>(string rosMessageName, Func<MessageDeserializer, T> deserialize) where T : Message =>
            registry[rosMessageName] = d => deserialize(d);

        public static Func<MessageDeserializer, Message> GetDeserializeFunction(string rosMessageName) =>
            registry.TryGetValue(rosMessageName, out var f) ? f : null;
    }
}
