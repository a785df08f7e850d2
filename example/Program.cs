/*
 * Starts and ends one activity per command-line argument, then prints the injected trace context
 * entries as key=value lines.
 */
using System;
using System.Collections.Generic;

using Bee.Telemetry.OpenTelemetry;

using var client = OpenTelemetryClientFactory.Create("example");
foreach (var name in args)
{
    using var activity = client.StartActivity(name);
}

var context = new Dictionary<string, string>();
new OpenTelemetryContextPropagator().Inject(context);
foreach (var entry in context)
{
    Console.WriteLine($"{entry.Key}={entry.Value}");
}
