// Stand-in for the server's operation timing and logging.
using System;
using System.Diagnostics;
using log4net;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging
{
	public sealed class Timing : IDisposable
	{
		private readonly Stopwatch _Stopwatch = Stopwatch.StartNew();
		private readonly ILog _Log;
		private Exception _Exception;

		private Timing(string name, ILog log)
		{
			Name = name;
			_Log = log;
		}

		public string Name { get; }

		public static Timing MeasureFunction(string name, ILog log) => new Timing(name, log);

		public void SetException(Exception exception)
		{
			_Exception = exception;
		}

		public void Dispose()
		{
			_Stopwatch.Stop();
			if (_Exception != null)
				_Log?.Warn($"{Name} failed after {_Stopwatch.ElapsedMilliseconds} ms", _Exception);
			else
				_Log?.Debug($"{Name} took {_Stopwatch.ElapsedMilliseconds} ms");
		}
	}
}
