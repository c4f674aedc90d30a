/*
 * Translates a tree of notification filter conditions into an ORM Condition by acting as its
 * visitor. BuildSqlCondition hands the root to Accept, and each node calls back the Visit overload
 * for its own type. And, Or and Not nodes recurse into their children. Each leaf picks a
 * notification column and passes its operation and values to a BuildConditionInternal overload
 * chosen by the operation's enum type. Parts, characteristics and measurements are matched through
 * subselects from linked tables back to the notification ID. The builder keeps only readonly table
 * references fetched at construction and holds no per-call state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Conditions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Operations;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Notifications.Tables;
using Zenlelio.WELVIREL.PiWeb.ORM.Conditions;
using Zenlelio.WELVIREL.PiWeb.ORM.Schemas;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.FilterConditions;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public class NotificationSqlConditionBuilder : IConditionVisitor<Condition>
	{
		/// <summary>
		/// These are the column sources for every Visit method; the part, characteristic and
		/// measurement tables are reached only through subselects keyed on their NotificationID
		/// column.
		/// </summary>
		private readonly NotificationTable _NotificationTable;
		private readonly NotificationPartTable _NotificationPartTable;
		private readonly NotificationCharacteristicTable _NotificationCharacteristicTable;
		private readonly NotificationMeasurementTable _NotificationMeasurementTable;

		public NotificationSqlConditionBuilder( QdbModel qdbModel )
		{
			_NotificationTable = qdbModel.Tables.Notification;
			_NotificationPartTable = qdbModel.Tables.NotificationPart;
			_NotificationCharacteristicTable = qdbModel.Tables.NotificationCharacteristic;
			_NotificationMeasurementTable = qdbModel.Tables.NotificationMeasurement;
		}

		/// <summary>
		/// Accept calls back the Visit overload for the root's concrete type, and logical nodes
		/// then translate their children recursively through this same instance.
		/// </summary>
		public Condition BuildSqlCondition( NotificationCondition notificationCondition )
		{
			return notificationCondition.Accept( this );
		}

		/// <summary>
		/// Each single-value operation reads only the first value and ignores the rest, so Equal
		/// with ["a", "b"] compares only "a"; an empty sequence makes First throw
		/// InvalidOperationException. Contains passes the whole sequence and compares
		/// case-insensitively.
		/// </summary>
		private static Condition BuildConditionInternal( TableColumn column, StringComparisonOperation operation, IEnumerable<string> values )
		{
			switch( operation )
			{
				case StringComparisonOperation.Equal:
					{
						var first = values.First();
						return Condition.IsEqual( column, first, true );
					}
				case StringComparisonOperation.NotEqual:
					{
						var first = values.First();
						return Condition.IsNotEqual( column, first, true );
					}
				case StringComparisonOperation.GreaterThan:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.Greater, true );
					}
				case StringComparisonOperation.GreaterThanEqual:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.GreaterOrEqual, true );
					}
				case StringComparisonOperation.LessThan:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.Less, true );
					}
				case StringComparisonOperation.LessThanEqual:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.LessOrEqual, true );
					}
				case StringComparisonOperation.Wildcard:
					{
						// Transform the user interface wildcard into the database wildcard.
						var wildcard = values.First();
						// Only the first value is translated and matched; the match is
						// case-insensitive, whereas Equal and the ordered comparisons here pass no
						// case mode.
						var databaseWildcard = WildcardExpressionTranslator.UserInterfaceToDatabaseWildcardExpressionTranslator.Translate( wildcard );
						return Condition.StringMatch( column, databaseWildcard, StringMatchMode.Exact,
							StringCaseMode.CaseInsensitive, true );
					}
				case StringComparisonOperation.Contains:
					{
						return Condition.Contains( column, values, true, StringCaseMode.CaseInsensitive );
					}
				default:
					// An enum value outside the handled cases, such as one cast from an unknown
					// integer, ends here and throws.
					throw new ArgumentOutOfRangeException( "operation", operation, null );
			}
		}

		/// <summary>
		/// This overload serves non-string columns; callers box their values with
		/// Cast&lt;object&gt; to reach it. As with strings, only Contains uses more than the first
		/// value, and it passes no case mode.
		/// </summary>
		private static Condition BuildConditionInternal( TableColumn column, ComparisonOperation operation, IEnumerable<object> values )
		{
			switch( operation )
			{
				case ComparisonOperation.Equal:
					{
						var first = values.First();
						return Condition.IsEqual( column, first, true );
					}
				case ComparisonOperation.NotEqual:
					{
						var first = values.First();
						return Condition.IsNotEqual( column, first, true );
					}
				case ComparisonOperation.GreaterThan:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.Greater, true );
					}
				case ComparisonOperation.GreaterThanEqual:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.GreaterOrEqual, true );
					}
				case ComparisonOperation.LessThan:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.Less, true );
					}
				case ComparisonOperation.LessThanEqual:
					{
						var first = values.First();
						return Condition.Compare( column, first, CompareMode.LessOrEqual, true );
					}
				case ComparisonOperation.Contains:
					{
						return Condition.Contains( column, values, true );
					}
				default:
					throw new ArgumentOutOfRangeException( "operation", operation, null );
			}
		}

		/// <summary>
		/// This is the reduced set for columns that support only equality and set membership;
		/// ordered comparisons are not available through this enum.
		/// </summary>
		private static Condition BuildConditionInternal( TableColumn column, EqualityOperation operation, IEnumerable<object> values )
		{
			switch( operation )
			{
				case EqualityOperation.Equal:
					{
						var first = values.First();
						return Condition.IsEqual( column, first, true );
					}
				case EqualityOperation.NotEqual:
					{
						var first = values.First();
						return Condition.IsNotEqual( column, first, true );
					}
				case EqualityOperation.Contains:
					{
						return Condition.Contains( column, values, true );
					}
				default:
					throw new ArgumentOutOfRangeException( "operation", operation, null );
			}
		}

		/// <summary>
		/// Here idColumn is the link table's notification ID and valueColumn is the linked UUID, so
		/// each branch yields a subselect tied to _NotificationTable.ID. Equal uses only the first
		/// value. ContainedAll builds one subselect per value and joins them with And, so every
		/// value must match: parts {A, B} give two subselects. Any other operation uses one
		/// subselect with Contains over all the values.
		/// </summary>
		private Condition BuildAnyConditionInternal(
			TableColumn idColumn,
			TableColumn valueColumn,
			AnyEqualityOperation operation,
			IEnumerable<Guid> compareValues )
		{
			switch( operation )
			{
				case AnyEqualityOperation.Equal:
				{
					return Condition.Subselect( _NotificationTable.ID,
						idColumn,
						Condition.IsEqual( valueColumn, compareValues.First(), true ) );
				}
				case AnyEqualityOperation.ContainedAll:
				{
					return Condition.And( compareValues.Select( value => Condition.Subselect( _NotificationTable.ID,
						idColumn,
						Condition.IsEqual( valueColumn, value, true ) ) ).ToArray() );
				}
				// Unlike the BuildConditionInternal overloads, an unlisted operation does not
				// throw here; it falls into the Contains branch.
				default:
				{
					return Condition.Subselect( _NotificationTable.ID,
						idColumn,
						Condition.Contains( valueColumn, compareValues, true ) );
				}
			}
		}

		/// <summary>
		/// Null children are skipped rather than rejected, and the remaining translations keep
		/// their child order. If every child is null, And receives an empty array.
		/// </summary>
		public Condition Visit( AndCondition andCondition )
		{
			var conditions = new List<Condition>();
			for( var i = 0; i < andCondition.ChildCount; i++ )
			{
				var child = andCondition.GetChild( i );
				if( child == null )
				{
					continue;
				}

				conditions.Add( child.Accept( this ) );
			}

			return Condition.And( conditions.ToArray() );
		}

		/// <summary>
		/// This mirrors the And visitor: null children are skipped and the rest are combined with
		/// Or.
		/// </summary>
		public Condition Visit( OrCondition orCondition )
		{
			var conditions = new List<Condition>();
			for( var i = 0; i < orCondition.ChildCount; i++ )
			{
				var child = orCondition.GetChild( i );
				if( child == null )
				{
					continue;
				}

				conditions.Add( child.Accept( this ) );
			}

			return Condition.Or( conditions.ToArray() );
		}

		/// <summary>
		/// Only child 0 is read. A null child throws ArgumentException instead of being skipped as
		/// in And and Or.
		/// </summary>
		public Condition Visit( NotCondition notCondition )
		{
			var child = notCondition.GetChild( 0 );

			if( child == null )
			{
				throw new ArgumentException( "Not condition should not contain null subcondition." );
			}

			return Condition.Not( child.Accept( this ) );
		}

		/// <summary>
		/// A static node becomes a constant condition, without touching any column.
		/// </summary>
		public Condition Visit( StaticCondition staticCondition )
		{
			return staticCondition.Value ? Condition.True : Condition.False;
		}

		public Condition Visit( SourceCondition sourceCondition )
		{
			return BuildConditionInternal( _NotificationTable.Source,
				sourceCondition.Operation, sourceCondition.CompareValues );
		}

		public Condition Visit( ChangeStateCondition changeStateCondition )
		{
			// Cast<object> boxes the typed compare values so that they fit the object-based
			// overload.
			return BuildConditionInternal( _NotificationTable.ChangeStatus,
				changeStateCondition.Operation, changeStateCondition.CompareValues.Cast<object>() );
		}

		public Condition Visit( CharacteristicsCondition characteristicsCondition )
		{
			return BuildAnyConditionInternal( _NotificationCharacteristicTable.NotificationID, _NotificationCharacteristicTable.CharacteristicUuid,
				characteristicsCondition.Operation, characteristicsCondition.CompareValues );
		}

		public Condition Visit( CreatedCondition createdCondition )
		{
			// Each DateTimeOffset is reduced to its UtcDateTime first, so two offsets naming the
			// same instant produce the same comparison value.
			return BuildConditionInternal( _NotificationTable.Created,
				createdCondition.Operation, createdCondition.CompareValues.Select( c => c.UtcDateTime ).Cast<object>() );
		}

		public Condition Visit( MarkStateCondition markStateCondition )
		{
			return BuildConditionInternal( _NotificationTable.MarkStatus,
				markStateCondition.Operation, markStateCondition.CompareValues.Cast<object>() );
		}

		public Condition Visit( MeasurementsCondition measurementsCondition )
		{
			return BuildAnyConditionInternal( _NotificationMeasurementTable.NotificationID, _NotificationMeasurementTable.MeasurementUuid,
				measurementsCondition.Operation, measurementsCondition.CompareValues );
		}

		public Condition Visit( MessageCondition messageCondition )
		{
			return BuildConditionInternal( _NotificationTable.Message,
				messageCondition.Operation, messageCondition.CompareValues );
		}

		/// <summary>
		/// Every value is checked before any condition is built, so a single out-of-range timestamp
		/// throws ArgumentException and no condition is returned.
		/// </summary>
		public Condition Visit( SyncTimestampCondition syncTimestampCondition )
		{
			foreach( var compareValue in syncTimestampCondition.CompareValues )
			{
				if( !SqlServerDateTimeTools.CheckValueRange( compareValue.UtcDateTime ) )
				{
					throw new ArgumentException( $"The date and time value '{compareValue:O}' is not within the valid range " +
												 "from '1773-01-01T00:00:00.000Z' to '9999-12-31T23:59:59.997Z'" );
				}
			}

			// The same UTC conversion as for Created is applied, here compared against
			// ModifiedDate.
			return BuildConditionInternal( _NotificationTable.ModifiedDate,
				syncTimestampCondition.Operation, syncTimestampCondition.CompareValues.Select( c => c.UtcDateTime ).Cast<object>() );
		}

		public Condition Visit( PartsCondition partsCondition )
		{
			// Parts use the same subselect scheme as characteristics and measurements, through the
			// part link table.
			return BuildAnyConditionInternal( _NotificationPartTable.NotificationID, _NotificationPartTable.PartUuid,
				partsCondition.Operation, partsCondition.CompareValues );
		}

		public Condition Visit( PriorityCondition priorityCondition )
		{
			return BuildConditionInternal( _NotificationTable.Priority, priorityCondition.Operation,
				priorityCondition.CompareValues.Cast<object>() );
		}

		public Condition Visit( ReadStateCondition readStateCondition )
		{
			return BuildConditionInternal( _NotificationTable.ReadStatus,
				readStateCondition.Operation, readStateCondition.CompareValues.Cast<object>() );
		}

		public Condition Visit( RuleCondition ruleCondition )
		{
			return BuildConditionInternal( _NotificationTable.AlarmRuleUuid,
				ruleCondition.Operation, ruleCondition.CompareValues.Cast<object>() );
		}

		public Condition Visit( SubjectCondition subjectCondition )
		{
			// Subject and Type go through the string overload, so they also support Wildcard and
			// case-insensitive Contains.
			return BuildConditionInternal( _NotificationTable.Subject,
				subjectCondition.Operation, subjectCondition.CompareValues );
		}

		public Condition Visit( TypeCondition typeCondition )
		{
			return BuildConditionInternal( _NotificationTable.Type,
				typeCondition.Operation, typeCondition.CompareValues );
		}

		public Condition Visit( UuidCondition uuidCondition )
		{
			return BuildConditionInternal( _NotificationTable.Uuid,
				uuidCondition.Operation, uuidCondition.CompareValues.Cast<object>() );
		}
	}
}
