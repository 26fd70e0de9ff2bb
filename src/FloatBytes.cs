using System.Runtime.InteropServices;

/// <summary>
/// Reads a float as its four bytes, Byte1 first in memory (little-endian on the devices), for the
/// GPS packet.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct FloatBytes {
	[FieldOffset(0)]
	public float Float1;
	[FieldOffset(0)]
	public byte Byte1;
	[FieldOffset(1)]
	public byte Byte2;
	[FieldOffset(2)]
	public byte Byte3;
	[FieldOffset(3)]
	public byte Byte4;
}
