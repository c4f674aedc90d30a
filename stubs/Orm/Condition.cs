// Stand-in for the ORM's condition trees: the same factory methods, evaluated in memory against stored rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.ORM;
using Zenlelio.WELVIREL.PiWeb.ORM.Schemas;
using Zenlelio.WELVIREL.PiWeb.ORM.Tables;

namespace Zenlelio.WELVIREL.PiWeb.ORM.Schemas
{
	public enum StringMatchMode
	{
		Exact,
		Contains,
		StartsWith,
		EndsWith
	}

	public enum StringCaseMode
	{
		CaseSensitive,
		CaseInsensitive
	}
}

namespace Zenlelio.WELVIREL.PiWeb.ORM
{
	/// <summary>Compares stored values as a database does: enums by their number, strings ordinally, DateTimeOffsets in UTC.</summary>
	public sealed class ValueComparer : IComparer<object>, IEqualityComparer<object>
	{
		public static readonly ValueComparer Default = new ValueComparer(false);
		public static readonly ValueComparer IgnoreCase = new ValueComparer(true);

		private readonly bool _IgnoreCase;

		private ValueComparer(bool ignoreCase)
		{
			_IgnoreCase = ignoreCase;
		}

		private static object Normalize(object value)
		{
			switch (value)
			{
				case Enum e: return Convert.ToInt64(e);
				case DateTimeOffset d: return d.UtcDateTime;
				case int or long or short or ushort or uint or byte or sbyte: return Convert.ToInt64(value);
				case float or double or decimal: return Convert.ToDouble(value);
				default: return value;
			}
		}

		public int Compare(object x, object y)
		{
			x = Normalize(x);
			y = Normalize(y);
			if (x == null || y == null)
				return x == null ? y == null ? 0 : -1 : 1;
			if (x is string sx && y is string sy)
				return string.Compare(sx, sy, _IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
			if (x is long && y is double || x is double && y is long)
				return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
			if (x.GetType() != y.GetType())
				return string.CompareOrdinal(x.ToString(), y.ToString());
			return ((IComparable)x).CompareTo(y);
		}

		public new bool Equals(object x, object y) => Compare(x, y) == 0;

		public int GetHashCode(object obj)
		{
			var value = Normalize(obj);
			return value is string s && _IgnoreCase ? StringComparer.OrdinalIgnoreCase.GetHashCode(s) : value?.GetHashCode() ?? 0;
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.ORM.Conditions
{
	public enum CompareMode
	{
		Smaller,
		Less = Smaller,
		LessOrEqual,
		Greater,
		GreaterOrEqual
	}

	public sealed class ColumnReference
	{
		internal ColumnReference(TableColumn column)
		{
			Column = column;
		}

		public TableColumn Column { get; }
	}

	public abstract class Condition
	{
		public static readonly Condition True = new ConstantCondition(true);
		public static readonly Condition False = new ConstantCondition(false);

		internal abstract bool Matches(object row);

		public static Condition And(params Condition[] conditions) => new AllCondition(conditions);

		public static Condition Or(params Condition[] conditions) => new AnyCondition(conditions);

		public static Condition Not(Condition condition) => new NegatedCondition(condition);

		public static Condition IsEqual(TableColumn column, object value, bool ignoreCase = false) => new IsEqualCondition(column, value, ignoreCase);

		public static Condition IsNotEqual(TableColumn column, object value, bool ignoreCase = false) => new IsNotEqualCondition(column, value, ignoreCase);

		public static Condition Compare(TableColumn column, object value, CompareMode mode, bool ignoreCase = false) => new CompareCondition(column, value, mode, ignoreCase);

		public static Condition Contains<T>(TableColumn column, IEnumerable<T> values, bool ignoreCase = false, StringCaseMode caseMode = StringCaseMode.CaseSensitive)
			=> new ContainsCondition(column, values.Cast<object>(), ignoreCase || caseMode == StringCaseMode.CaseInsensitive);

		/// <summary>A match against a database wildcard pattern ('%' any run, '_' one character).</summary>
		public static Condition StringMatch(TableColumn column, string pattern, StringMatchMode matchMode, StringCaseMode caseMode, bool ignoreCase = false)
		{
			var expression = Regex.Escape(pattern ?? "").Replace("%", ".*").Replace("_", ".");
			expression = matchMode switch
			{
				StringMatchMode.Contains => ".*" + expression + ".*",
				StringMatchMode.StartsWith => expression + ".*",
				StringMatchMode.EndsWith => ".*" + expression,
				_ => expression
			};
			var options = caseMode == StringCaseMode.CaseInsensitive || ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
			return new PredicateCondition(column, v => v is string s && Regex.IsMatch(s, "^" + expression + "$", options | RegexOptions.Singleline));
		}

		public static Condition UserNameStringMatch(TableColumn column, string userName, bool ignoreCase) => IsEqual(column, userName ?? "", ignoreCase);

		/// <summary><paramref name="outerColumn"/> IN (SELECT <paramref name="innerColumn"/> FROM its table WHERE <paramref name="innerCondition"/>); the inner select runs once per condition.</summary>
		public static Condition Subselect(TableColumn outerColumn, TableColumn innerColumn, Condition innerCondition)
		{
			var innerValues = new Lazy<HashSet<object>>(() => new HashSet<object>(innerColumn.Table.StoredRows.Where(innerCondition.Matches).Select(innerColumn.GetValue), ValueComparer.Default));
			return new PredicateCondition(outerColumn, v => innerValues.Value.Contains(v));
		}

		public override bool Equals(object obj) => ReferenceEquals(this, obj);

		public override int GetHashCode() => base.GetHashCode();
	}

	public sealed class ConstantCondition : Condition
	{
		internal ConstantCondition(bool value)
		{
			Value = value;
		}

		public bool Value { get; }

		internal override bool Matches(object row) => Value;
	}

	public sealed class AllCondition : Condition
	{
		internal AllCondition(Condition[] conditions)
		{
			Conditions = conditions.Where(c => c != null).ToArray();
		}

		public Condition[] Conditions { get; }

		internal override bool Matches(object row) => Conditions.All(c => c.Matches(row));
	}

	public sealed class AnyCondition : Condition
	{
		internal AnyCondition(Condition[] conditions)
		{
			Conditions = conditions.Where(c => c != null).ToArray();
		}

		public Condition[] Conditions { get; }

		internal override bool Matches(object row) => Conditions.Any(c => c.Matches(row));
	}

	public sealed class NegatedCondition : Condition
	{
		internal NegatedCondition(Condition condition)
		{
			Condition = condition;
		}

		public Condition Condition { get; }

		internal override bool Matches(object row) => !Condition.Matches(row);
	}

	public abstract class ColumnCondition : Condition
	{
		protected ColumnCondition(TableColumn column)
		{
			Column = new ColumnReference(column);
		}

		public ColumnReference Column { get; }

		internal override bool Matches(object row) => Matches(Column.Column.GetValue(row), row);

		protected abstract bool Matches(object value, object row);
	}

	public sealed class IsEqualCondition : ColumnCondition
	{
		private readonly object _Value;
		private readonly ValueComparer _Comparer;

		internal IsEqualCondition(TableColumn column, object value, bool ignoreCase) : base(column)
		{
			_Value = value;
			_Comparer = ignoreCase ? ValueComparer.IgnoreCase : ValueComparer.Default;
		}

		protected override bool Matches(object value, object row) => _Comparer.Equals(value, _Value);
	}

	public sealed class IsNotEqualCondition : ColumnCondition
	{
		private readonly object _Value;
		private readonly ValueComparer _Comparer;

		internal IsNotEqualCondition(TableColumn column, object value, bool ignoreCase) : base(column)
		{
			_Value = value;
			_Comparer = ignoreCase ? ValueComparer.IgnoreCase : ValueComparer.Default;
		}

		protected override bool Matches(object value, object row) => !_Comparer.Equals(value, _Value);
	}

	public sealed class CompareCondition : ColumnCondition
	{
		private readonly object _Value;
		private readonly CompareMode _Mode;
		private readonly ValueComparer _Comparer;

		internal CompareCondition(TableColumn column, object value, CompareMode mode, bool ignoreCase) : base(column)
		{
			_Value = value;
			_Mode = mode;
			_Comparer = ignoreCase ? ValueComparer.IgnoreCase : ValueComparer.Default;
		}

		protected override bool Matches(object value, object row)
		{
			var result = _Comparer.Compare(value, _Value);
			return _Mode switch
			{
				CompareMode.Smaller => result < 0,
				CompareMode.LessOrEqual => result <= 0,
				CompareMode.Greater => result > 0,
				_ => result >= 0
			};
		}
	}

	public sealed class ContainsCondition : ColumnCondition
	{
		private readonly HashSet<object> _Values;

		internal ContainsCondition(TableColumn column, IEnumerable<object> values, bool ignoreCase) : base(column)
		{
			_Values = new HashSet<object>(values, ignoreCase ? ValueComparer.IgnoreCase : ValueComparer.Default);
		}

		protected override bool Matches(object value, object row) => _Values.Contains(value);
	}

	public sealed class PredicateCondition : ColumnCondition
	{
		private readonly Func<object, bool> _Predicate;

		internal PredicateCondition(TableColumn column, Func<object, bool> predicate) : base(column)
		{
			_Predicate = predicate;
		}

		protected override bool Matches(object value, object row) => _Predicate(value);
	}
}
