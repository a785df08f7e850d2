/*
 * Exercises the propagator both ways: Inject writes the current activity as a traceparent under
 * OPENTRACING_CONTEXT, or null when none is current, and Extract parses that environment variable,
 * falling back to the default context. Tests that set the variable clear it again in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Xunit;

// OPENTRACING_CONTEXT and Activity.Current are process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bee.Telemetry.OpenTelemetry.Tests
{
    public class OpenTelemetryContextPropagatorTests
    {
        /// <summary>
        /// The key Inject writes and also the environment variable Extract reads.
        /// </summary>
        private const string Key = "OPENTRACING_CONTEXT";

        [Fact]
        public void InjectWritesTheCurrentActivityWithTraceStateThroughDictionaryAndSetter()
        {
            using var source = new ActivitySource("propagator-test");
            // StartActivity returns null when nothing listens to the source; this listener accepts
            // it and samples every activity as recorded.
            using var listener = new ActivityListener
            {
                ShouldListenTo = s => s == source,
                Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllDataAndRecorded,
            };
            ActivitySource.AddActivityListener(listener);
            using var activity = source.StartActivity("job");
            activity.TraceStateString = "vendor=value";
            IContextInjector injector = new OpenTelemetryContextPropagator();

            var dictionary = new Dictionary<string, string>();
            injector.Inject(dictionary);
            var written = new List<string>();
            injector.Inject(written, (list, key, value) => list.Add($"{key}={value}"));

            // TraceId and SpanId format as lowercase hex, matching the version-trace-span-flags
            // traceparent layout.
            var expected = $"00-{activity.TraceId}-{activity.SpanId}-03";
            Assert.Equal(expected, dictionary[Key]);
            // The setter overload is called exactly once, with the same key and value the
            // dictionary overload stored.
            Assert.Equal(new[] { $"{Key}={expected}" }, written);
        }

        [Fact]
        public void InjectWithoutCurrentActivityWritesNull()
        {
            Activity.Current = null;
            // The stale entry shows Inject overwrites the key with null instead of leaving it
            // alone.
            var dictionary = new Dictionary<string, string> { [Key] = "stale" };

            new OpenTelemetryContextPropagator().Inject(dictionary);

            Assert.Null(dictionary[Key]);
        }

        [Fact]
        public void ExtractReadsTheTraceAndSpanIdFromTheEnvironment()
        {
            Environment.SetEnvironmentVariable(Key, "00-0af7651916cd43dd8448eb211c80319c-b7ad6b7169203331-01");
            try
            {
                // Extract takes no carrier; it reads the process environment itself.
                var context = OpenTelemetryContextPropagator.Extract().ActivityContext;

                Assert.Equal("0af7651916cd43dd8448eb211c80319c", context.TraceId.ToHexString());
                Assert.Equal("b7ad6b7169203331", context.SpanId.ToHexString());
            }
            finally
            {
                Environment.SetEnvironmentVariable(Key, null);
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not-a-traceparent")]
        public void ExtractGivesTheDefaultContextForAMissingOrUnparsableValue(string value)
        {
            // Both a missing variable and an unparsable one must yield default rather than throw.
            Environment.SetEnvironmentVariable(Key, value);
            try
            {
                Assert.Equal(default, OpenTelemetryContextPropagator.Extract());
            }
            finally
            {
                Environment.SetEnvironmentVariable(Key, null);
            }
        }
    }
}
