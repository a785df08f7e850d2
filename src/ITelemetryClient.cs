/*
 * A disposable client that starts activities, internal kind unless the caller says otherwise.
 */
using System;
using System.Diagnostics;

namespace Bee.Telemetry
{
    public interface ITelemetryClient : IDisposable
    {
        Activity StartActivity(string name, ActivityKind activityKind = ActivityKind.Internal);
    }
}
