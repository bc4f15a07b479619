/*
 * Declares a counter read mode, a disposable reporter that gives performance information as XML or
 * text, and a disposable TraceListener wrapper with ADO and command tracing switches.
 */
using System;
using System.Diagnostics;

namespace homegrown.diagnostics {
	public enum PerformanceCounterType {
		Normal,
		DependsOn2Reads
	}

	public interface IPerfomance : IDisposable {
		string GetXmlInfo();
		string GetInfo();
		void Close();
	}

	public interface IStorageTraceListener : IDisposable {
		TraceListener TraceListener { get; }

		bool IsADOEnabled {
			get;
			set;
		}

		bool IsCommandEnabled {
			get;
			set;
		}
	}
}
