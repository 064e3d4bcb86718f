/*
 * Declares Kernel32 P/Invoke bindings for opening a device by path, moving the file pointer,
 * reading, writing and sending I/O control codes, plus the storage-query structures. Every import
 * sets SetLastError, so Marshal.GetLastWin32Error gives the failure code right after a failed
 * call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace nHubLib.USBComms;

internal static class SafeNativeMethods
{
	/// <summary>
	/// Values 0, 1 and 2 match the Win32 FILE_BEGIN, FILE_CURRENT and FILE_END origins.
	/// </summary>
	public enum MoveMethod : uint
	{
		Begin = 0,
		Current = 1,
		End = 2
	}

	/// <summary>
	/// Passing zero for lpDistanceToMoveHigh limits the move to the signed 32-bit lDistanceToMove.
	/// </summary>
	[DllImport("Kernel32.dll", SetLastError = true)]
	public static extern uint SetFilePointer
	(
		SafeFileHandle hFile,
		int lDistanceToMove,
		nint lpDistanceToMoveHigh,
		[MarshalAs(UnmanagedType.U4)] MoveMethod dwMoveMethod
	);

	/// <summary>
	/// FileShare and FileMode values coincide with the Win32 flags they are marshaled as; for
	/// example, FileMode.Open is 3, the value of OPEN_EXISTING. securityAttributes is an int, so 0
	/// passes a null pointer.
	/// </summary>
	[DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	public static extern SafeFileHandle CreateFile
	(
		string fileName,
		[MarshalAs(UnmanagedType.U4)] System.IO.FileAccess fileAccess,
		[MarshalAs(UnmanagedType.U4)] System.IO.FileShare fileShare,
		int securityAttributes,
		[MarshalAs(UnmanagedType.U4)] System.IO.FileMode creationDisposition,
		uint flags,
		nint template
	);

	/// <summary>
	/// The buffers are raw pointers, so the caller allocates them, for example with
	/// Marshal.AllocHGlobal, keeps them valid for the whole call and frees them afterwards.
	/// </summary>
	[DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	public static extern bool DeviceIoControl
	(
		SafeFileHandle hDevice,
		uint IoControlCode,
		nint inBuffer,
		int nInBufferSize,
		nint outBuffer,
		int nOutBufferSize,
		out int BytesReturned,
		nint overlapped
	);

	[DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	public static extern bool ReadFile
	(
		SafeFileHandle hDevice,
		byte[] outBuffer,
		int nOutBufferSize,
		out int bytesRead,
		ref NativeOverlapped overlap
	);

	[DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	public static extern bool WriteFile
	(
		SafeFileHandle hDevice,
		byte[] inBuffer,
		int nInBufferSize,
		out int bytesWritten,
		ref NativeOverlapped overlap
	);

	/// <summary>
	/// Counting up from zero puts BusTypeUsb at 7.
	/// </summary>
	private enum STORAGE_BUS_TYPE
	{
		BusTypeUnknown = 0x00,
		BusTypeScsi,
		BusTypeAtapi,
		BusTypeAta,
		BusType1394,
		BusTypeSsa,
		BusTypeFibre,
		BusTypeUsb,
		BusTypeRAID,
		BusTypeiScsi,
		BusTypeSas,
		BusTypeSata,
		BusTypeSd,
		BusTypeMmc,
		BusTypeVirtual,
		BusTypeFileBackedVirtual,
		BusTypeMax,
		BusTypeMaxReserved = 0x7F
	}

	public enum STORAGE_PROPERTY_ID
	{
		StorageDeviceProperty = 0,
		StorageAdapterProperty,
		StorageDeviceIdProperty,
		StorageDeviceUniqueIdProperty,
		StorageDeviceWriteCacheProperty,
		StorageMiniportProperty,
		StorageAccessAlignmentProperty,
		StorageDeviceSeekPenaltyProperty,
		StorageDeviceTrimProperty,
		StorageDeviceWriteAggregationProperty
	}

	public enum STORAGE_QUERY_TYPE
	{
		PropertyStandardQuery = 0,
		PropertyExistsQuery,
		PropertyMaskQuery,
		PropertyQueryMaxDefined
	}

	public struct STORAGE_DEVICE_DESCRIPTOR
	{
		private readonly byte Version;
		private readonly byte Size;
		private readonly byte DeviceType;
		private readonly byte DeviceTypeModifier;

		private readonly uint RemovableMedia;
		private readonly uint CommandQueueing;

		public uint VendorIdOffset;
		public uint ProductIdOffset;
		public uint ProductRevisionOffset;
		public uint SerialNumberOffset;

		private readonly STORAGE_BUS_TYPE BusType;

		private readonly uint RawPropertiesLength;

		/// <summary>
		/// ByValArray with SizeConst 2000 marshals the array inline as exactly 2000 bytes, so
		/// Marshal.PtrToStructure returns 2000 bytes whatever length the device reported.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2000)]
		public byte[] RawDeviceProperties;
	}

	public struct STORAGE_PROPERTY_QUERY
	{
		[MarshalAs(UnmanagedType.U4)] public STORAGE_PROPERTY_ID PropertyId;
		[MarshalAs(UnmanagedType.U4)] public STORAGE_QUERY_TYPE QueryType;
		/// <summary>
		/// The private trailing int adds four bytes, so the query marshals to 12 bytes.
		/// </summary>
		private readonly int extra;
	}
}
