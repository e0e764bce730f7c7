/*
 * Static wrappers over the ProtoSharp message reader and writer. They give plain serialization to
 * a byte array or into a stream, a length-prefixed form and deserialization into a new or existing
 * object.
 */
using System;
using System.IO;
using ProtoSharp.Core;
using System.ComponentModel;

namespace TORLAFEN.Protocol {
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class Serializer {
		private static byte[] lenbuf = new byte[4];
		public static byte[] Serialize<T>(T item) {
			return MessageWriter.Write( item );
		}

		public static void Serialize<T>(T item, Stream buffer) {
			// Truncates first so that bytes of an earlier, longer message cannot trail the new
			// one; the stream must support SetLength.
			buffer.SetLength(0);
			MessageWriter.Write( item, buffer );
		}

		public static byte[] SerializeLen<T>(T item) {
			var buf = new MemoryStream(128);
			// Reserves four bytes for the length prefix, which are overwritten below.
			buf.Write( lenbuf, 0, 4 );
			global::ProtoSharp.Core.Serializer.Serialize( new MessageWriter(buf), item );
			buf.Seek( 0, SeekOrigin.Begin );
			// The prefix counts only the body, in BitConverter's machine byte order. A 20-byte
			// body yields a 24-byte array that starts with the bytes of 20.
			buf.Write( BitConverter.GetBytes((int)(buf.Length - 4)), 0, 4 );
			return buf.ToArray();
		}

		public static T Deserialize<T>(byte[] src) where T : class, new() {
			return MessageReader.Read<T>( src );
		}

		public static T Deserialize<T>(byte[] src, int len) where T : class, new() {
			return MessageReader.ReadSegment<T>( src, len );
		}

		public static T Deserialize<T>(byte[] src, T item) {
			return MessageReader.Read( src, item );
		}
	}
}
