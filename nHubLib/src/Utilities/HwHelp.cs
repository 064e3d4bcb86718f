/*
 * Converts between byte arrays and value types. ByteArrayToStruct and StructToByteArray copy
 * through a temporary unmanaged buffer using the marshaled layout and size. SpanToStruct instead
 * reinterprets the bytes in place with the type's in-memory layout and no marshaling.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace nHubLib.Utilities;

internal static class HwHelp
{
    public static T ByteArrayToStruct<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.NonPublicConstructors)] T>(byte[] data)
        where T : struct
    {
        return ByteArrayToStruct<T>(data, 0);
    }

    public static T ByteArrayToStruct<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.NonPublicConstructors)] T>(byte[] data, int offset)
        where T : struct
    {
        var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        // Marshal.Copy throws if data holds fewer than offset plus Marshal.SizeOf<T>() bytes.
        Marshal.Copy(data, offset, ptr, Marshal.SizeOf<T>());
        var ans = Marshal.PtrToStructure<T>(ptr);
        Marshal.FreeHGlobal(ptr);
        return ans;
    }

    public static T SpanToStruct<T>(ReadOnlySpan<byte> data) where T : struct
    {
        // A span shorter than the size of T casts to an empty span, so indexing it throws;
        // MemoryMarshal.Cast also rejects types that contain references.
        return MemoryMarshal.Cast<byte, T>(data)[0];
    }

    public static byte[] StructToByteArray<T>(T inStruct) where T : struct
    {
        var ans = new byte[Marshal.SizeOf(inStruct)];
        var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(inStruct));
        Marshal.StructureToPtr(inStruct, ptr, true);
        Marshal.Copy(ptr, ans, 0, Marshal.SizeOf(inStruct));
        Marshal.FreeHGlobal(ptr);

        return ans;
    }
}
