/*
 * Evaluates a notification filter condition tree against one notification by double dispatch:
 * Satisfies calls Accept on a condition, which calls back the matching Visit overload. Logical
 * conditions recurse into their children. Leaf conditions pick one notification field and pass it,
 * with the condition's operation and compare values, to one of four evaluators: ordered
 * comparison, ordinal string comparison with wildcard, plain equality, or set tests on id
 * collections. The notification is fixed per instance, so one visitor can evaluate many conditions
 * against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Conditions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Operations;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	internal class FilteringVisitor : NotificationService.NotificationFilter.IConditionVisitor<bool>
	{
		/// <summary>
		/// The notification that every leaf condition reads from, set once in the constructor.
		/// </summary>
		private readonly Notification _Notification;

		public FilteringVisitor(Notification notification)
		{
			_Notification = notification;
		}

		public bool Satisfies(NotificationCondition condition)
		{
			// The And, Or and Not visits recurse through Satisfies, so a null child anywhere in
			// the tree also throws here.
			if (condition == null)
			{
				throw new ArgumentNullException(nameof(condition));
			}

			return SatisfiesInternal(condition);
		}

		private bool SatisfiesInternal(NotificationCondition condition)
		{
			return condition.Accept(this);
		}

		/// <summary>
		/// Contains tests membership among all compare values. Every other operation uses only the
		/// first value, and an empty list makes First throw InvalidOperationException.
		/// </summary>
		private static bool EvalComparisonOperation<T>(ComparisonOperation operation, T leftValue, IEnumerable<T> rightValues)
		{
			if (operation == ComparisonOperation.Contains)
			{
				return rightValues.Contains(leftValue);
			}

			// Comparer<T>.Default orders enums by their underlying value, so GreaterThan on
			// Priority compares the numeric priority levels.
			var compareResult = Comparer<T>.Default.Compare(leftValue, rightValues.First());

			switch (operation)
			{
				case ComparisonOperation.Equal:
					return compareResult == 0;
				case ComparisonOperation.NotEqual:
					return compareResult != 0;
				case ComparisonOperation.GreaterThan:
					return compareResult > 0;
				case ComparisonOperation.GreaterThanEqual:
					return compareResult >= 0;
				case ComparisonOperation.LessThan:
					return compareResult < 0;
				case ComparisonOperation.LessThanEqual:
					return compareResult <= 0;
				default:
					throw new InvalidOperationException($"Unknown operation type: {operation}");
			}
		}

		/// <summary>
		/// Contains and the ordered comparisons are ordinal and case-sensitive. Wildcard ignores
		/// rightValues and matches with the condition's prepared regex.
		/// </summary>
		private static bool EvalStringComparisonOperation(StringComparisonOperation operation, string leftValue, IEnumerable<string> rightValues, Regex rhsRegex)
		{
			if (operation == StringComparisonOperation.Contains)
			{
				return rightValues.Contains(leftValue, StringComparer.Ordinal);
			}

			if (operation == StringComparisonOperation.Wildcard)
			{
				// A missing regex matches only a null field. A null field never matches an
				// existing regex.
				if (rhsRegex == null)
				{
					return leftValue == null;
				}

				return leftValue != null && rhsRegex.IsMatch(leftValue);
			}

			// Ordinal comparison sorts null before any string, so a null field is LessThan every
			// non-null compare value.
			var compareResult = StringComparer.Ordinal.Compare(leftValue, rightValues.First());

			switch (operation)
			{
				case StringComparisonOperation.Equal:
					return compareResult == 0;
				case StringComparisonOperation.NotEqual:
					return compareResult != 0;
				case StringComparisonOperation.GreaterThan:
					return compareResult > 0;
				case StringComparisonOperation.GreaterThanEqual:
					return compareResult >= 0;
				case StringComparisonOperation.LessThan:
					return compareResult < 0;
				case StringComparisonOperation.LessThanEqual:
					return compareResult <= 0;
				default:
					throw new InvalidOperationException($"Unknown operation type: {operation}");
			}
		}

		/// <summary>
		/// Follows the same pattern as the ordered evaluator but supports only Contains, Equal and
		/// NotEqual.
		/// </summary>
		private static bool EvalEqualityOperation<T>(EqualityOperation operation, T leftValue, IEnumerable<T> rightValues)
		{
			if (operation == EqualityOperation.Contains)
			{
				return rightValues.Contains(leftValue);
			}

			var compareResult = Comparer<T>.Default.Compare(leftValue, rightValues.First());

			switch (operation)
			{
				case EqualityOperation.Equal:
					return compareResult == 0;
				case EqualityOperation.NotEqual:
					return compareResult != 0;
				default:
					throw new InvalidOperationException($"Unknown operation type: {operation}");
			}
		}

		/// <summary>
		/// The notification's id collection is always leftValues, and each branch tests it from a
		/// different direction.
		/// </summary>
		private static bool EvalAnyEqualityOperation(AnyEqualityOperation operation, IEnumerable<Guid> leftValues, IEnumerable<Guid> rightValues)
		{
			if (operation == AnyEqualityOperation.Equal)
			{
				// Equal means the notification's ids include the first compare value. For example,
				// ids {A, B} with compare values {B} gives true.
				return leftValues.Contains(rightValues.First());
			}

			if (operation == AnyEqualityOperation.ContainedAny)
			{
				return rightValues.ContainsAny(leftValues);
			}

			if (operation == AnyEqualityOperation.ContainedAll)
			{
				// Every compare value must be among the notification's ids. {A, B, C} against {A,
				// C} is true, against {A, D} is false, and an empty compare list is always true.
				return rightValues.All(leftValues.Contains);
			}

			throw new InvalidOperationException($"Unknown operation type: {operation}");
		}

		public bool Visit(AndCondition andCondition)
		{
			// Children are evaluated in order, and evaluation stops at the first false. An And
			// with no children is true.
			for (var idx = 0; idx < andCondition.ChildCount; ++idx)
			{
				var child = andCondition.GetChild(idx);
				if (!Satisfies(child))
				{
					return false;
				}
			}

			return true;
		}

		public bool Visit(OrCondition orCondition)
		{
			// Stops at the first true child. An Or with no children is false.
			for (var idx = 0; idx < orCondition.ChildCount; ++idx)
			{
				var child = orCondition.GetChild(idx);
				if (Satisfies(child))
				{
					return true;
				}
			}

			return false;
		}

		public bool Visit(NotCondition notCondition)
		{
			// Only the first child is evaluated; any further children are ignored.
			var child = notCondition.GetChild(0);
			return !Satisfies(child);
		}

		public bool Visit(StaticCondition staticCondition)
		{
			return staticCondition.Value;
		}

		public bool Visit(SourceCondition sourceCondition)
		{
			return EvalStringComparisonOperation(sourceCondition.Operation, _Notification.Source, sourceCondition.CompareValues, sourceCondition.CompareRegex);
		}

		public bool Visit(CharacteristicsCondition characteristicsCondition)
		{
			return EvalAnyEqualityOperation(characteristicsCondition.Operation, _Notification.CharacteristicUuids, characteristicsCondition.CompareValues);
		}

		public bool Visit(ChangeStateCondition changeStateCondition)
		{
			return EvalComparisonOperation(changeStateCondition.Operation, _Notification.ChangeState, changeStateCondition.CompareValues);
		}

		public bool Visit(CreatedCondition createdCondition)
		{
			return EvalComparisonOperation(createdCondition.Operation, _Notification.Created, createdCondition.CompareValues);
		}

		public bool Visit(MarkStateCondition markStateCondition)
		{
			return EvalComparisonOperation(markStateCondition.Operation, _Notification.MarkState, markStateCondition.CompareValues);
		}

		public bool Visit(MeasurementsCondition measurementsCondition)
		{
			return EvalAnyEqualityOperation(measurementsCondition.Operation, _Notification.MeasurementUuids, measurementsCondition.CompareValues);
		}

		public bool Visit(MessageCondition messageCondition)
		{
			return EvalStringComparisonOperation(messageCondition.Operation, _Notification.Message, messageCondition.CompareValues, messageCondition.CompareRegex);
		}

		public bool Visit(SyncTimestampCondition syncTimestampCondition)
		{
			return EvalComparisonOperation(syncTimestampCondition.Operation, _Notification.SyncTimestamp, syncTimestampCondition.CompareValues);
		}

		public bool Visit(PartsCondition partsCondition)
		{
			return EvalAnyEqualityOperation(partsCondition.Operation, _Notification.PartUuids, partsCondition.CompareValues);
		}

		public bool Visit(PriorityCondition priorityCondition)
		{
			return EvalComparisonOperation(priorityCondition.Operation, _Notification.Priority, priorityCondition.CompareValues);
		}

		public bool Visit(ReadStateCondition readStateCondition)
		{
			return EvalComparisonOperation(readStateCondition.Operation, _Notification.ReadState, readStateCondition.CompareValues);
		}

		public bool Visit(RuleCondition ruleCondition)
		{
			// Rule and Uuid conditions support only the equality operations, unlike the ordered
			// fields above.
			return EvalEqualityOperation(ruleCondition.Operation, _Notification.AlarmRuleUuid, ruleCondition.CompareValues);
		}

		public bool Visit(SubjectCondition subjectCondition)
		{
			return EvalStringComparisonOperation(subjectCondition.Operation, _Notification.Subject, subjectCondition.CompareValues, subjectCondition.CompareRegex);
		}

		public bool Visit(TypeCondition typeCondition)
		{
			return EvalStringComparisonOperation(typeCondition.Operation, _Notification.Type, typeCondition.CompareValues, typeCondition.CompareRegex);
		}

		public bool Visit(UuidCondition uuidCondition)
		{
			return EvalEqualityOperation(uuidCondition.Operation, _Notification.Uuid, uuidCondition.CompareValues);
		}
	}
}
