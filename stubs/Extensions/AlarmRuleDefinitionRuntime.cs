// Stand-in for the scripted alarm rule runtime's integration API (AlarmRuleDefinitionRuntime.Api.V2.Integration) and the
// runtime pool, which here only lends and takes back runtime objects: no script engine is part of this stand-in.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Enums;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData;

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration
{
	/// <summary>The data a scripted rule may read.</summary>
	public interface IAlarmDataService
	{
		IEnumerable<IMeasurement> GetMeasurements(IEnumerable<Guid> measurementUuids);

		IEnumerable<IInspectionPlanItem> GetCharacteristics(Guid partUuid);
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData
{
	public enum AttributeType { Int, Double, DateTime, CatalogEntry, String }

	public enum InspectionPlanItemType { Part, Characteristic }

	public interface IAttribute
	{
		ushort Key { get; }
		AttributeType AttributeType { get; }
		object Value { get; }
	}

	public interface IInspectionPlanItem
	{
		Guid Uuid { get; }
		InspectionPlanItemType Type { get; }
		bool IsEnumerated { get; }
		Guid? CatalogUuid { get; }
		bool IsCounted { get; }
		IEnumerable<string> Path { get; }
		int PartCountInPath { get; }
		IEnumerable<IAttribute> Attributes { get; }
	}

	public interface IMeasurementValue
	{
		Guid CharacteristicUuid { get; }
		IEnumerable<IAttribute> Attributes { get; }
	}

	public interface IMeasurement
	{
		Guid Uuid { get; }
		Guid PartUuid { get; }
		IEnumerable<IAttribute> Attributes { get; }
		IReadOnlyDictionary<Guid, IMeasurementValue> Values { get; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Enums
{
	public enum NotificationPriority { Low, Normal, High, Critical }
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Events
{
	public abstract class AlarmEvent
	{
		protected AlarmEvent(DateTime created, IEnumerable<Guid> measurementIds)
		{
			Created = created;
			MeasurementIds = measurementIds;
		}

		public DateTime Created { get; }
		public IEnumerable<Guid> MeasurementIds { get; }
	}

	public class MeasurementsCreatedEvent : AlarmEvent
	{
		public MeasurementsCreatedEvent(DateTime created, Guid parentPartId, IEnumerable<Guid> measurementIds) : base(created, measurementIds)
		{
			ParentPartId = parentPartId;
		}

		public Guid ParentPartId { get; }
	}

	public class MeasurementsChangedEvent : AlarmEvent
	{
		public MeasurementsChangedEvent(DateTime created, Guid parentPartId, IEnumerable<Guid> measurementIds) : base(created, measurementIds)
		{
			ParentPartId = parentPartId;
		}

		public Guid ParentPartId { get; }
	}

	public class MeasurementsDeletedEvent : AlarmEvent
	{
		public MeasurementsDeletedEvent(DateTime created, IEnumerable<Guid> measurementIds) : base(created, measurementIds)
		{ }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.Notification
{
	public class NotificationAttribute
	{
		public string Key { get; set; }
		public object Value { get; set; }
	}

	public class Notification
	{
		public string Subject { get; set; }
		public string Message { get; set; }
		public string Source { get; set; }
		public NotificationPriority Priority { get; set; }
		public IEnumerable<NotificationAttribute> NotificationAttributes { get; set; } = new NotificationAttribute[0];
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Extensions.RuntimePool.Application
{
	/// <summary>Lends runtime objects and takes them back when the lease is disposed.</summary>
	public class RuntimePool
	{
		private readonly Stack<object> _Idle = new Stack<object>();

		private sealed class Lease : IDisposable
		{
			private readonly RuntimePool _Pool;
			private object _Runtime;

			public Lease(RuntimePool pool, object runtime)
			{
				_Pool = pool;
				_Runtime = runtime;
			}

			public void Dispose()
			{
				if (_Runtime == null)
					return;
				lock (_Pool._Idle)
					_Pool._Idle.Push(_Runtime);
				_Runtime = null;
			}
		}

		public IDisposable BorrowRuntime()
		{
			lock (_Idle)
				return new Lease(this, _Idle.Count > 0 ? _Idle.Pop() : new object());
		}
	}
}
