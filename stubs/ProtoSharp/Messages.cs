// Stand-in for the ProtoSharp.Core protobuf library: the reader, writer and serializer entry
// points TORLAFEN.Protocol.Serializer calls, over the protobuf-net model of Model.cs.
using System.IO;

namespace ProtoSharp.Core
{
	public class MessageWriter
	{
		public MessageWriter(Stream stream) { Stream = stream; }
		internal Stream Stream { get; private set; }

		public static byte[] Write<T>(T item)
		{
			var buffer = new MemoryStream();
			Write(item, buffer);
			return buffer.ToArray();
		}

		public static void Write<T>(T item, Stream stream)
		{
			Serializer.Serialize(new MessageWriter(stream), item);
		}
	}

	public static class MessageReader
	{
		public static T Read<T>(byte[] src) where T : class, new()
		{
			return Read(src, new T());
		}

		public static T ReadSegment<T>(byte[] src, int len) where T : class, new()
		{
			return (T)Model.For(typeof(T)).Deserialize(new MemoryStream(src, 0, len), new T(), typeof(T));
		}

		public static T Read<T>(byte[] src, T item)
		{
			return (T)Model.For(typeof(T)).Deserialize(new MemoryStream(src), item, typeof(T));
		}
	}

	public static class Serializer
	{
		public static void Serialize<T>(MessageWriter writer, T item)
		{
			Model.For(item.GetType()).Serialize(writer.Stream, item);
		}
	}
}
