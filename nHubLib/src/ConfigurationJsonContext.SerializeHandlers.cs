/*
 * Supplies System.Text.Json with fast-path writers and metadata for the hub's configuration types
 * inside a serializer context, and silences some compiler warnings for the code below.
 * EthernetConfigurationSerializeHandler and Nmea2000ConfigurationSerializeHandler write an
 * instance straight to a Utf8JsonWriter in a fixed member order. They leave out null string and
 * list members, pass list members to the list handlers, and write the PortIndex enum through the
 * PortIndex type info. Create_Nmea2000Configuration builds object metadata, including the 13
 * property descriptors from Nmea2000ConfigurationPropInit and the serialize handler, unless the
 * options supply a custom converter. Create_PortIndex does the same for the enum using an enum
 * converter. The public properties resolve each type info once through Options and then return the
 * cached value from a backing field.
 */
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS1591
#pragma warning disable SYSLIB1220
#pragma warning disable SYSLIB1222
#pragma warning disable SYSLIB1224

namespace nHubLib
{
    internal partial class ConfigurationJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Writes one EthernetConfiguration as a JSON object, or as JSON null when the value is
        /// null. The keys always come in the same order: ExcludeFilter, IncludeFilter, OutputMask,
        /// Label, BackupForInput, and then the network, port, Transmit450, ping and BaudRate
        /// members. Reference members are optional in the output, while value-type members are
        /// always present.
        /// </summary>
        private void EthernetConfigurationSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::nHubLib.EthernetConfiguration? value)
        {
            // A null instance becomes a bare null token and the method returns before
            // WriteStartObject. This keeps the surrounding property or array slot valid JSON and
            // never leaves an object open.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            
            writer.WriteStartObject();

            {
                // Each string member is read once into a local and its key is left out entirely
                // when it is null. For example, an ExcludeFilter of null produces no
                // "ExcludeFilter" key at all, rather than "ExcludeFilter": null, so a reader sees
                // the member as missing.
                string? __value_ExcludeFilter = value.ExcludeFilter;
                if (__value_ExcludeFilter != null)
                {
                    writer.WriteString(PropName_ExcludeFilter, __value_ExcludeFilter);
                }
            }

            {
                string? __value_IncludeFilter = value.IncludeFilter;
                if (__value_IncludeFilter != null)
                {
                    writer.WriteString(PropName_IncludeFilter, __value_IncludeFilter);
                }
            }
            // OutputMask is a value type, so it is always written as a plain JSON number with no
            // null check.
            writer.WriteNumber(PropName_OutputMask, value.OutputMask);
            {
                string? __value_Label = value.Label;
                if (__value_Label != null)
                {
                    writer.WriteString(PropName_Label, __value_Label);
                }
            }
            // The property name is written by hand first, because the Serialize call that follows
            // writes only a value. The enum is then passed to the PortIndex type info, so the
            // converter chosen in Create_PortIndex decides how it appears. Swapping these two
            // lines would make the writer throw.
            writer.WritePropertyName(PropName_BackupForInput);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.BackupForInput, this.PortIndex);
            writer.WriteNumber(PropName_ActivityTimeoutMilliseconds, value.ActivityTimeoutMilliseconds);
            // The address, mask and gateway members are written as plain JSON numbers with
            // whatever numeric value the object holds. They are not converted to any dotted or
            // text form here.
            writer.WriteNumber(PropName_IpAddress, value.IpAddress);
            writer.WriteNumber(PropName_NetworkMask, value.NetworkMask);
            writer.WriteNumber(PropName_Gateway, value.Gateway);
            // The UDP and TCP port and address members follow the same pattern: one number per
            // member, written unconditionally in this fixed order.
            writer.WriteNumber(PropName_UdpListeningPort, value.UdpListeningPort);
            writer.WriteNumber(PropName_UdpRemoteIpAddress, value.UdpRemoteIpAddress);
            writer.WriteNumber(PropName_TcpListeningPort, value.TcpListeningPort);
            writer.WriteNumber(PropName_TcpClientPort, value.TcpClientPort);
            writer.WriteNumber(PropName_TcpClientIpAddress, value.TcpClientIpAddress);
            writer.WriteNumber(PropName_N2KUdpDestinationPort, value.N2KUdpDestinationPort);
            writer.WriteNumber(PropName_N2KUdpListenPort, value.N2KUdpListenPort);
            // Transmit450 is written as a JSON true or false literal.
            writer.WriteBoolean(PropName_Transmit450, value.Transmit450);
            writer.WriteNumber(PropName_PingTargetIpAddress, value.PingTargetIpAddress);
            writer.WriteNumber(PropName_BaudRate, value.BaudRate);
            // Closes the object opened by WriteStartObject. Every path that reaches this line has
            // opened exactly one object, so start and end stay balanced.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Returns the Nmea2000Configuration type info on first access by asking
        /// Options.GetTypeInfo, then keeps it in _Nmea2000Configuration so later reads skip the
        /// lookup. The cast assumes Options returns the generic type info for this exact type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.Nmea2000Configuration> Nmea2000Configuration
        {
            get => _Nmea2000Configuration ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.Nmea2000Configuration>)Options.GetTypeInfo(typeof(global::nHubLib.Nmea2000Configuration));
        }

        /// <summary>
        /// Builds the type info for Nmea2000Configuration under the given options. This covers how
        /// to construct an instance, where its property list comes from, and the fast-path writer.
        /// The result is then tied to this context.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.Nmea2000Configuration> Create_Nmea2000Configuration(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options carry a custom converter for Nmea2000Configuration, the type info for
            // that converter is used as is and none of the object metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::nHubLib.Nmea2000Configuration>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.Nmea2000Configuration>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::nHubLib.Nmea2000Configuration>
                {
                    // Instances are created only through the parameterless constructor. With no
                    // parameterized creator, reading JSON first constructs the object and then
                    // assigns each member through its setter.
                    ObjectCreator = static () => new global::nHubLib.Nmea2000Configuration(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => Nmea2000ConfigurationPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = Nmea2000ConfigurationSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling means the type sets no number handling of its own and
                // inherits what the options say.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both branches, including the custom-converter one, so the returned type info
            // always reports this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns one descriptor per serialized member, in slots 0 to 12, following the same order
        /// the fast-path writer uses. The array length must match the number of filled slots.
        /// Adding a member means raising the size and giving it the next free index; otherwise the
        /// last slot is null or the assignment overflows.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] Nmea2000ConfigurationPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];

            // Each descriptor gives a getter and setter that cast the boxed object back to
            // Nmea2000Configuration. Because JsonPropertyName is null, PropertyName is also the
            // JSON key. The attribute factory finds the property by this name and its List<int>
            // type, so renaming the property also requires changing both strings.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<int>?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).RxExcludeFilter,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).RxExcludeFilter = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RxExcludeFilter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("RxExcludeFilter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Creates the runtime property info for slot 0 from the descriptor, using the options
            // passed in.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<int>>(options, info0);
            // Marks the getter and setter of this list as not nullable. When the options respect
            // nullable annotations, a JSON null for this key can be rejected on read. The
            // fast-path writer sidesteps this on write by leaving null lists out.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Slot 1 has the same shape as slot 0, for RxIncludeFilter, including the non-nullable
            // marking that follows.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<int>?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).RxIncludeFilter,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).RxIncludeFilter = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RxIncludeFilter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("RxIncludeFilter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<int>>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // Slot 2, TxExcludeFilter, is another List<int> member with a getter, a setter and
            // non-nullable flags.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<int>?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).TxExcludeFilter,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).TxExcludeFilter = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TxExcludeFilter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("TxExcludeFilter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<int>>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // Slot 3, TxIncludeFilter, completes the four integer filter lists that the writer
            // emits one after another.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<int>?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).TxIncludeFilter,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).TxIncludeFilter = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TxIncludeFilter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("TxIncludeFilter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<int>>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // OutputMask is a uint value type. Like the other value-type slots, it sets no
            // nullability flags after creation.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<uint>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).OutputMask,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).OutputMask = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OutputMask",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("OutputMask", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(uint), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<uint>(options, info4);

            // Label is a string. It is marked non-nullable on get and set in the same way as the
            // lists, while the writer still leaves the key out when it is null.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).Label,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).Label = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Label",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("Label", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            // DeviceInstance is a plain int member with both getter and setter.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).DeviceInstance,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).DeviceInstance = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DeviceInstance",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("DeviceInstance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info6);

            // RequestAddress is a bool member that is read and written like any other.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).RequestAddress,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).RequestAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RequestAddress",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("RequestAddress", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info7);

            // KnownDevices holds 64-bit unsigned values in a List<ulong>. The writer emits it
            // through the ulong list handler.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<ulong>?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).KnownDevices,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).KnownDevices = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "KnownDevices",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("KnownDevices", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<ulong>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<ulong>>(options, info8);
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;

            // DeviceLabels is a list of strings. It is flagged non-nullable like the other lists.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).DeviceLabels,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).DeviceLabels = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DeviceLabels",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("DeviceLabels", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info9);
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            // IsBackup has a getter but a null Setter, so it appears in the output, but a value
            // for it in incoming JSON is never assigned back to the object.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).IsBackup,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsBackup",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("IsBackup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info10);

            // BackupForInput is also get-only in this metadata, so on read the PortIndex value
            // from the JSON is not stored on the object.
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::nHubLib.PortIndex>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).BackupForInput,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BackupForInput",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("BackupForInput", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::nHubLib.PortIndex), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::nHubLib.PortIndex>(options, info11);

            // BaudRate is the last slot, index 12, matching the array length of 13.
            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::nHubLib.Nmea2000Configuration),
                Converter = null,
                Getter = static obj => ((global::nHubLib.Nmea2000Configuration)obj).BaudRate,
                Setter = static (obj, value) => ((global::nHubLib.Nmea2000Configuration)obj).BaudRate = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BaudRate",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::nHubLib.Nmea2000Configuration).GetProperty("BaudRate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info12);

            // Returns the filled array. Every index from 0 to 12 has been assigned by this point.
            return properties;
        }
        /// <summary>
        /// Writes one Nmea2000Configuration as a JSON object, or null for a null instance. Keys
        /// follow the descriptor order from Nmea2000ConfigurationPropInit. Lists and Label are left
        /// out when null; every value-type member is always written.
        /// </summary>
        private void Nmea2000ConfigurationSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::nHubLib.Nmea2000Configuration? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            {
                // The getter is read once into a local, so the null check and the write see the
                // same list. If it is null, both the key and the value are skipped.
                global::System.Collections.Generic.List<int>? __value_RxExcludeFilter = value.RxExcludeFilter;
                if (__value_RxExcludeFilter != null)
                {
                    // The key must be written before the list handler runs, because the handler
                    // writes only the array value.
                    writer.WritePropertyName(PropName_RxExcludeFilter);
                    // The integer list handler writes the list as a JSON array. For example, a
                    // list of 3 and 7 becomes [3,7], and an empty list becomes [].
                    ListInt32SerializeHandler(writer, __value_RxExcludeFilter);
                }
            }

            {
                // RxIncludeFilter follows the same read-once, skip-if-null, then name-and-array
                // pattern.
                global::System.Collections.Generic.List<int>? __value_RxIncludeFilter = value.RxIncludeFilter;
                if (__value_RxIncludeFilter != null)
                {
                    writer.WritePropertyName(PropName_RxIncludeFilter);
                    ListInt32SerializeHandler(writer, __value_RxIncludeFilter);
                }
            }

            {
                // TxExcludeFilter also goes through the integer list handler when it is not null.
                global::System.Collections.Generic.List<int>? __value_TxExcludeFilter = value.TxExcludeFilter;
                if (__value_TxExcludeFilter != null)
                {
                    writer.WritePropertyName(PropName_TxExcludeFilter);
                    ListInt32SerializeHandler(writer, __value_TxExcludeFilter);
                }
            }

            {
                // TxIncludeFilter is the last of the four integer lists, written just before
                // OutputMask.
                global::System.Collections.Generic.List<int>? __value_TxIncludeFilter = value.TxIncludeFilter;
                if (__value_TxIncludeFilter != null)
                {
                    writer.WritePropertyName(PropName_TxIncludeFilter);
                    ListInt32SerializeHandler(writer, __value_TxIncludeFilter);
                }
            }
            // The unsigned mask is written as a number, whatever its value, including zero.
            writer.WriteNumber(PropName_OutputMask, value.OutputMask);
            {
                // Label uses the same omit-when-null rule as the Ethernet writer.
                string? __value_Label = value.Label;
                if (__value_Label != null)
                {
                    writer.WriteString(PropName_Label, __value_Label);
                }
            }
            // The instance number and the address-request flag are written unconditionally as a
            // number and a boolean.
            writer.WriteNumber(PropName_DeviceInstance, value.DeviceInstance);
            writer.WriteBoolean(PropName_RequestAddress, value.RequestAddress);
            {
                // KnownDevices is handed to the ulong list handler, so each 64-bit entry is
                // written as a JSON number.
                global::System.Collections.Generic.List<ulong>? __value_KnownDevices = value.KnownDevices;
                if (__value_KnownDevices != null)
                {
                    writer.WritePropertyName(PropName_KnownDevices);
                    ListUInt64SerializeHandler(writer, __value_KnownDevices);
                }
            }

            {
                // DeviceLabels is written as an array of strings through the string list handler
                // when the list is not null.
                global::System.Collections.Generic.List<string>? __value_DeviceLabels = value.DeviceLabels;
                if (__value_DeviceLabels != null)
                {
                    writer.WritePropertyName(PropName_DeviceLabels);
                    ListStringSerializeHandler(writer, __value_DeviceLabels);
                }
            }
            // IsBackup is written even though its metadata has no setter, so the output contains a
            // key that reading does not apply.
            writer.WriteBoolean(PropName_IsBackup, value.IsBackup);
            // The name is written first and the PortIndex type info then writes only the enum
            // value. This mirrors the Ethernet writer, so both types format BackupForInput the
            // same way.
            writer.WritePropertyName(PropName_BackupForInput);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.BackupForInput, this.PortIndex);
            // BaudRate is the final key, followed by closing the object opened at the start of
            // this handler.
            writer.WriteNumber(PropName_BaudRate, value.BaudRate);
            writer.WriteEndObject();
        }
        /// <summary>
        /// This PortIndex type info is used by both serialize handlers for BackupForInput. It is
        /// resolved through Options on first use and then kept in _PortIndex.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.PortIndex> PortIndex
        {
            get => _PortIndex ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.PortIndex>)Options.GetTypeInfo(typeof(global::nHubLib.PortIndex));
        }

        /// <summary>
        /// Builds the type info for the PortIndex enum as a simple value rather than an object, and
        /// ties it to this context.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.PortIndex> Create_PortIndex(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A custom converter for PortIndex found in the options takes precedence. Only when
            // there is none is the standard enum converter used.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::nHubLib.PortIndex>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.PortIndex>? jsonTypeInfo))
            {
                // Wraps the library's enum converter in value type info, so PortIndex is read and
                // written as a single JSON value with no properties.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::nHubLib.PortIndex>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::nHubLib.PortIndex>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Returns the SystemConfiguration type info, resolved through Options on first use and
        /// cached in _SystemConfiguration for later reads.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.SystemConfiguration> SystemConfiguration
        {
            get => _SystemConfiguration ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::nHubLib.SystemConfiguration>)Options.GetTypeInfo(typeof(global::nHubLib.SystemConfiguration));
        }
    }
}
