/*
 * Defines the node types of a notification filter tree. Composite nodes (and, or, not) hold child
 * conditions, a static node holds a fixed truth value, and each value node pairs an operation with
 * a list of compare values of one type. Every sealed node implements Accept by calling the Visit
 * overload for its own type, so a visitor receives the exact node type without casting. Nodes do
 * not change after construction: children and compare values are copied into arrays, and a
 * wildcard text condition builds its regular expression once in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Operations;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Conditions
{
	/// <summary>
	/// Base of the nodes whose meaning comes only from their children. The children are reached
	/// through ChildCount and GetChild and are never handed out as a collection.
	/// </summary>
	public abstract class CompositeCondition : NotificationCondition
	{
		private readonly NotificationCondition[] _Children;

		protected CompositeCondition( IEnumerable<NotificationCondition> children )
		{
			// A snapshot taken at construction, so later changes to the caller's sequence do not
			// reach the tree. A null sequence makes ToArray throw ArgumentNullException.
			_Children = children.ToArray();
		}

		public int ChildCount => _Children.Length;

		/// <summary>
		/// Plain array indexing: an index outside 0 to ChildCount - 1 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public NotificationCondition GetChild( int index ) => _Children[ index ];
	}

	public sealed class AndCondition : CompositeCondition
	{
		public AndCondition( IEnumerable<NotificationCondition> children ) : base( children ) { }

		/// <summary>
		/// The class is sealed and this has its concrete type, so the call binds at compile time to
		/// Visit(AndCondition). Every sealed node below repeats this pattern.
		/// </summary>
		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class OrCondition : CompositeCondition
	{
		public OrCondition( IEnumerable<NotificationCondition> children ) : base( children ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class NotCondition : CompositeCondition
	{
		/// <summary>
		/// Wraps the single operand in a one-element array, so ChildCount is 1 and GetChild(0)
		/// returns the negated condition.
		/// </summary>
		public NotCondition( NotificationCondition child ) : base( new[] { child } ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class StaticCondition : NotificationCondition
	{
		public StaticCondition( bool value )
		{
			Value = value;
		}

		public bool Value { get; }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	/// <summary>
	/// Shared shape of the leaf conditions: TOperation says how to compare and TValue is the type
	/// of the values compared with. Each subclass fixes both, for example AnyEqualityOperation with
	/// Guid for parts.
	/// </summary>
	public abstract class ValueCondition<TOperation, TValue> : NotificationCondition
	{
		protected ValueCondition( TOperation operation, IEnumerable<TValue> compareValues )
		{
			Operation = operation;
			// Copied once, so the node keeps the values as they were when it was built.
			CompareValues = compareValues.ToArray();
		}

		public TOperation Operation { get; }

		public IEnumerable<TValue> CompareValues { get; }
	}

	/// <summary>
	/// A condition on a text; a <see cref="StringComparisonOperation.Wildcard"/> compares with the first value, in which '*' stands for any text and '?' for one character.
	/// </summary>
	public abstract class StringCondition : ValueCondition<StringComparisonOperation, string>
	{
		protected StringCondition( StringComparisonOperation operation, IEnumerable<string> compareValues ) : base( operation, compareValues )
		{
			// Only Wildcard gets a pattern; for every other operation CompareRegex stays null.
			// Escaping first makes all characters literal, and then the escaped star and question
			// mark become '.*' and '.'. For example, 'Temp*' becomes '^Temp.*$'. The anchors
			// require the whole text to match, IgnoreCase ignores letter case, and Singleline lets
			// '.' match line breaks. Only the first value goes into the pattern, and an empty list
			// makes First throw InvalidOperationException.
			if( operation == StringComparisonOperation.Wildcard )
				CompareRegex = new Regex( "^" + Regex.Escape( CompareValues.First() ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline );
		}

		public Regex CompareRegex { get; }
	}

	/// <summary>
	/// The four text conditions differ only in the Visit overload they select; the visitor decides
	/// which text each one is tested against.
	/// </summary>
	public sealed class SourceCondition : StringCondition
	{
		public SourceCondition( StringComparisonOperation operation, IEnumerable<string> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class MessageCondition : StringCondition
	{
		public MessageCondition( StringComparisonOperation operation, IEnumerable<string> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class SubjectCondition : StringCondition
	{
		public SubjectCondition( StringComparisonOperation operation, IEnumerable<string> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class TypeCondition : StringCondition
	{
		public TypeCondition( StringComparisonOperation operation, IEnumerable<string> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class CharacteristicsCondition : ValueCondition<AnyEqualityOperation, Guid>
	{
		public CharacteristicsCondition( AnyEqualityOperation operation, IEnumerable<Guid> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class MeasurementsCondition : ValueCondition<AnyEqualityOperation, Guid>
	{
		public MeasurementsCondition( AnyEqualityOperation operation, IEnumerable<Guid> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class PartsCondition : ValueCondition<AnyEqualityOperation, Guid>
	{
		public PartsCondition( AnyEqualityOperation operation, IEnumerable<Guid> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	/// <summary>
	/// The state conditions compare two-member enums whose values are 0 and 1 in declaration order.
	/// </summary>
	public sealed class ChangeStateCondition : ValueCondition<ComparisonOperation, ChangeState>
	{
		public ChangeStateCondition( ComparisonOperation operation, IEnumerable<ChangeState> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class MarkStateCondition : ValueCondition<ComparisonOperation, MarkState>
	{
		public MarkStateCondition( ComparisonOperation operation, IEnumerable<MarkState> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class ReadStateCondition : ValueCondition<ComparisonOperation, ReadState>
	{
		public ReadStateCondition( ComparisonOperation operation, IEnumerable<ReadState> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class CreatedCondition : ValueCondition<ComparisonOperation, DateTimeOffset>
	{
		public CreatedCondition( ComparisonOperation operation, IEnumerable<DateTimeOffset> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class SyncTimestampCondition : ValueCondition<ComparisonOperation, DateTimeOffset>
	{
		public SyncTimestampCondition( ComparisonOperation operation, IEnumerable<DateTimeOffset> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	/// <summary>
	/// Priority is compared as the AlarmService.Priority enum, not as the text carried in
	/// NotificationGetViewModel.Priority.
	/// </summary>
	public sealed class PriorityCondition : ValueCondition<ComparisonOperation, AlarmService.Priority>
	{
		public PriorityCondition( ComparisonOperation operation, IEnumerable<AlarmService.Priority> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	/// <summary>
	/// NotificationCondition.AlarmRuleUuid creates this node with EqualityOperation.Equal and a
	/// one-element list.
	/// </summary>
	public sealed class RuleCondition : ValueCondition<EqualityOperation, Guid>
	{
		public RuleCondition( EqualityOperation operation, IEnumerable<Guid> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}

	public sealed class UuidCondition : ValueCondition<EqualityOperation, Guid>
	{
		public UuidCondition( EqualityOperation operation, IEnumerable<Guid> compareValues ) : base( operation, compareValues ) { }

		public override T Accept<T>( IConditionVisitor<T> visitor ) => visitor.Visit( this );
	}
}
