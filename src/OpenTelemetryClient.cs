/*
 * Creates timed activities from one shared activity source. On disposal it ends the root activity,
 * then releases the tracer provider and the source, in that order. Dispose(bool) runs its cleanup
 * only once, so later Dispose calls do nothing.
 */
using System.Diagnostics;

using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

namespace Bee.Telemetry.OpenTelemetry
{
    internal class OpenTelemetryClient : ITelemetryClient
    {
        private bool _hasBeenDisposed;
        private const string OpenTelemetryServiceVersion = "1.0.0";
        private readonly string _serviceName;
        private readonly ActivitySource _otelActivitySource;
        private readonly TracerProvider _tracerProvider;
        private readonly Activity _rootTrace;

        public OpenTelemetryClient(string serviceName)
        {
            _serviceName = serviceName;
            _otelActivitySource = new ActivitySource(serviceName, OpenTelemetryServiceVersion);
            _tracerProvider = Sdk.CreateTracerProviderBuilder()
                .AddSource(serviceName)
                .SetResourceBuilder(ResourceBuilder.CreateDefault().AddService(serviceName, serviceVersion: OpenTelemetryServiceVersion))
                .AddConsoleExporter()
                .Build();
            // Continues the trace that a parent process injected, or starts a new one without it.
            _rootTrace = _otelActivitySource.StartActivity(serviceName, ActivityKind.Internal, OpenTelemetryContextPropagator.Extract().ActivityContext);
        }

        /// <summary>
        /// Returns null when no listener samples the activity, so callers must check the result
        /// before using it.
        /// </summary>
        public Activity StartActivity(string name, ActivityKind activityKind = ActivityKind.Internal)
        {
            return _otelActivitySource.StartActivity(name, activityKind);
        }

        public void Dispose() => Dispose(true);

        protected void Dispose(bool disposing)
        {
            if (!_hasBeenDisposed)
            {
                if (disposing)
                {
                    _rootTrace?.Dispose();
                    _tracerProvider?.Dispose();
                    _otelActivitySource?.Dispose();
                }
                _hasBeenDisposed = true;
            }
        }
    }
}
