/*
 * Checks the client end to end: with a traceparent in OPENTRACING_CONTEXT, a started activity
 * joins that trace beneath a root activity named after the service, and disposing the client
 * writes both activities to the redirected console. Console output and the environment variable
 * are swapped in first and restored in finally, so later tests see neither.
 */
using System;
using System.Diagnostics;
using System.IO;

using Xunit;

namespace Bee.Telemetry.OpenTelemetry.Tests
{
    public class OpenTelemetryClientTests
    {
        [Fact]
        public void ActivitiesRunUnderARootThatContinuesTheParentTraceAndAreExportedOnDispose()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            Environment.SetEnvironmentVariable("OPENTRACING_CONTEXT", "00-0af7651916cd43dd8448eb211c80319c-b7ad6b7169203331-01");
            try
            {
                var client = OpenTelemetryClientFactory.Create("client-test");
                var activity = client.StartActivity("compile");
                activity.Dispose();

                Assert.Equal("0af7651916cd43dd8448eb211c80319c", activity.TraceId.ToHexString());
                Assert.Equal("client-test", activity.Parent.DisplayName);
                // The root's own parent is the span from the environment value, so the root
                // continues that trace rather than starting a new one.
                Assert.Equal("b7ad6b7169203331", activity.Parent.ParentSpanId.ToHexString());

                client.Dispose();
                var exported = output.ToString();
                Assert.Contains("Activity.DisplayName:        compile", exported);
                Assert.Contains("Activity.DisplayName:        client-test", exported);

                // A second Dispose must export nothing more.
                client.Dispose();
                Assert.Equal(exported, output.ToString());
            }
            finally
            {
                Environment.SetEnvironmentVariable("OPENTRACING_CONTEXT", null);
                Console.SetOut(console);
            }
        }
    }
}
