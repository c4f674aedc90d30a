/*
 * Compares the inspection plan and security modification timestamps stored in the database with
 * those recorded in the shared InspectionPlanCache, and clears the cache when either has advanced
 * or none is recorded yet.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Validates the cache of inspection plan related data.
	/// </summary>
	public class InspectionPlanCacheController : ICacheController
	{
		private readonly InspectionPlanCache _InspectionPlanCache;
		private readonly IQdbDataContextConnection _Connection;

		public InspectionPlanCacheController(InspectionPlanCache inspectionPlanCache, IQdbDataContextConnection connection)
		{
			_InspectionPlanCache = inspectionPlanCache ?? throw new ArgumentNullException(nameof(inspectionPlanCache));
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		public void RevalidateCaches()
		{
			try
			{
				DatabaseSettings databaseSettings = DatabaseSettings.Load(_Connection);
				// Converted to UTC because Invalidate rejects timestamps of any other Kind.
				DateTime inspectionPlanTimestamp = databaseSettings.LastInspectionPlanModificationTimestamp.ToUniversalTime();
				DateTime securityTimestamp = databaseSettings.LastSecurityModificationTimestamp.ToUniversalTime();

				// E.g. a cache at 10:00 and a database inspection plan timestamp of 10:05
				// invalidate and record 10:05; equal timestamps keep the entries.
				if (_InspectionPlanCache.InspectionPlanTimestamp == null || _InspectionPlanCache.SecurityTimestamp == null ||
					inspectionPlanTimestamp > _InspectionPlanCache.InspectionPlanTimestamp || securityTimestamp > _InspectionPlanCache.SecurityTimestamp)
					_InspectionPlanCache.Invalidate(inspectionPlanTimestamp, securityTimestamp);
			}
			catch (Exception)
			{
				// On any failure the cache is emptied and its timestamps cleared, so the next
				// successful run invalidates again.
				_InspectionPlanCache.Reset();
			}
		}
	}
}
