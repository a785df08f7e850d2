/*
 * Hides the concrete OpenTelemetryClient behind ITelemetryClient, built from only a service name.
 */
namespace Bee.Telemetry.OpenTelemetry
{
    public static class OpenTelemetryClientFactory
    {
        public static ITelemetryClient Create(string serviceName) => new OpenTelemetryClient(serviceName);
    }
}
