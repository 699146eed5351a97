/*
 * Defines the schema descriptor for the run service and the message that names one run to fetch.
 * The static class decodes embedded schema bytes once, links them to the annotation, empty, run
 * and parameter descriptors, and maps every message in the schema to its CLR type, parser and
 * property names. GetExecutionRequest holds one string field, ExecutionId. It writes that field as
 * tag 10 and reads it back through the InternalMergeFrom loop, keeping any unrecognised fields so
 * that clone, merge, equality, hashing and re-serialisation carry them along. Reading its
 * Descriptor forces the static constructor to run first, because the descriptor is looked up by
 * index in the file descriptor.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Brimeto.Callarel.Activities
{
    /// <summary>Holder for reflection information generated from executions.proto</summary>
    public static class ExecutionsReflection
    {
        #region Descriptor
        /// <summary>File descriptor for executions.proto</summary>
        public static pbr::FileDescriptor Descriptor => descriptor;

        /// <summary>
        /// Assigned only in the static constructor. The runtime runs that constructor before the
        /// Descriptor property is first read, so callers never see this field unset.
        /// </summary>
        private static pbr::FileDescriptor descriptor;

        static ExecutionsReflection() {
            // The schema arrives as base64 text split into chunks and joined before decoding. If
            // the text is malformed, FromBase64String throws FormatException inside the type
            // initializer. From then on, every use of this class fails with
            // TypeInitializationException.
            byte[] descriptorData = global::System.Convert.FromBase64String(
                string.Concat(
                    "ChBleGVjdXRpb25zLnByb3RvEgphY3Rpdml0aWVzGhxnb29nbGUvYXBpL2Fu",
                    "bm90YXRpb25zLnByb3RvGhtnb29nbGUvcHJvdG9idWYvZW1wdHkucHJvdG8a",
                    "D2V4ZWN1dGlvbi5wcm90bxoPcGFyYW1ldGVyLnByb3RvIioKE0dldEV4ZWN1",
                    "dGlvblJlcXVlc3QSEwoLZXhlY3V0aW9uSWQYASABKAkiFwoVTGlzdEV4ZWN1",
                    "dGlvbnNSZXF1ZXN0IkMKFkxpc3RFeGVjdXRpb25zUmVzcG9uc2USKQoKZXhl",
                    "Y3V0aW9ucxgBIAMoCzIVLmFjdGl2aXRpZXMuRXhlY3V0aW9uIp0BChZDcmVh",
                    "dGVFeGVjdXRpb25SZXF1ZXN0EhMKC2FjdGl2aXR5X2lkGAEgASgJEhgKEGFj",
                    "dGl2aXR5X3ZlcnNpb24YAiABKAUSFQoNaXNfY29udGludW91cxgDIAEoCBIv",
                    "ChBpbnB1dF9wYXJhbWV0ZXJzGAQgAygLMhUuYWN0aXZpdGllcy5QYXJhbWV0",
                    "ZXISDAoEbmFtZRgFIAEoCSItChZEZWxldGVFeGVjdXRpb25SZXF1ZXN0EhMK",
                    "C2V4ZWN1dGlvbklkGAEgASgJIlgKHlVwZGF0ZUV4ZWN1dGlvblByb2dyZXNz",
                    "UmVxdWVzdBITCgtleGVjdXRpb25JZBgBIAEoCRIQCghwcm9ncmVzcxgCIAEo",
                    "BRIPCgdtZXNzYWdlGAMgASgJIn4KHFVwZGF0ZUV4ZWN1dGlvblN0YXR1c1Jl",
                    "cXVlc3QSEwoLZXhlY3V0aW9uSWQYASABKAkSKwoGc3RhdHVzGAIgASgOMhsu",
                    "YWN0aXZpdGllcy5FeGVjdXRpb25TdGF0dXMSHAoUc3RhdHVzX3VwZGF0ZV9y",
                    "ZWFzb24YAyABKAkiZQocVXBkYXRlRXhlY3V0aW9uT3V0cHV0UmVxdWVzdBIT",
                    "CgtleGVjdXRpb25JZBgBIAEoCRIwChFvdXRwdXRfcGFyYW1ldGVycxgCIAMo",
                    "CzIVLmFjdGl2aXRpZXMuUGFyYW1ldGVyIlgKG1VwZGF0ZUV4ZWN1dGlvblN0",
                    "YXRlUmVxdWVzdBITCgtleGVjdXRpb25JZBgBIAEoCRIkCgVzdGF0ZRgCIAMo",
                    "CzIVLmFjdGl2aXRpZXMuUGFyYW1ldGVyIqUBCiVDcmVhdGVDb250aW51b3Vz",
                    "RXhlY3V0aW9uRXZlbnRSZXF1ZXN0EhMKC2V4ZWN1dGlvbklkGAEgASgJEi8K",
                    "EGV2ZW50X3BhcmFtZXRlcnMYAiADKAsyFS5hY3Rpdml0aWVzLlBhcmFtZXRl",
                    "chI2CgR0eXBlGAMgASgOMiguYWN0aXZpdGllcy5Db250aW51b3VzRXhlY3V0",
                    "aW9uRXZlbnRUeXBlIlYKLlVwZGF0ZUNvbnRpbnVvdXNFeGVjdXRpb25FdmVu",
                    "dFByb2Nlc3NlZFJlcXVlc3QSDwoHZXZlbnRJZBgBIAEoCRITCgtleGVjdXRp",
                    "b25JZBgCIAEoCSJKCiJHZXRDb250aW51b3VzRXhlY3V0aW9uRXZlbnRSZXF1",
                    "ZXN0Eg8KB2V2ZW50SWQYASABKAkSEwoLZXhlY3V0aW9uSWQYAiABKAkiZwok",
                    "TGlzdENvbnRpbnVvdXNFeGVjdXRpb25FdmVudHNSZXF1ZXN0EhMKC2V4ZWN1",
                    "dGlvbklkGAEgASgJEhkKDGlzX3Byb2Nlc3NlZBgCIAEoCEgAiAEBQg8KDV9p",
                    "c19wcm9jZXNzZWQiXQolTGlzdENvbnRpbnVvdXNFeGVjdXRpb25FdmVudHNS",
                    "ZXNwb25zZRI0CgZldmVudHMYASADKAsyJC5hY3Rpdml0aWVzLkNvbnRpbnVv",
                    "dXNFeGVjdXRpb25FdmVudDLSDQoNRXhlY3V0aW9uc0FwaRJnCg9DcmVhdGVF",
                    "eGVjdXRpb24SIi5hY3Rpdml0aWVzLkNyZWF0ZUV4ZWN1dGlvblJlcXVlc3Qa",
                    "FS5hY3Rpdml0aWVzLkV4ZWN1dGlvbiIZgtPkkwITIg4vdjEvZXhlY3V0aW9u",
                    "czoBKhJsCgxHZXRFeGVjdXRpb24SHy5hY3Rpdml0aWVzLkdldEV4ZWN1dGlv",
                    "blJlcXVlc3QaFS5hY3Rpdml0aWVzLkV4ZWN1dGlvbiIkgtPkkwIeEhwvdjEv",
                    "ZXhlY3V0aW9ucy97ZXhlY3V0aW9uSWR9Em8KDkxpc3RFeGVjdXRpb25zEiEu",
                    "YWN0aXZpdGllcy5MaXN0RXhlY3V0aW9uc1JlcXVlc3QaIi5hY3Rpdml0aWVz",
                    "Lkxpc3RFeGVjdXRpb25zUmVzcG9uc2UiFoLT5JMCEBIOL3YxL2V4ZWN1dGlv",
                    "bnMScwoPRGVsZXRlRXhlY3V0aW9uEiIuYWN0aXZpdGllcy5EZWxldGVFeGVj",
                    "dXRpb25SZXF1ZXN0GhYuZ29vZ2xlLnByb3RvYnVmLkVtcHR5IiSC0+STAh4q",
                    "HC92MS9leGVjdXRpb25zL3tleGVjdXRpb25JZH0SjgEKF1VwZGF0ZUV4ZWN1",
                    "dGlvblByb2dyZXNzEiouYWN0aXZpdGllcy5VcGRhdGVFeGVjdXRpb25Qcm9n",
                    "cmVzc1JlcXVlc3QaFS5hY3Rpdml0aWVzLkV4ZWN1dGlvbiIwgtPkkwIqMiUv",
                    "djEvZXhlY3V0aW9ucy97ZXhlY3V0aW9uSWR9OnByb2dyZXNzOgEqEogBChVV",
                    "cGRhdGVFeGVjdXRpb25TdGF0dXMSKC5hY3Rpdml0aWVzLlVwZGF0ZUV4ZWN1",
                    "dGlvblN0YXR1c1JlcXVlc3QaFS5hY3Rpdml0aWVzLkV4ZWN1dGlvbiIugtPk",
                    "kwIoMiMvdjEvZXhlY3V0aW9ucy97ZXhlY3V0aW9uSWR9OnN0YXR1czoBKhKJ",
                    "AQoWVXBkYXRlT3V0cHV0UGFyYW1ldGVycxIoLmFjdGl2aXRpZXMuVXBkYXRl",
                    "RXhlY3V0aW9uT3V0cHV0UmVxdWVzdBoVLmFjdGl2aXRpZXMuRXhlY3V0aW9u",
                    "Ii6C0+STAigyIy92MS9leGVjdXRpb25zL3tleGVjdXRpb25JZH06b3V0cHV0",
                    "OgEqEoUBChRVcGRhdGVFeGVjdXRpb25TdGF0ZRInLmFjdGl2aXRpZXMuVXBk",
                    "YXRlRXhlY3V0aW9uU3RhdGVSZXF1ZXN0GhUuYWN0aXZpdGllcy5FeGVjdXRp",
                    "b24iLYLT5JMCJzIiL3YxL2V4ZWN1dGlvbnMve2V4ZWN1dGlvbklkfTpzdGF0",
                    "ZToBKhKpAQoeQ3JlYXRlQ29udGludW91c0V4ZWN1dGlvbkV2ZW50EjEuYWN0",
                    "aXZpdGllcy5DcmVhdGVDb250aW51b3VzRXhlY3V0aW9uRXZlbnRSZXF1ZXN0",
                    "GiQuYWN0aXZpdGllcy5Db250aW51b3VzRXhlY3V0aW9uRXZlbnQiLoLT5JMC",
                    "KCIjL3YxL2V4ZWN1dGlvbnMve2V4ZWN1dGlvbklkfS9ldmVudHM6ASoSxgEK",
                    "HlVwZGF0ZUNvbnRpbnVvdXNFeGVjdXRpb25FdmVudBI6LmFjdGl2aXRpZXMu",
                    "VXBkYXRlQ29udGludW91c0V4ZWN1dGlvbkV2ZW50UHJvY2Vzc2VkUmVxdWVz",
                    "dBokLmFjdGl2aXRpZXMuQ29udGludW91c0V4ZWN1dGlvbkV2ZW50IkKC0+ST",
                    "AjwyNy92MS9leGVjdXRpb25zL3tleGVjdXRpb25JZH0vZXZlbnRzL3tldmVu",
                    "dElkfTpwcm9jZXNzZWQ6ASoSqgEKG0dldENvbnRpbnVvdXNFeGVjdXRpb25F",
                    "dmVudBIuLmFjdGl2aXRpZXMuR2V0Q29udGludW91c0V4ZWN1dGlvbkV2ZW50",
                    "UmVxdWVzdBokLmFjdGl2aXRpZXMuQ29udGludW91c0V4ZWN1dGlvbkV2ZW50",
                    "IjWC0+STAi8SLS92MS9leGVjdXRpb25zL3tleGVjdXRpb25JZH0vZXZlbnRz",
                    "L3tldmVudElkfRKxAQodTGlzdENvbnRpbnVvdXNFeGVjdXRpb25FdmVudHMS",
                    "MC5hY3Rpdml0aWVzLkxpc3RDb250aW51b3VzRXhlY3V0aW9uRXZlbnRzUmVx",
                    "dWVzdBoxLmFjdGl2aXRpZXMuTGlzdENvbnRpbnVvdXNFeGVjdXRpb25FdmVu",
                    "dHNSZXNwb25zZSIrgtPkkwIlEiMvdjEvZXhlY3V0aW9ucy97ZXhlY3V0aW9u",
                    "SWR9L2V2ZW50c0IZqgIWVHJpbWJsZS5TY3MuQWN0aXZpdGllc2IGcHJvdG8z"));
            // Parses the schema bytes and resolves its imports against the four dependency
            // descriptors, which must be initialised by then. The GeneratedClrTypeInfo entries are
            // paired with the schema's messages by position, and each name array lists properties
            // in field order. Reordering entries or names would bind them to the wrong messages
            // and fields. Only the ListContinuousExecutionEventsRequest entry passes a second name
            // array, for IsProcessed, the oneof name the library uses for that field.
            descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
                new pbr::FileDescriptor[] {
                    global::Google.Api.AnnotationsReflection.Descriptor,
                    global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor,
                    ExecutionReflection.Descriptor,
                    ParameterReflection.Descriptor,
                },
                new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
                    new pbr::GeneratedClrTypeInfo(typeof(GetExecutionRequest), GetExecutionRequest.Parser, new[] { "ExecutionId" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListExecutionsRequest), ListExecutionsRequest.Parser, null, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListExecutionsResponse), ListExecutionsResponse.Parser, new[] { "Executions" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(CreateExecutionRequest), CreateExecutionRequest.Parser, new[] { "ActivityId", "ActivityVersion", "IsContinuous", "InputParameters", "Name" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(DeleteExecutionRequest), DeleteExecutionRequest.Parser, new[] { "ExecutionId" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateExecutionProgressRequest), UpdateExecutionProgressRequest.Parser, new[] { "ExecutionId", "Progress", "Message" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateExecutionStatusRequest), UpdateExecutionStatusRequest.Parser, new[] { "ExecutionId", "Status", "StatusUpdateReason" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateExecutionOutputRequest), UpdateExecutionOutputRequest.Parser, new[] { "ExecutionId", "OutputParameters" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateExecutionStateRequest), UpdateExecutionStateRequest.Parser, new[] { "ExecutionId", "State" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(CreateContinuousExecutionEventRequest), CreateContinuousExecutionEventRequest.Parser, new[] { "ExecutionId", "EventParameters", "Type" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(UpdateContinuousExecutionEventProcessedRequest), UpdateContinuousExecutionEventProcessedRequest.Parser, new[] { "EventId", "ExecutionId" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(GetContinuousExecutionEventRequest), GetContinuousExecutionEventRequest.Parser, new[] { "EventId", "ExecutionId" }, null, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListContinuousExecutionEventsRequest), ListContinuousExecutionEventsRequest.Parser, new[] { "ExecutionId", "IsProcessed" }, new[] { "IsProcessed" }, null, null, null),
                    new pbr::GeneratedClrTypeInfo(typeof(ListContinuousExecutionEventsResponse), ListContinuousExecutionEventsResponse.Parser, new[] { "Events" }, null, null, null, null)
                }));
        }
        #endregion
    }

    /// <summary>
    /// Request message for getting an execution
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class GetExecutionRequest : pb::IMessage<GetExecutionRequest>
        , pb::IBufferMessage
    {
        /// <summary>
        /// Keeps fields whose tags this message does not recognise, as collected during parsing, so
        /// they survive round trips and take part in merging, equality and hashing. It stays null
        /// until the first unknown field arrives, and every use checks for null.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Field number for the "executionId" field.</summary>
        public const int ExecutionIdFieldNumber = 1;

        /// <summary>
        /// One shared parser for all callers; each parse gets a fresh instance from the factory
        /// passed in at the end of the class.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<GetExecutionRequest> Parser => _parser;

        /// <summary>
        /// Index 0 is this message's position among the schema's message types, which matches the
        /// first GeneratedClrTypeInfo entry in the static constructor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor => ExecutionsReflection.Descriptor.MessageTypes[0];

        /// <summary>
        /// Explicit implementation of the non-generic IMessage member, so code that holds the
        /// message only as IMessage still reaches the same descriptor.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GetExecutionRequest() {}

        /// <summary>
        /// Strings are immutable in .NET, so sharing the reference is enough. The unknown-field set
        /// is cloned so that later changes to either message's unknown fields do not show in the
        /// other.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GetExecutionRequest(GetExecutionRequest other) : this() {
            executionId_ = other.executionId_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Returns an independent copy built by the copy constructor, so changes to the clone leave
        /// this instance untouched.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GetExecutionRequest Clone() {
            return new GetExecutionRequest(this);
        }

        /// <summary>
        /// Starts as the empty string, never null. An empty value counts as unset, so
        /// serialisation, sizing, hashing and merging all skip it.
        /// </summary>
        private string executionId_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string ExecutionId {
            get { return executionId_; }
            set {
                // Rejects null with ArgumentNullException, which keeps the rule that ExecutionId
                // is never null. The unguarded Length checks elsewhere depend on that rule.
                executionId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
            // The "as" cast turns an object of any other type into null, and the typed overload
            // then returns false.
            return Equals(other as GetExecutionRequest);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(GetExecutionRequest other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            // String inequality here is ordinal and case-sensitive, so "Run1" and "run1" differ.
            // Static object.Equals then compares the unknown-field sets and treats two nulls as
            // equal.
            if (ExecutionId != other.ExecutionId) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            // Starts at 1 and XORs in the hash of each non-empty field. Two messages with an empty
            // ExecutionId and no unknown fields both hash to 1, which agrees with Equals treating
            // them as equal.
            int hash = 1;
            if (ExecutionId.Length != 0) hash ^= ExecutionId.GetHashCode();
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
            // Renders the message as JSON text for logs and the debugger view; this output is not
            // meant to be parsed back.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
            // Hands the stream to the buffer-based writer, which calls InternalWriteTo below with
            // a WriteContext over the same output.
            output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
            // Tag 10 is field number 1 shifted left by 3, combined with wire type 2 for
            // length-delimited data: 1 × 8 + 2 = 10. An empty ExecutionId is not written at all,
            // so a default message encodes to zero bytes.
            if (ExecutionId.Length != 0) {
                output.WriteRawTag(10);
                output.WriteString(ExecutionId);
            }
            // Unknown fields are written after the known ones, with their original tags and bytes
            // as read.
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
            int size = 0;
            // Must agree byte for byte with InternalWriteTo, because an enclosing message writes
            // this size as the length prefix. For ExecutionId "abc": 1 tag byte + 1 length byte +
            // 3 UTF-8 bytes = 5.
            if (ExecutionId.Length != 0) {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(ExecutionId);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(GetExecutionRequest other) {
            // Merging from null does nothing and raises no exception.
            if (other == null) {
                return;
            }
            // Only a non-empty ExecutionId overwrites the current value. Merging a message with an
            // empty id therefore keeps the existing id, because empty means unset.
            if (other.ExecutionId.Length != 0) {
                ExecutionId = other.ExecutionId;
            }
            // Appends the other message's unknown fields to this one's, creating the set if this
            // message had none.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
            // Reads into this existing instance instead of a fresh one. Fields found in the input
            // overwrite current values, and everything else keeps its value.
            input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
            uint tag;
            // ReadTag returns 0 at the end of the input or of the current length limit, which ends
            // the loop normally.
            while ((tag = input.ReadTag()) != 0) {
            // Wire type 4 marks the end of a group. Returning here stops at that boundary when
            // this message is read as a group inside another message, and leaves the closing tag
            // for the caller to check.
            if ((tag & 7) == 4) {
              // Abort on any end group tag.
              return;
            }
            switch(tag) {
                    // Every tag other than 10 lands here. That includes field 1 with the wrong
                    // wire type, such as tag 8 for a varint. Such fields are kept, not rejected.
                    default:
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    // If the input repeats field 1, each occurrence overwrites the last one, so
                    // the final value read wins.
                    case 10: {
                        ExecutionId = input.ReadString();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The factory creates an empty instance, which ParseFrom then fills through MergeFrom, so
        /// every parse starts from default values.
        /// </summary>
        private static readonly pb::MessageParser<GetExecutionRequest> _parser = new pb::MessageParser<GetExecutionRequest>(() => new GetExecutionRequest());
    }
}
