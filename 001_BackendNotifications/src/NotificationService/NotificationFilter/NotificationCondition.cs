/*
 * Provides the public entry points for building filter conditions and the visitor contract that
 * consumes them. Each static builder field wraps a factory delegate for one node type, so callers
 * write, for example, Parts.IsAnyIn(uuids) instead of constructing a PartsCondition. And joins
 * optional pieces into one tree. Any code that walks or translates a tree implements
 * IConditionVisitor and gets back a value of its chosen type from Accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Conditions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Operations;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter
{
	/// <summary>
	/// A condition of the notification filter language. Visitors turn it into a database condition or evaluate it in memory.
	/// </summary>
	public abstract class NotificationCondition
	{
		/// <summary>
		/// Each builder holds only its factory delegate and is created once, when the type is
		/// initialized.
		/// </summary>
		public static readonly AnyUuidConditionBuilder Parts = new AnyUuidConditionBuilder( ( operation, uuids ) => new PartsCondition( operation, uuids ) );

		public static readonly AnyUuidConditionBuilder Characteristics = new AnyUuidConditionBuilder( ( operation, uuids ) => new CharacteristicsCondition( operation, uuids ) );

		public static readonly AnyUuidConditionBuilder Measurements = new AnyUuidConditionBuilder( ( operation, uuids ) => new MeasurementsCondition( operation, uuids ) );

		public static readonly UuidConditionBuilder AlarmRuleUuid = new UuidConditionBuilder( ( operation, uuids ) => new RuleCondition( operation, uuids ) );

		public abstract T Accept<T>( IConditionVisitor<T> visitor );

		/// <summary>
		/// Combines the given conditions; a <c>null</c> operand stands for no restriction.
		/// </summary>
		public static NotificationCondition And( params NotificationCondition[] conditions )
		{
			// Nulls are dropped before the children are copied. And(a, null, b) gets two children,
			// while And(null) or And() yields an AndCondition with no children.
			return new AndCondition( conditions.Where( c => c != null ) );
		}
	}

	public sealed class AnyUuidConditionBuilder
	{
		private readonly Func<AnyEqualityOperation, IEnumerable<Guid>, NotificationCondition> _Create;

		/// <summary>
		/// The constructor is internal, so code outside the assembly gets builders only from the
		/// static fields of NotificationCondition.
		/// </summary>
		internal AnyUuidConditionBuilder( Func<AnyEqualityOperation, IEnumerable<Guid>, NotificationCondition> create )
		{
			_Create = create;
		}

		/// <summary>
		/// A single Guid is wrapped in a one-element array and tagged Equal rather than
		/// ContainedAny.
		/// </summary>
		public NotificationCondition IsAnyEqualTo( Guid uuid ) => _Create( AnyEqualityOperation.Equal, new[] { uuid } );

		/// <summary>
		/// The sequence is materialized before it is handed over, so a lazy query is enumerated
		/// once here.
		/// </summary>
		public NotificationCondition IsAnyIn( IEnumerable<Guid> uuids ) => _Create( AnyEqualityOperation.ContainedAny, uuids.ToArray() );
	}

	public sealed class UuidConditionBuilder
	{
		private readonly Func<EqualityOperation, IEnumerable<Guid>, NotificationCondition> _Create;

		internal UuidConditionBuilder( Func<EqualityOperation, IEnumerable<Guid>, NotificationCondition> create )
		{
			_Create = create;
		}

		public NotificationCondition IsEqualTo( Guid uuid ) => _Create( EqualityOperation.Equal, new[] { uuid } );
	}

	/// <summary>
	/// Declares one overload per sealed condition type, so a new node type needs an overload here
	/// and in every implementer. T is covariant, so a visitor returning string can be used where
	/// one returning object is expected.
	/// </summary>
	public interface IConditionVisitor<out T>
	{
		T Visit( AndCondition andCondition );
		T Visit( OrCondition orCondition );
		T Visit( NotCondition notCondition );
		T Visit( StaticCondition staticCondition );
		T Visit( SourceCondition sourceCondition );
		T Visit( MessageCondition messageCondition );
		T Visit( SubjectCondition subjectCondition );
		T Visit( TypeCondition typeCondition );
		T Visit( CharacteristicsCondition characteristicsCondition );
		T Visit( MeasurementsCondition measurementsCondition );
		T Visit( PartsCondition partsCondition );
		T Visit( ChangeStateCondition changeStateCondition );
		T Visit( MarkStateCondition markStateCondition );
		T Visit( ReadStateCondition readStateCondition );
		T Visit( CreatedCondition createdCondition );
		T Visit( SyncTimestampCondition syncTimestampCondition );
		T Visit( PriorityCondition priorityCondition );
		T Visit( RuleCondition ruleCondition );
		T Visit( UuidCondition uuidCondition );
	}
}
