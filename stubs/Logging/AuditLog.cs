// Stand-in for the server's audit log.
using log4net;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging
{
	public interface IAuditLog
	{
		void Write(string userName, string action);
	}

	public class AuditLogAdapter : IAuditLog
	{
		private readonly ILog _Log;

		public AuditLogAdapter(ILog log)
		{
			_Log = log;
		}

		public void Write(string userName, string action) => _Log?.Info($"{userName}: {action}");
	}
}
