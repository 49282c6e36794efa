/*
 * Frames a message as a 4-byte header followed by a body. A packet being built starts writing
 * right after the header and grows its buffer as data is pushed; RewriteHeader has to run last to
 * write the total length and the protocol. A received packet reads both header fields and leaves
 * position at the total length, so GetBodyBytes returns only the body.
 */
using System;
using System.Buffers.Binary;

namespace AsyncNet
{
	// header: 2-byte length of the whole packet, 2-byte protocol (little endian); then the body
	public class Packet
	{
		public const int headerSize = 4;

		public byte[] buffer;
		public int position;
		public short protocol;

		public Packet(byte[] received)
		{
			buffer = received;
			// For a received packet, position holds the total length including the header, for
			// example 14 for a 10-byte body.
			position = BinaryPrimitives.ReadUInt16LittleEndian(buffer);
			protocol = BinaryPrimitives.ReadInt16LittleEndian(buffer.AsSpan(2));
		}

		public Packet(int capacity)
		{
			buffer = new byte[capacity];
			position = headerSize;
		}

		public byte[] GetBodyBytes()
		{
			byte[] body = new byte[position - headerSize];
			Array.Copy(buffer, headerSize, body, 0, body.Length);
			return body;
		}

		public void SetProtocol(short protocol)
		{
			this.protocol = protocol;
		}

		public void Push(byte[] data)
		{
			if (position + data.Length > buffer.Length)
				Array.Resize(ref buffer, position + data.Length);
			Array.Copy(data, 0, buffer, position, data.Length);
			position += data.Length;
		}

		public void RewriteHeader()
		{
			BinaryPrimitives.WriteUInt16LittleEndian(buffer, (ushort)position);
			BinaryPrimitives.WriteInt16LittleEndian(buffer.AsSpan(2), protocol);
		}
	}
}
