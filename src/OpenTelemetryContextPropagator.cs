/*
 * Writes the current trace context into a caller-supplied carrier under a single key, and reads it
 * back from the process environment. Inject builds a propagation context from Activity.Current and
 * the current baggage, runs it through the shared W3C trace-context propagator, and hands the
 * header value to the caller's setter. Extract reads the same key from the environment and parses
 * it through ExtractFrom.
 */
namespace Bee.Telemetry.OpenTelemetry
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;

	using global::OpenTelemetry;
	using global::OpenTelemetry.Context.Propagation;

	public class OpenTelemetryContextPropagator : IContextInjector
	{
		/// <summary>
		/// Inject writes this key and Extract reads it, so both sides must use the same name.
		/// </summary>
		private const string TraceContextEnvVar = "OPENTRACING_CONTEXT";

		private static readonly TraceContextPropagator Propagator = new TraceContextPropagator();

		private static void Inject<T>(PropagationContext context, T carrier, Action<T, string, string> setter)
		{
			var propagationObject = new object();
			// Stays null when the propagator writes nothing, as it does for an invalid or default
			// context, and the setter then receives null.
			string traceParent = null;
			
			// The context that is being ingested here only contains a trace ID and a span id. Generally a carrier
			// will work in a context of a parent span so it's ok if we're missing a trace flag and the trace state
			// because our next span will retain those.
			Propagator.Inject(context, propagationObject, (_, key, value) => { if (key == "traceparent") traceParent = value; });
			
			// We need to pass this context around:
			// As there is no raw access to this metadata info. 
			// We will use env-vars and setter should be able to map the env-var to a process-wide env-var
			// such that it can be passed on to all processes started by this process
			setter(carrier, TraceContextEnvVar, traceParent);
		}

		public void Inject<T>(T carrier, Action<T, string, string> setter)
		{
			// Without a current activity, this uses the default span context, which is invalid.
			var context = new PropagationContext(Activity.Current?.Context ?? default, Baggage.Current);
			Inject(context, carrier, setter);
		}

		/// <summary>
		/// The indexer overwrites any existing entry, so injecting twice into one dictionary
		/// replaces the value instead of throwing.
		/// </summary>
		public void Inject(Dictionary<string, string> carrier)
		{
			// We're duplicating the TextMapCarrier interface here to avoid introducing a dependency to the OpenTelemetry SDK on the caller.
			// The interface from TextMapCarrier is not visible and we need this bridge to hand the dictionary from the caller to the propagator.
			Inject(carrier, (dict, key, value) => dict[key] = value);
		}

		public static PropagationContext ExtractFrom(string value)
		{
			var carrier = new object();
			// A null or unparsable value makes the propagator return the default context passed
			// in.
			return Propagator.Extract(default, carrier, (_, _) => new[] { value });
		}

		public static PropagationContext Extract()
		{
			var traceParentEnvVar = Environment.GetEnvironmentVariable(TraceContextEnvVar);
			
			// The env-var format currently follows that of the OpenTelemetry Context Propagation:
			// https://github.com/open-telemetry/opentelemetry-dotnet-contrib/blob/df45831cc097c5089ba4b17ffb02c84264b96d5e/src/OpenTelemetry.Context.Propagation/TraceContextPropagator.cs#L104
			// https://github.com/open-telemetry/opentelemetry-dotnet-contrib/blob/df45831cc097c5089ba4b17ffb02c84264b96d5e/src/OpenTelemetry.Context.Propagation/TraceContextPropagator.cs#L55
			return ExtractFrom(traceParentEnvVar);
		}
	}
}
