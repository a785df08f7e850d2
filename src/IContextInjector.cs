/*
 * Contract for writing trace context into a carrier, either through a caller-supplied setter or
 * straight into a string dictionary.
 */
namespace Bee.Telemetry
{
	using System;
	using System.Collections.Generic;

	public interface IContextInjector
	{
		void Inject<T>(T carrier, Action<T, string, string> setter);

		void Inject(Dictionary<string, string> carrier);
	}
}
