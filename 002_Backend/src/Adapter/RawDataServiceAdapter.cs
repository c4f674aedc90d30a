/*
 * Serves the raw data REST client interface in-process by turning REST-side arguments into backend
 * application types and running each call against a raw data application service built for that
 * call. Every public method runs its work in Task.Run and hands a lambda to the inherited Execute.
 * Execute supplies the connection, security context and timing object and receives an operation
 * name. Results are converted back with ToRest inside the lambda, so callers get the same REST
 * types a remote client returns. The adapter keeps no fields of its own; anything shared lives in
 * the ServiceAdapter base.
 */
namespace Zenlelio.WELVIREL.PiWeb.HttpApi.InMemory.Adapter
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Api.Common.Data.FilterString.Formatter;
	using Backend.Application.AppServices;
	using Backend.Application.AppServices.RawDataService;
	using Backend.Application.Logging;
	using Backend.Application.Security;
	using Backend.Domain.RawData;
	using Backend.Infrastructure.Thumbnails;
	using Backend.Orm;
	using Common.Extensions;
	using log4net;
	using RawDataService.Rest;
	using Rest;
	using Api.RawDataService.Filter.Conditions;
	using RawDataService = RawDataService.Rest;

	/// <summary>
	/// Adapter for the PiWeb RawData web service.
	/// </summary>
	public class RawDataServiceAdapter : ServiceAdapter, IInternalRawDataServiceRestClient
	{
		/// <summary>
		/// Only forwards the connection factory to ServiceAdapter; the connection each call runs on
		/// comes from the base class's Execute.
		/// </summary>
		public RawDataServiceAdapter(IServiceConnectionFactory serviceConnectionFactory)
			: base(serviceConnectionFactory)
		{
		}

		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.ServiceInformation> GetServiceInformation(CancellationToken cancellationToken = default(CancellationToken))
		{
			// The service information is converted to its REST form inside the lambda, so Execute
			// already returns the REST object and no further mapping is needed afterwards.
			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).ServiceInformation().ToRest(), "GetServiceInformation"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<Api.Common.Data.InterfaceVersionRange> GetInterfaceInformation(CancellationToken cancellationToken = default(CancellationToken))
		{
			// InterfaceInformation already returns the shared InterfaceVersionRange type, so no
			// ToRest conversion is applied here.
			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).InterfaceInformation(), "GetInterfaceInformation"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<InternalRawDataServiceFeatureMatrix> GetFeatureMatrix(CancellationToken cancellationToken = default(CancellationToken))
		{
			// Reads the same interface information as GetInterfaceInformation under its own
			// operation name, then wraps the returned range in the feature matrix after Execute
			// has finished.
			return Task.Run(() => new InternalRawDataServiceFeatureMatrix(Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).InterfaceInformation(), "GetFeatureMatrix")), cancellationToken);
		}

		#region RawData

		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.RawDataInformation[]> ListRawData(IEnumerable<Api.RawDataService.Rest.RawDataTargetEntity> entities, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The caller's targets are copied into an array before Task.Run, so the enumerable is
			// enumerated once on the calling thread rather than inside the background task.
			var restListParameters = new Api.RawDataService.Rest.RawDataListParameters { Targets = entities.ToArray() };
			var listParameters = Backend.Application.AppServices.RawDataService.RawDataListParameters.FromRest(restListParameters);

			// Passing null as the filter argument differs from the other listing overloads, which
			// pass an empty string when no filter is given.
			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataList(listParameters, null).ToArray().ToRest(), "ListRawData"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.RawDataInformation[]> ListRawData(Api.RawDataService.Rest.RawDataEntity entity, string[] uuids, FilterCondition filter = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			// With no filter the string stays empty; otherwise the condition is built into a
			// filter tree and formatted to text, the same steps the two Fetch overloads use.
			var filterString = "";
			if (filter != null)
			{
				filterString = new FilterTreeFormatter().FormatString(filter.BuildFilterTree());
			}

			// A null or empty uuid array lists raw data for the entity type as a whole; any uuids
			// switch to per-target listing below.
			if (uuids == null || !uuids.Any())
				return Task.Run(() => Execute(
					(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataList(entity.FromRest(), filterString).ToArray().ToRest(), "ListRawData"), cancellationToken);

			// Each uuid becomes its own target with the same entity type; for example, entity Part
			// with uuids a and b yields the targets (Part, a) and (Part, b), and the filter string
			// is applied to both.
			var listParameters = new Backend.Application.AppServices.RawDataService.RawDataListParameters
				{ Targets = uuids.Select(uuid => new Backend.Domain.RawData.RawDataTargetEntity(entity.FromRest(), uuid)).ToArray() };

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataList(listParameters, filterString).ToArray().ToRest(), "ListRawData"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.RawDataInformation[]> Fetch(RawDataService.RawDataQuery query, FilterCondition filter = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Only the query's entities are used as targets; the filter condition is formatted
			// separately below.
			var listParameters = new Backend.Application.AppServices.RawDataService.RawDataListParameters { Targets = query.Entities.FromRest() };

			var filterString = "";
			if (filter != null)
			{
				filterString = new FilterTreeFormatter().FormatString(filter.BuildFilterTree());
			}

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataList(listParameters, filterString).ToArray().ToRest(), "Fetch"), cancellationToken);
		}
		
		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.RawDataInformation[]> Fetch(RawDataService.RawDataValueQuery query, FilterCondition filter = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Only the target entities taken from the value query reach the service, together with
			// the separately formatted filter.
			var listParameters = new Backend.Application.AppServices.RawDataService.RawDataListParameters { Targets = query.GetTargetEntities().FromRest() };
			var filterString = "";
			if (filter != null)
			{
				filterString = new FilterTreeFormatter().FormatString(filter.BuildFilterTree());
			}

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataList(listParameters, filterString).ToArray().ToRest(), "Fetch"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<byte[]> GetRawData(Api.RawDataService.Rest.RawDataTargetEntity target, int rawDataKey, Guid? expectedMd5 = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Builds a single selector for one key on one target. SingleOrDefault turns an empty
			// fetch result into a null byte array and throws if more than one entry comes back.
			// expectedMd5 is not passed on to the service.
			var fetchParameters = new RawDataFetchParameters { RawDataSelector = new[] { new Backend.Application.AppServices.RawDataService.RawDataSelector(rawDataKey, target.FromRest()) } };

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataFetch(fetchParameters).SingleOrDefault()?.Data, "GetRawData"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.RawData[]> GetRawDataBulk(RawDataService.RawDataBulkQuery query, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Each REST selector is converted through the static FromRest method group before the
			// task starts.
			var fetchParameters = new RawDataFetchParameters { RawDataSelector = query.Selectors.Select(Backend.Application.AppServices.RawDataService.RawDataSelector.FromRest).ToArray() };

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataFetch(fetchParameters).ToArray().ToRest(), "GetRawDataBulk"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<Api.RawDataService.Rest.RawData[]> GetRawDataBulk(Api.RawDataService.Rest.RawDataInformation[] rawDataInformations, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Only each information's Key and Target are used to build the selector; its other
			// fields do not affect the fetch.
			var fetchParameters = new RawDataFetchParameters { RawDataSelector = rawDataInformations.Select(ri => new Backend.Application.AppServices.RawDataService.RawDataSelector(ri.Key, ri.Target.FromRest())).ToArray() };

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataFetch(fetchParameters).ToArray().ToRest(), "GetRawDataBulk"), cancellationToken);
		}

		/// <inheritdoc />
		public Task<byte[]> GetRawDataThumbnail(Api.RawDataService.Rest.RawDataTargetEntity target, int rawDataKey, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The selector is built on the calling thread; the thumbnail bytes come straight from
			// the service without conversion.
			var selector = new Backend.Application.AppServices.RawDataService.RawDataSelector(rawDataKey, target.FromRest());

			return Task.Run(() => Execute(
				(connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataThumbnail(selector), "GetRawDataThumbnail"), cancellationToken);
		}

		/// <inheritdoc />
		public Task CreateRawData(Api.RawDataService.Rest.RawDataInformation info, byte[] data, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() =>
			{
				// Setting Key to -1 is the only difference from UpdateRawData, which sends the
				// same RawDataUpdate call with whatever key the constructor derives from info.
				var updateParameters = new RawDataUpdateParameters { RawData = new Backend.Domain.RawData.RawData(info.FromRest(), data) { Key = -1 } };

				Execute((connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataUpdate(updateParameters), "CreateRawData");
			}, cancellationToken);
		}

		/// <inheritdoc />
		public Task UpdateRawData(Api.RawDataService.Rest.RawDataInformation info, byte[] data, CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.Run(() =>
			{
				// Same call as CreateRawData, but the key comes from info rather than being forced
				// to -1.
				var updateParameters = new RawDataUpdateParameters { RawData = new Backend.Domain.RawData.RawData(info.FromRest(), data) };

				Execute((connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataUpdate(updateParameters), "UpdateRawData");
			}, cancellationToken);
		}

		/// <inheritdoc />
		public Task DeleteRawData(Api.RawDataService.Rest.RawDataTargetEntity target, int? rawDataKey = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The target is converted before the task starts. A null rawDataKey is passed
			// unchanged to RawDataDelete.
			var targetEntity = target.FromRest();

			return Task.Run(() =>
			{
				Execute((connection, security, timing) => CreateRawDataService(connection, security, Log, timing).RawDataDelete(targetEntity, rawDataKey), "DeleteRawData");
			}, cancellationToken);
		}

		#endregion

		#region initialization

		/// <summary>
		/// Every Execute lambda calls this, so each request builds a new service and a new
		/// WindowsShellThumbnailBuilder bound to the same connection that the call runs on.
		/// </summary>
		[Obsolete("Use DI instead")]
		private static Backend.Application.AppServices.RawDataService.RawDataService CreateRawDataService(IQdbDataContextConnection connection, SecurityContext security, ILog log, Timing timing)
		{
			var thumbnailBuilder = new WindowsShellThumbnailBuilder(connection);
			return new Backend.Application.AppServices.RawDataService.RawDataService(connection, security, thumbnailBuilder, log, timing);
		}

		#endregion
	}
}
