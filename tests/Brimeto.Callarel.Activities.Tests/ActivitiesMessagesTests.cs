/*
 * Exercises the generated protobuf classes of the activities service. Messages are turned into
 * bytes with ToByteArray, read back with the generated Parser and compared by value. One test
 * checks that explicit field presence is kept. Another inspects the service descriptor, so the
 * number of calls is fixed by the test.
 */
using System.Linq;
using Brimeto.Callarel.Activities;
using Google.Protobuf;
using Xunit;

namespace Brimeto.Callarel.Activities.Tests
{
    /// <summary>
    /// The wire model of the activities service: messages survive the binary encoding, and every
    /// call of the service description finds its message classes.
    /// </summary>
    public class ActivitiesMessagesTests
    {
        [Fact]
        public void AnExecutionListSurvivesTheWire()
        {
            // Timestamp.FromDateTime accepts only a UTC DateTime, which is why DateTimeKind.Utc is
            // set.
            var execution = new Execution
            {
                Id = "run-1",
                ActivityId = "activity",
                ActivityVersion = 1,
                Status = ExecutionStatus.Executing,
                Progress = 40,
                CreationTime = Google.Protobuf.WellKnownTypes.Timestamp.FromDateTime(new System.DateTime(2026, 1, 2, 0, 0, 0, System.DateTimeKind.Utc)),
            };
            // The two parameters each set a different value field, so both the string and the bool
            // form are checked after the round trip.
            execution.InputParameters.Add(new Parameter { Name = "publish_name", StringValue = "Scan" });
            execution.InputParameters.Add(new Parameter { Name = "delete_files_after_upload", BoolValue = true });
            var response = new ListExecutionsResponse { Executions = { execution } };

            var read = ListExecutionsResponse.Parser.ParseFrom(response.ToByteArray());

            // Generated messages compare by value, including nested repeated fields, so equality
            // here means that every field survived encoding.
            Assert.Equal(response, read);
            Assert.Equal("Scan", read.Executions[0].InputParameters[0].StringValue);
            Assert.True(read.Executions[0].InputParameters[1].BoolValue);
        }

        [Fact]
        public void AnUnsetOptionalFlagStaysUnset()
        {
            var all = ListContinuousExecutionEventsRequest.Parser.ParseFrom(new ListContinuousExecutionEventsRequest { ExecutionId = "run-1" }.ToByteArray());
            // IsProcessed has presence tracking, so setting it to false, its default value, still
            // marks it as set and sends it. Leaving it unset sends nothing, and HasIsProcessed
            // tells the two cases apart.
            var unprocessed = ListContinuousExecutionEventsRequest.Parser.ParseFrom(new ListContinuousExecutionEventsRequest { ExecutionId = "run-1", IsProcessed = false }.ToByteArray());

            Assert.False(all.HasIsProcessed);
            Assert.True(unprocessed.HasIsProcessed);
        }

        [Fact]
        public void EveryCallOfTheServiceHasItsMessageClasses()
        {
            var service = ExecutionsReflection.Descriptor.Services.Single();

            // The count of 12 is fixed here, so adding or removing a call in the service
            // definition means updating this number.
            Assert.Equal(12, service.Methods.Count);
            Assert.All(service.Methods, m =>
            {
                // ClrType is null when a descriptor has no generated class bound to it, so this
                // catches a call whose message types were not generated.
                Assert.NotNull(m.InputType.ClrType);
                Assert.NotNull(m.OutputType.ClrType);
            });
        }
    }
}
