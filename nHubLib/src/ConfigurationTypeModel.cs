/*
 * Reads and writes six configuration types in the protobuf wire format for protobuf-net, with
 * explicit field-by-field code. GetSerializer hands every request to one cached
 * ProtoBufGeneratedServices object, which implements ISerializer<T> for each of the six types.
 * SystemConfiguration is the outer message. It reaches the port, Ethernet, NMEA 2000, relay and
 * power-output types through ReadMessage and WriteMessage, passing that same object as the
 * serializer. Reads merge into an existing instance, or a new one, and skip field numbers they do
 * not know. Writers leave out some default-valued fields, so a field absent from the stream keeps
 * whatever value the target instance already holds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using ProtoBuf.Serializers;
using ProtoBuf.Meta;

namespace nHubLib
{
    [Experimental("PBN9001")]
    [ProtoBuf.ProtoSerializable(typeof(SystemConfiguration))]
	[ProtoBuf.ProtoSerializable(typeof(EthernetConfiguration))]
	[ProtoBuf.ProtoSerializable(typeof(Nmea2000Configuration))]
	[ProtoBuf.ProtoSerializable(typeof(nHubLib.Configuration.PortConfiguration))]
	[ProtoBuf.ProtoSerializable(typeof(DigitalOutputConfiguration))]
	[ProtoBuf.ProtoSerializable(typeof(nHubLib.Configuration.PowerOutputConfiguration))]
	[ProtoBuf.ProtoModel]
	public class ConfigurationTypeModel : ProtoBuf.Meta.TypeModel
	{
		/// <summary>
		/// Protected, so outside code reaches the model through Instance or a subclass. Nothing is
		/// set up here, because all reading and writing is delegated to the nested serializer
		/// class.
		/// </summary>
		protected ConfigurationTypeModel() { }

		/// <summary>
		/// Every T is resolved through SerializerCache against ProtoBufGeneratedServices, so a type
		/// is handled here only if that class implements ISerializer&lt;T&gt; for it. A new
		/// configuration type therefore needs both that implementation and a ProtoSerializable
		/// attribute above. The annotation on T asks trimming to keep constructors, fields and
		/// properties, because the serializers touch those members directly. The override is
		/// sealed, so a subclass cannot route types elsewhere.
		/// </summary>
		protected sealed override ProtoBuf.Serializers.ISerializer<T> GetSerializer<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors | DynamicallyAccessedMemberTypes.NonPublicConstructors | DynamicallyAccessedMemberTypes.PublicMethods | DynamicallyAccessedMemberTypes.NonPublicMethods | DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties)] T>()
				=> ProtoBuf.Serializers.SerializerCache.Get<ConfigurationTypeModel.ProtoBufGeneratedServices, T>();

        /// <summary>
        /// One shared model for the process. Neither this class nor the nested serializer holds any
        /// fields, so the same object serves every caller.
        /// </summary>
        public static ConfigurationTypeModel Instance { get; } = new ConfigurationTypeModel();

		/// <summary>
		/// Has no fields, so each method depends only on its arguments. Every ISerializer&lt;T&gt;
		/// member is implemented explicitly, so these members are reached through the interface,
		/// which is how protobuf-net calls them.
		/// </summary>
		sealed class ProtoBufGeneratedServices : ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PortConfiguration>, ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PowerOutputConfiguration>, ProtoBuf.Serializers.ISerializer<DigitalOutputConfiguration>, ProtoBuf.Serializers.ISerializer<EthernetConfiguration>, ProtoBuf.Serializers.ISerializer<Nmea2000Configuration>, ProtoBuf.Serializers.ISerializer<SystemConfiguration>
		{
			/// <summary>
			/// Marks PortConfiguration as a length-delimited message. That is how
			/// SystemConfiguration embeds it in fields 1 to 12 and 30 to 35. The other five
			/// Features properties return the same flags for the same reason.
			/// </summary>
			ProtoBuf.Serializers.SerializerFeatures ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PortConfiguration>.Features
				=> SerializerFeatures.WireTypeString | SerializerFeatures.CategoryMessage;

			/// <summary>
			/// Merges the stream into value. A null value is replaced by a fresh PortConfiguration;
			/// otherwise only the fields present overwrite properties and the rest are left
			/// untouched. If a field number appears twice, the later occurrence wins.
			/// </summary>
			nHubLib.Configuration.PortConfiguration ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PortConfiguration>.Read(ref ProtoBuf.ProtoReader.State state, nHubLib.Configuration.PortConfiguration value)
			{
				if (value is null) value = new nHubLib.Configuration.PortConfiguration();
				int field;
				// ReadFieldHeader returns 0 at the end of the message, and that return ends the
				// loop.
				while ((field = state.ReadFieldHeader()) > 0)
				{
					switch (field)
					{
					case 1: value.BaudRate = state.ReadInt32(); break;
					case 2:
						var _ExcludeFilter = state.ReadString();
						// A null from ReadString is not assigned, so an existing ExcludeFilter
						// survives. Every string field read in this class uses the same guard.
						if (_ExcludeFilter is not null) value.ExcludeFilter = _ExcludeFilter;
						break;
					case 3:
						var _IncludeFilter = state.ReadString();
						if (_IncludeFilter is not null) value.IncludeFilter = _IncludeFilter;
						break;
					case 4: value.OutputMask = state.ReadUInt32(); break;
					case 5:
						var _Label = state.ReadString();
						if (_Label is not null) value.Label = _Label;
						break;
					// The raw int is cast to PortIndex with no check that it names a defined
					// member, so any number in the stream is accepted as is.
					case 6: value.BackupForInput = (nHubLib.PortIndex)state.ReadInt32(); break;
					case 7: value.ActivityTimeoutMilliseconds = state.ReadInt32(); break;
					case 8:
						var _PrinterOutputFormat = state.ReadString();
						if (_PrinterOutputFormat is not null) value.PrinterOutputFormat = _PrinterOutputFormat;
						break;
					case 9: value.PrinterTriggerInput = state.ReadInt32(); break;
					case 10: value.PrinterEnableInput = state.ReadInt32(); break;
					case 11: value.PrinterAutoPrintIntervalSeconds = state.ReadInt32(); break;
					// Unknown or unused numbers are skipped rather than rejected, so a payload
					// carrying extra fields still loads and loses only those fields.
					default: state.SkipField(); break;
					}
				}
				return value;
			}

			void ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PortConfiguration>.Write(ref ProtoBuf.ProtoWriter.State state, nHubLib.Configuration.PortConfiguration value)
			{
				// Throws when value's runtime type is derived from PortConfiguration, since this
				// writer only knows the base type's fields.
				global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype<nHubLib.Configuration.PortConfiguration>(value);
				{
					// A zero BaudRate is not written. Reading it back therefore leaves whatever
					// BaudRate the target instance already has, rather than forcing 0.
					var val = value.BaudRate;
					if (val != default(int))
					{
						state.WriteInt32Varint(1, val);
					}
				}
				state.WriteString(2, value.ExcludeFilter);
				state.WriteString(3, value.IncludeFilter);
				{
					var val = value.OutputMask;
					// Here the value left out is uint.MaxValue (all 32 bits set), not 0. A mask of
					// 0 is written as field 4 with value 0 and round-trips exactly. A mask of
					// 0xFFFFFFFF is omitted, and on read it depends on the target's existing mask.
					// A mask such as 0x05 goes out as a one-byte varint.
					if (val != uint.MaxValue)
					{
						state.WriteFieldHeader(4, global::ProtoBuf.WireType.Varint);
						state.WriteUInt32(val);
					}
				}
				state.WriteString(5, value.Label);
				{
					var val = value.BackupForInput;
					// PortIndex.Invalid is the value left out; every other member is written after
					// a cast to int.
					if (val != nHubLib.PortIndex.Invalid)
					{
						state.WriteInt32Varint(6, (int)val);
					}
				}
				// The timeout is written even when 0, since a missing field 7 reads back as
				// the constructor's 3000.
				state.WriteInt32Varint(7, value.ActivityTimeoutMilliseconds);
				state.WriteString(8, value.PrinterOutputFormat);
				{
					// Zero trigger, enable and interval values are left out, as BaudRate is. A
					// stored 0 therefore reads back as the target instance's existing value.
					var val = value.PrinterTriggerInput;
					if (val != default(int))
					{
						state.WriteInt32Varint(9, val);
					}
				}
				{
					var val = value.PrinterEnableInput;
					if (val != default(int))
					{
						state.WriteInt32Varint(10, val);
					}
				}
				{
					var val = value.PrinterAutoPrintIntervalSeconds;
					if (val != default(int))
					{
						state.WriteInt32Varint(11, val);
					}
				}
			}

			ProtoBuf.Serializers.SerializerFeatures ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PowerOutputConfiguration>.Features
				=> SerializerFeatures.WireTypeString | SerializerFeatures.CategoryMessage;

			/// <summary>
			/// Handles only field numbers 1, 2 and 5; numbers 3 and 4 fall to SkipField like any
			/// unknown number. CurrentLimitTenths is copied as the raw integer, with no scaling in
			/// either direction.
			/// </summary>
			nHubLib.Configuration.PowerOutputConfiguration ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PowerOutputConfiguration>.Read(ref ProtoBuf.ProtoReader.State state, nHubLib.Configuration.PowerOutputConfiguration value)
			{
				if (value is null) value = new nHubLib.Configuration.PowerOutputConfiguration();
				int field;
				while ((field = state.ReadFieldHeader()) > 0)
				{
					switch (field)
					{
					case 1: value.DefaultOn = state.ReadBoolean(); break;
					case 2: value.CurrentLimitTenths = state.ReadInt32(); break;
					case 5: var _Label = state.ReadString(); if (_Label is not null) value.Label = _Label; break;
					default: state.SkipField(); break;
					}
				}
				return value;
			}

			/// <summary>
			/// A false DefaultOn and a zero CurrentLimitTenths are not written, so both read back
			/// as the target instance's existing values. Label is always passed to WriteString.
			/// </summary>
			void ProtoBuf.Serializers.ISerializer<nHubLib.Configuration.PowerOutputConfiguration>.Write(ref ProtoBuf.ProtoWriter.State state, nHubLib.Configuration.PowerOutputConfiguration value)
			{
				global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype<nHubLib.Configuration.PowerOutputConfiguration>(value);
				{
					var val = value.DefaultOn;
					if (val != default(bool))
					{
						state.WriteFieldHeader(1, global::ProtoBuf.WireType.Varint);
						state.WriteBoolean(val);
					}
				}
				{
					var val = value.CurrentLimitTenths;
					if (val != default(int))
					{
						state.WriteInt32Varint(2, val);
					}
				}
				state.WriteString(5, value.Label);
			}

			ProtoBuf.Serializers.SerializerFeatures ProtoBuf.Serializers.ISerializer<DigitalOutputConfiguration>.Features
				=> SerializerFeatures.WireTypeString | SerializerFeatures.CategoryMessage;

			/// <summary>
			/// Uses PortConfiguration's numbers 2 to 5 and 7 but has no 1, 6 or 8 onward. A
			/// PortConfiguration payload read as this type would have those fields skipped, and its
			/// field 4 would land in SourceMask.
			/// </summary>
			DigitalOutputConfiguration ProtoBuf.Serializers.ISerializer<DigitalOutputConfiguration>.Read(ref ProtoBuf.ProtoReader.State state, DigitalOutputConfiguration value)
			{
				if (value is null) value = new DigitalOutputConfiguration();
				int field;
				while ((field = state.ReadFieldHeader()) > 0)
				{
					switch (field)
					{
					case 2:
						var _ExcludeFilter = state.ReadString();
						if (_ExcludeFilter is not null) value.ExcludeFilter = _ExcludeFilter;
						break;
					case 3:
						var _IncludeFilter = state.ReadString();
						if (_IncludeFilter is not null) value.IncludeFilter = _IncludeFilter;
						break;
					case 4: value.SourceMask = state.ReadUInt32(); break;
					case 5:
						var _Label = state.ReadString();
						if (_Label is not null) value.Label = _Label;
						break;
					case 7: value.ActivityTimeoutMilliseconds = state.ReadInt32(); break;
					default: state.SkipField(); break;
					}
				}
				return value;
			}

			void ProtoBuf.Serializers.ISerializer<DigitalOutputConfiguration>.Write(ref ProtoBuf.ProtoWriter.State state, DigitalOutputConfiguration value)
			{
				global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype<DigitalOutputConfiguration>(value);
				state.WriteString(2, value.ExcludeFilter);
				state.WriteString(3, value.IncludeFilter);
				{
					// Unlike PortConfiguration's OutputMask, the value left out here is 0. A
					// SourceMask of uint.MaxValue is written as a five-byte varint, and a 0 reads
					// back as the target's existing mask.
					var val = value.SourceMask;
					if (val != default(uint))
					{
						state.WriteFieldHeader(4, global::ProtoBuf.WireType.Varint);
						state.WriteUInt32(val);
					}
				}
				state.WriteString(5, value.Label);
				// The timeout is written even when 0, since a missing field 7 reads back as
				// the constructor's 3000.
				state.WriteInt32Varint(7, value.ActivityTimeoutMilliseconds);
			}

			ProtoBuf.Serializers.SerializerFeatures ProtoBuf.Serializers.ISerializer<EthernetConfiguration>.Features
				=> SerializerFeatures.WireTypeString | SerializerFeatures.CategoryMessage;

			/// <summary>
			/// Shares numbers 2 to 7 with PortConfiguration, skips 8 and 9, and adds the network
			/// fields from 10 to 21.
			/// </summary>
			EthernetConfiguration ProtoBuf.Serializers.ISerializer<EthernetConfiguration>.Read(ref ProtoBuf.ProtoReader.State state, EthernetConfiguration value)
			{
				if (value is null) value = new EthernetConfiguration();
				int field;
				while ((field = state.ReadFieldHeader()) > 0)
				{
					switch (field)
					{
					case 2:
						var _ExcludeFilter = state.ReadString();
						if (_ExcludeFilter is not null) value.ExcludeFilter = _ExcludeFilter;
						break;
					case 3:
						var _IncludeFilter = state.ReadString();
						if (_IncludeFilter is not null) value.IncludeFilter = _IncludeFilter;
						break;
					case 4: value.OutputMask = state.ReadUInt32(); break;
					case 5:
						var _Label = state.ReadString();
						if (_Label is not null) value.Label = _Label;
						break;
					case 6: value.BackupForInput = (nHubLib.PortIndex)state.ReadInt32(); break;
					case 7: value.ActivityTimeoutMilliseconds = state.ReadInt32(); break;
					// Addresses and masks are read as plain 32-bit unsigned varints; no byte-order
					// or text conversion happens here.
					case 10: value.IpAddress = state.ReadUInt32(); break;
					case 11: value.NetworkMask = state.ReadUInt32(); break;
					case 12: value.Gateway = state.ReadUInt32(); break;
					case 13: value.UdpListeningPort = state.ReadInt32(); break;
					case 14: value.TcpListeningPort = state.ReadInt32(); break;
					case 15: value.TcpClientPort = state.ReadInt32(); break;
					case 16: value.TcpClientIpAddress = state.ReadUInt32(); break;
					case 17: value.Transmit450 = state.ReadBoolean(); break;
					case 18: value.UdpRemoteIpAddress = state.ReadUInt32(); break;
					case 19: value.N2KUdpDestinationPort = state.ReadInt32(); break;
					case 20: value.PingTargetIpAddress = state.ReadUInt32(); break;
					case 21: value.N2KUdpListenPort = state.ReadInt32(); break;
					default: state.SkipField(); break;
					}
				}
				return value;
			}

			/// <summary>
			/// Unlike the other writers, this one writes every scalar with no default check. A read
			/// therefore always overwrites the target's values for these fields, zero included. For
			/// example, an OutputMask of 0xFFFFFFFF, which the port writer leaves out, is written
			/// here as a five-byte varint.
			/// </summary>
			void ProtoBuf.Serializers.ISerializer<EthernetConfiguration>.Write(ref ProtoBuf.ProtoWriter.State state, EthernetConfiguration value)
			{
				global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype<EthernetConfiguration>(value);
				state.WriteString(2, value.ExcludeFilter);
				state.WriteString(3, value.IncludeFilter);
				state.WriteFieldHeader(4, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.OutputMask);
				state.WriteString(5, value.Label);
				// Written even when it is PortIndex.Invalid, which the port writer skips.
				state.WriteInt32Varint(6, (int)value.BackupForInput);
				state.WriteInt32Varint(7, value.ActivityTimeoutMilliseconds);
				state.WriteFieldHeader(10, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.IpAddress);
				state.WriteFieldHeader(11, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.NetworkMask);
				state.WriteFieldHeader(12, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.Gateway);
				state.WriteInt32Varint(13, value.UdpListeningPort);
				state.WriteInt32Varint(14, value.TcpListeningPort);
				state.WriteInt32Varint(15, value.TcpClientPort);
				state.WriteFieldHeader(16, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.TcpClientIpAddress);
				state.WriteFieldHeader(17, global::ProtoBuf.WireType.Varint);
				state.WriteBoolean(value.Transmit450);
				state.WriteFieldHeader(18, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.UdpRemoteIpAddress);
				state.WriteInt32Varint(19, value.N2KUdpDestinationPort);
				state.WriteFieldHeader(20, global::ProtoBuf.WireType.Varint);
				state.WriteUInt32(value.PingTargetIpAddress);
				state.WriteInt32Varint(21, value.N2KUdpListenPort);
			}

			ProtoBuf.Serializers.SerializerFeatures ProtoBuf.Serializers.ISerializer<Nmea2000Configuration>.Features
				=> SerializerFeatures.WireTypeString | SerializerFeatures.CategoryMessage;

			/// <summary>
			/// List fields are read into the lists the instance already holds, when there are any,
			/// and each result is assigned back only when non-null.
			/// </summary>
			Nmea2000Configuration ProtoBuf.Serializers.ISerializer<Nmea2000Configuration>.Read(ref ProtoBuf.ProtoReader.State state, Nmea2000Configuration value)
			{
				if (value is null) value = new Nmea2000Configuration();
				int field;
				while ((field = state.ReadFieldHeader()) > 0)
				{
					switch (field)
					{
					case 2:
						// Without OptionClearCollection, ReadRepeated adds incoming numbers after
						// any already in the list. For example, a list holding 3 items that reads
						// 2 more ends with 5. Fields 3 to 5 below behave the same way.
						var _RxExcludeFilter = value.RxExcludeFilter;
						_RxExcludeFilter = ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().ReadRepeated(ref state, SerializerFeatures.WireTypeVarint, _RxExcludeFilter, null);
						if (_RxExcludeFilter is not null) value.RxExcludeFilter = _RxExcludeFilter;
						break;
					case 3:
						var _RxIncludeFilter = value.RxIncludeFilter;
						_RxIncludeFilter = ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().ReadRepeated(ref state, SerializerFeatures.WireTypeVarint, _RxIncludeFilter, null);
						if (_RxIncludeFilter is not null) value.RxIncludeFilter = _RxIncludeFilter;
						break;
					case 4:
						var _TxExcludeFilter = value.TxExcludeFilter;
						_TxExcludeFilter = ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().ReadRepeated(ref state, SerializerFeatures.WireTypeVarint, _TxExcludeFilter, null);
						if (_TxExcludeFilter is not null) value.TxExcludeFilter = _TxExcludeFilter;
						break;
					case 5:
						var _TxIncludeFilter = value.TxIncludeFilter;
						_TxIncludeFilter = ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().ReadRepeated(ref state, SerializerFeatures.WireTypeVarint, _TxIncludeFilter, null);
						if (_TxIncludeFilter is not null) value.TxIncludeFilter = _TxIncludeFilter;
						break;
					case 6: value.OutputMask = state.ReadUInt32(); break;
					case 7:
						var _Label = state.ReadString();
						if (_Label is not null) value.Label = _Label;
						break;
					case 8: value.DeviceInstance = state.ReadInt32(); break;
					case 9: value.RequestAddress = state.ReadBoolean(); break;
					case 10:
						// OptionClearCollection makes ReadRepeated empty an existing KnownDevices
						// list first, so the stream replaces the list instead of extending it.
						// DeviceLabels below is read the same way.
						var _KnownDevices = value.KnownDevices;
						_KnownDevices = ProtoBuf.Serializers.RepeatedSerializer.CreateList<ulong>().ReadRepeated(ref state, SerializerFeatures.WireTypeVarint | SerializerFeatures.OptionClearCollection, _KnownDevices, null);
						if (_KnownDevices is not null) value.KnownDevices = _KnownDevices;
						break;
					case 11:
						var _DeviceLabels = value.DeviceLabels;
						_DeviceLabels = ProtoBuf.Serializers.RepeatedSerializer.CreateList<string>().ReadRepeated(ref state, SerializerFeatures.WireTypeString | SerializerFeatures.OptionClearCollection, _DeviceLabels, null);
						if (_DeviceLabels is not null) value.DeviceLabels = _DeviceLabels;
						break;
					default: state.SkipField(); break;
					}
				}
				return value;
			}

			/// <summary>
			/// Null lists are left out entirely. Each non-null list is handed to RepeatedSerializer
			/// with the same features the reader uses, including OptionClearCollection for fields
			/// 10 and 11. A zero OutputMask, a zero DeviceInstance and a false RequestAddress are
			/// left out, as in the other writers.
			/// </summary>
			void ProtoBuf.Serializers.ISerializer<Nmea2000Configuration>.Write(ref ProtoBuf.ProtoWriter.State state, Nmea2000Configuration value)
			{
				global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype<Nmea2000Configuration>(value);
				{
					var val = value.RxExcludeFilter;
					if (val is not null) ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().WriteRepeated(ref state, 2, SerializerFeatures.WireTypeVarint, val, null);
				}
				{
					var val = value.RxIncludeFilter;
					if (val is not null) ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().WriteRepeated(ref state, 3, SerializerFeatures.WireTypeVarint, val, null);
				}
				{
					var val = value.TxExcludeFilter;
					if (val is not null) ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().WriteRepeated(ref state, 4, SerializerFeatures.WireTypeVarint, val, null);
				}
				{
					var val = value.TxIncludeFilter;
					if (val is not null) ProtoBuf.Serializers.RepeatedSerializer.CreateList<int>().WriteRepeated(ref state, 5, SerializerFeatures.WireTypeVarint, val, null);
				}
				{
					var val = value.OutputMask;
					if (val != default(uint))
					{
						state.WriteFieldHeader(6, global::ProtoBuf.WireType.Varint);
						state.WriteUInt32(val);
					}
				}
				state.WriteString(7, value.Label);
				{
					var val = value.DeviceInstance;
					if (val != default(int))
					{
						state.WriteInt32Varint(8, val);
					}
				}
				{
					var val = value.RequestAddress;
					if (val != default(bool))
					{
						state.WriteFieldHeader(9, global::ProtoBuf.WireType.Varint);
						state.WriteBoolean(val);
					}
				}
				{
					var val = value.KnownDevices;
					if (val is not null) ProtoBuf.Serializers.RepeatedSerializer.CreateList<ulong>().WriteRepeated(ref state, 10, SerializerFeatures.WireTypeVarint | SerializerFeatures.OptionClearCollection, val, null);
				}
				{
					var val = value.DeviceLabels;
					if (val is not null) ProtoBuf.Serializers.RepeatedSerializer.CreateList<string>().WriteRepeated(ref state, 11, SerializerFeatures.WireTypeString | SerializerFeatures.OptionClearCollection, val, null);
				}
			}

			ProtoBuf.Serializers.SerializerFeatures ProtoBuf.Serializers.ISerializer<SystemConfiguration>.Features
				=> SerializerFeatures.WireTypeString | SerializerFeatures.CategoryMessage;

			/// <summary>
			/// Each nested message is merged into the object its property already holds, if any, by
			/// passing that object to ReadMessage with this as the serializer. ReadMessage calls
			/// back into the matching Read above, which creates a new object only when the property
			/// was null. Numbers between the listed ones, such as 13 to 15 and 21 to 24, are
			/// skipped.
			/// </summary>
			SystemConfiguration ProtoBuf.Serializers.ISerializer<SystemConfiguration>.Read(ref ProtoBuf.ProtoReader.State state, SystemConfiguration value)
			{
				if (value is null) value = new SystemConfiguration();
				int field;
				while ((field = state.ReadFieldHeader()) > 0)
				{
					switch (field)
					{
					case 1:
						var _Input1 = value.Input1;
						_Input1 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Input1, this);
						if (_Input1 is not null) value.Input1 = _Input1;
						break;
					case 2:
						var _Input2 = value.Input2;
						_Input2 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Input2, this);
						if (_Input2 is not null) value.Input2 = _Input2;
						break;
					case 3:
						var _Input3 = value.Input3;
						_Input3 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Input3, this);
						if (_Input3 is not null) value.Input3 = _Input3;
						break;
					case 4:
						var _Input4 = value.Input4;
						_Input4 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Input4, this);
						if (_Input4 is not null) value.Input4 = _Input4;
						break;
					case 5:
						var _Input5 = value.Input5;
						_Input5 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Input5, this);
						if (_Input5 is not null) value.Input5 = _Input5;
						break;
					case 6:
						var _Input6 = value.Input6;
						_Input6 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Input6, this);
						if (_Input6 is not null) value.Input6 = _Input6;
						break;
					case 7:
						var _Output1 = value.Output1;
						_Output1 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Output1, this);
						if (_Output1 is not null) value.Output1 = _Output1;
						break;
					case 8:
						var _Output2 = value.Output2;
						_Output2 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Output2, this);
						if (_Output2 is not null) value.Output2 = _Output2;
						break;
					case 9:
						var _Output3 = value.Output3;
						_Output3 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Output3, this);
						if (_Output3 is not null) value.Output3 = _Output3;
						break;
					case 10:
						var _Output4 = value.Output4;
						_Output4 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Output4, this);
						if (_Output4 is not null) value.Output4 = _Output4;
						break;
					case 11:
						var _Output5 = value.Output5;
						_Output5 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Output5, this);
						if (_Output5 is not null) value.Output5 = _Output5;
						break;
					case 12:
						var _Output6 = value.Output6;
						_Output6 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Output6, this);
						if (_Output6 is not null) value.Output6 = _Output6;
						break;
					case 16:
						var _Ethernet = value.Ethernet;
						_Ethernet = state.ReadMessage<EthernetConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Ethernet, this);
						if (_Ethernet is not null) value.Ethernet = _Ethernet;
						break;
					case 20:
						var _Nmea2000 = value.Nmea2000;
						_Nmea2000 = state.ReadMessage<Nmea2000Configuration>((ProtoBuf.Serializers.SerializerFeatures)0, _Nmea2000, this);
						if (_Nmea2000 is not null) value.Nmea2000 = _Nmea2000;
						break;
					case 25:
						var _Relay1 = value.Relay1;
						_Relay1 = state.ReadMessage<DigitalOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Relay1, this);
						if (_Relay1 is not null) value.Relay1 = _Relay1;
						break;
					case 26:
						var _Relay2 = value.Relay2;
						_Relay2 = state.ReadMessage<DigitalOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Relay2, this);
						if (_Relay2 is not null) value.Relay2 = _Relay2;
						break;
					// Gnss and the Mini ports reuse PortConfiguration, so they carry the same
					// fields and default rules as Input1.
					case 30:
						var _Gnss = value.Gnss;
						_Gnss = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _Gnss, this);
						if (_Gnss is not null) value.Gnss = _Gnss;
						break;
					case 31:
						var _MiniIn = value.MiniIn;
						_MiniIn = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _MiniIn, this);
						if (_MiniIn is not null) value.MiniIn = _MiniIn;
						break;
					case 32:
						var _MiniOut = value.MiniOut;
						_MiniOut = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _MiniOut, this);
						if (_MiniOut is not null) value.MiniOut = _MiniOut;
						break;
					case 33:
						var _MiniUart01 = value.MiniUart01;
						_MiniUart01 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _MiniUart01, this);
						if (_MiniUart01 is not null) value.MiniUart01 = _MiniUart01;
						break;
					case 34:
						var _MiniUart23 = value.MiniUart23;
						_MiniUart23 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _MiniUart23, this);
						if (_MiniUart23 is not null) value.MiniUart23 = _MiniUart23;
						break;
					case 35:
						var _MiniUart45 = value.MiniUart45;
						_MiniUart45 = state.ReadMessage<nHubLib.Configuration.PortConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _MiniUart45, this);
						if (_MiniUart45 is not null) value.MiniUart45 = _MiniUart45;
						break;
					case 40:
						var _ProjectTitle = state.ReadString();
						if (_ProjectTitle is not null) value.ProjectTitle = _ProjectTitle;
						break;
					case 50:
						var _ApplicationTag = state.ReadString();
						if (_ApplicationTag is not null) value.ApplicationTag = _ApplicationTag;
						break;
					case 51:
						// AppendBytes adds the incoming bytes to the end of the existing array
						// instead of replacing it. A block that already holds 4 bytes and reads a
						// 10-byte field becomes 14 bytes long.
						var _ApplicationDataBlock = value.ApplicationDataBlock;
						_ApplicationDataBlock = state.AppendBytes(_ApplicationDataBlock);
						if (_ApplicationDataBlock is not null) value.ApplicationDataBlock = _ApplicationDataBlock;
						break;
					case 61:
						var _PowerOut1 = value.PowerOut1;
						_PowerOut1 = state.ReadMessage<nHubLib.Configuration.PowerOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _PowerOut1, this);
						if (_PowerOut1 is not null) value.PowerOut1 = _PowerOut1;
						break;
					case 62:
						var _PowerOut2 = value.PowerOut2;
						_PowerOut2 = state.ReadMessage<nHubLib.Configuration.PowerOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _PowerOut2, this);
						if (_PowerOut2 is not null) value.PowerOut2 = _PowerOut2;
						break;
					case 63:
						var _PowerOut3 = value.PowerOut3;
						_PowerOut3 = state.ReadMessage<nHubLib.Configuration.PowerOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _PowerOut3, this);
						if (_PowerOut3 is not null) value.PowerOut3 = _PowerOut3;
						break;
					case 64:
						var _PowerOut4 = value.PowerOut4;
						_PowerOut4 = state.ReadMessage<nHubLib.Configuration.PowerOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _PowerOut4, this);
						if (_PowerOut4 is not null) value.PowerOut4 = _PowerOut4;
						break;
					case 65:
						var _PowerOut5 = value.PowerOut5;
						_PowerOut5 = state.ReadMessage<nHubLib.Configuration.PowerOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _PowerOut5, this);
						if (_PowerOut5 is not null) value.PowerOut5 = _PowerOut5;
						break;
					case 66:
						var _PowerOut6 = value.PowerOut6;
						_PowerOut6 = state.ReadMessage<nHubLib.Configuration.PowerOutputConfiguration>((ProtoBuf.Serializers.SerializerFeatures)0, _PowerOut6, this);
						if (_PowerOut6 is not null) value.PowerOut6 = _PowerOut6;
						break;
					default: state.SkipField(); break;
					}
				}
				return value;
			}

			/// <summary>
			/// Writes the fields in ascending number order. It passes this so each nested object is
			/// written by the matching Write above, with the same field numbers the reader expects.
			/// </summary>
			void ProtoBuf.Serializers.ISerializer<SystemConfiguration>.Write(ref ProtoBuf.ProtoWriter.State state, SystemConfiguration value)
			{
				global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype<SystemConfiguration>(value);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(1, (ProtoBuf.Serializers.SerializerFeatures)0, value.Input1, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(2, (ProtoBuf.Serializers.SerializerFeatures)0, value.Input2, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(3, (ProtoBuf.Serializers.SerializerFeatures)0, value.Input3, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(4, (ProtoBuf.Serializers.SerializerFeatures)0, value.Input4, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(5, (ProtoBuf.Serializers.SerializerFeatures)0, value.Input5, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(6, (ProtoBuf.Serializers.SerializerFeatures)0, value.Input6, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(7, (ProtoBuf.Serializers.SerializerFeatures)0, value.Output1, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(8, (ProtoBuf.Serializers.SerializerFeatures)0, value.Output2, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(9, (ProtoBuf.Serializers.SerializerFeatures)0, value.Output3, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(10, (ProtoBuf.Serializers.SerializerFeatures)0, value.Output4, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(11, (ProtoBuf.Serializers.SerializerFeatures)0, value.Output5, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(12, (ProtoBuf.Serializers.SerializerFeatures)0, value.Output6, this);
				state.WriteMessage<EthernetConfiguration>(16, (ProtoBuf.Serializers.SerializerFeatures)0, value.Ethernet, this);
				state.WriteMessage<Nmea2000Configuration>(20, (ProtoBuf.Serializers.SerializerFeatures)0, value.Nmea2000, this);
				state.WriteMessage<DigitalOutputConfiguration>(25, (ProtoBuf.Serializers.SerializerFeatures)0, value.Relay1, this);
				state.WriteMessage<DigitalOutputConfiguration>(26, (ProtoBuf.Serializers.SerializerFeatures)0, value.Relay2, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(30, (ProtoBuf.Serializers.SerializerFeatures)0, value.Gnss, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(31, (ProtoBuf.Serializers.SerializerFeatures)0, value.MiniIn, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(32, (ProtoBuf.Serializers.SerializerFeatures)0, value.MiniOut, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(33, (ProtoBuf.Serializers.SerializerFeatures)0, value.MiniUart01, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(34, (ProtoBuf.Serializers.SerializerFeatures)0, value.MiniUart23, this);
				state.WriteMessage<nHubLib.Configuration.PortConfiguration>(35, (ProtoBuf.Serializers.SerializerFeatures)0, value.MiniUart45, this);
				state.WriteString(40, value.ProjectTitle);
				state.WriteString(50, value.ApplicationTag);
				{
					// A null ApplicationDataBlock is left out, while an empty array is still
					// written as field 51 with length 0. On read, an empty field appends nothing,
					// so the target keeps its existing bytes.
					var val = value.ApplicationDataBlock;
					if (val is not null)
					{
						state.WriteFieldHeader(51, global::ProtoBuf.WireType.String);
						state.WriteBytes(val);
					}
				}
				// Fields 61 to 66 carry PowerOutputConfiguration, which has its own numbering (1,
				// 2 and 5), unrelated to the port fields.
				state.WriteMessage<nHubLib.Configuration.PowerOutputConfiguration>(61, (ProtoBuf.Serializers.SerializerFeatures)0, value.PowerOut1, this);
				state.WriteMessage<nHubLib.Configuration.PowerOutputConfiguration>(62, (ProtoBuf.Serializers.SerializerFeatures)0, value.PowerOut2, this);
				state.WriteMessage<nHubLib.Configuration.PowerOutputConfiguration>(63, (ProtoBuf.Serializers.SerializerFeatures)0, value.PowerOut3, this);
				state.WriteMessage<nHubLib.Configuration.PowerOutputConfiguration>(64, (ProtoBuf.Serializers.SerializerFeatures)0, value.PowerOut4, this);
				state.WriteMessage<nHubLib.Configuration.PowerOutputConfiguration>(65, (ProtoBuf.Serializers.SerializerFeatures)0, value.PowerOut5, this);
				state.WriteMessage<nHubLib.Configuration.PowerOutputConfiguration>(66, (ProtoBuf.Serializers.SerializerFeatures)0, value.PowerOut6, this);
			}
		}
	}
}
