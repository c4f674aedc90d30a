/*
 * Stores alarm rule definitions in the alarm rule definition table that the connection's model
 * exposes, and reports the definition version from the database settings. Reads return binaries
 * converted from mapping rows with ToBinary, and writes convert the other way with ToMapping.
 * Create, update and delete each open an AutoTransaction, check whether the row exists, change it
 * and then commit. Every public method turns a failure into an
 * AlarmRuleDefinitionServiceException, so callers only need to catch that one type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Tables;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Queries;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public class AlarmRuleDefinitionRepository : IAlarmRuleDefinitionRepository
	{
		/// <summary>
		/// Kept so that counts, transactions and the settings lookup all run on the same connection
		/// the table was taken from.
		/// </summary>
		private readonly IQdbDataContextConnection _Connection;
		private readonly AlarmRuleDefinitionTable _AlarmRuleDefinitionTable;

		public AlarmRuleDefinitionRepository(IQdbDataContextConnection connection)
		{
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_AlarmRuleDefinitionTable = _Connection.Model.Tables.AlarmRuleDefinition;
		}

		private AlarmRuleDefinition GetAlarmRuleDefinitionByUuid(Guid alarmRuleDefinitionUuid)
		{
			// Looks the row up by its UUID key. The callers treat a null result as "not found".
			return _AlarmRuleDefinitionTable.Select(alarmRuleDefinitionUuid);
		}

		public bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
		{
			try
			{
				var uuidIsEqualToGiven = Condition.IsEqual(_AlarmRuleDefinitionTable.Uuid, alarmRuleDefinitionUuid);

				// Counts matching IDs instead of loading the row, so existence is checked without
				// reading the stored package.
				return Aggregation<int>.Count(_AlarmRuleDefinitionTable, _AlarmRuleDefinitionTable.ID, uuidIsEqualToGiven).Execute(_Connection) > 0;
			}
			catch (Exception exception)
			{
				throw new AlarmRuleDefinitionServiceException("An error occured.", exception);
			}
		}

		public IEnumerable<AlarmRuleDefinitionBinary> GetAlarmRuleDefinitionBinaries()
		{
			try
			{
				// ToList enumerates inside the try. A lazily returned sequence would fail later,
				// at the caller, where this catch could not wrap the error.
				return _AlarmRuleDefinitionTable.Select().Select(x => x.ToBinary()).ToList();
			}
			catch (Exception e)
			{
				throw new AlarmRuleDefinitionServiceException("An error occured.", e);
			}
		}

		public AlarmRuleDefinitionBinary GetAlarmRuleDefinitionBinary(Guid alarmRuleDefinitionUuid)
		{
			try
			{
				// An unknown UUID gives null here rather than an exception, unlike update and
				// delete, which throw NotFoundException.
				return GetAlarmRuleDefinitionByUuid(alarmRuleDefinitionUuid)?.ToBinary();
			}
			catch (Exception exception)
			{
				throw new AlarmRuleDefinitionServiceException("An error occured.", exception);
			}
		}

		public void CreateAlarmRuleDefinitionBinary(AlarmRuleDefinitionBinary alarmRuleDefinitionBinary)
		{
			if (alarmRuleDefinitionBinary is null)
				throw new ArgumentNullException(nameof(alarmRuleDefinitionBinary));

			try
			{
				// Converted before the transaction opens, so a conversion error never starts a
				// transaction.
				var mappingAlarmRuleDefinition = alarmRuleDefinitionBinary.ToMapping();

				using(var transaction = AutoTransaction.BeginTransaction(_Connection))
				{
					// The check and the insert share one transaction, so the duplicate test and
					// the write belong to one unit of work.
					if(HasAlarmRuleDefinition(alarmRuleDefinitionBinary.Uuid))
						throw new ExistsException($"An alarm rule definition with id '{alarmRuleDefinitionBinary.Uuid}' already exists.");

					_AlarmRuleDefinitionTable.Insert(mappingAlarmRuleDefinition);

					transaction.Commit();
				}
			}
			catch (Exception exception)
			{
				// An exception that is already of this type is rethrown unchanged, so it is not
				// wrapped twice. One example is an exception raised by HasAlarmRuleDefinition.
				if(exception is AlarmRuleDefinitionServiceException)
					throw;
				throw new AlarmRuleDefinitionServiceException("An error occured.", exception);
			}
		}

		public void UpdateAlarmRuleDefinitionBinary(AlarmRuleDefinitionBinary alarmRuleDefinitionBinary)
		{
			if (alarmRuleDefinitionBinary is null)
				throw new ArgumentNullException(nameof(alarmRuleDefinitionBinary));

			try
			{
				using(var transaction = AutoTransaction.BeginTransaction(_Connection))
				{
					var mappingAlarmRuleDefinition = GetAlarmRuleDefinitionByUuid(alarmRuleDefinitionBinary.Uuid);
					if(mappingAlarmRuleDefinition is null)
						throw new NotFoundException($"An alarm rule definition with id '{alarmRuleDefinitionBinary.Uuid}' doesn't exist.");

					// Only the package content is replaced. The UUID and every other column of the
					// loaded row are kept as stored.
					mappingAlarmRuleDefinition.Package = alarmRuleDefinitionBinary.Content;

					_AlarmRuleDefinitionTable.Update(mappingAlarmRuleDefinition);

					transaction.Commit();
				}
			}
			catch (Exception exception)
			{
				if (exception is AlarmRuleDefinitionServiceException)
					throw;
				throw new AlarmRuleDefinitionServiceException("An error occured.", exception);
			}
		}

		public void DeleteAlarmRuleDefinitionBinary(Guid alarmRuleDefinitionUuid)
		{
			try
			{
				using(var transaction = AutoTransaction.BeginTransaction(_Connection))
				{
					if(!HasAlarmRuleDefinition(alarmRuleDefinitionUuid))
						throw new NotFoundException($"An alarm rule definition with id '{alarmRuleDefinitionUuid}' doesn't exist.");

					// Deletes by UUID once the check in the same transaction has found the row.
					_AlarmRuleDefinitionTable.Delete(alarmRuleDefinitionUuid);

					transaction.Commit();
				}
			}
			catch (Exception exception)
			{
				if (exception is AlarmRuleDefinitionServiceException)
					throw;
				throw new AlarmRuleDefinitionServiceException("An error occured.", exception);
			}
		}

		public long GetCurrentVersion()
		{
			try
			{
				// The version is read through LoadWithCaching, not by a direct query of the table.
				return DatabaseSettings.LoadWithCaching(_Connection).AlarmRuleDefinitionVersion;
			}
			catch (Exception exception)
			{
				throw new AlarmRuleDefinitionServiceException("An error occured.", exception);
			}
		}
	}
}
