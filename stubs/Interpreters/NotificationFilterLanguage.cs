// Stand-in for the platform's notification filter language interpreter: a small parser that builds the module's notification
// conditions. It is compiled into the notifications assembly (see Backend.Notifications.csproj), since the conditions live there.
// Grammar (keywords and field names ignore case):
//   expression := term ( 'or' term )*          term := factor ( 'and' factor )*
//   factor     := 'not' factor | '(' expression ')' | 'true' | 'false' | field operator value | field 'in' '[' value ( ',' value )* ']' | field 'like' value
//   operator   := '=' | '!=' | '<' | '<=' | '>' | '>='        value := 'quoted text' (a quote doubled inside) | word
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using XmlConvert = System.Xml.XmlConvert;
using XmlDateTimeSerializationMode = System.Xml.XmlDateTimeSerializationMode;
using AlarmService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Conditions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService.NotificationFilter.Operations;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage.Exceptions
{
	public class NFLException : Exception
	{
		public NFLException(string message) : base(message)
		{ }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage
{
	public interface IConditionConverter
	{
		NotificationCondition Convert(string expression);
	}

	public class ConverterSettings
	{
		public System.DateTime MinValue { get; set; } = System.DateTime.MinValue;

		public System.DateTime MaxValue { get; set; } = System.DateTime.MaxValue;

		public bool EnforceTimezoneSpecifier { get; set; }
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Interpreters.NotificationFilterLanguage.Evaluators
{
	public class DefaultConditionConverter : IConditionConverter
	{
		private static readonly Regex Token = new Regex(@"\s*(?:(?<text>'(?:[^']|'')*')|(?<op>!=|<=|>=|=|<|>|\(|\)|\[|\]|,)|(?<word>[^\s'=!<>()\[\],]+))");

		private readonly ConverterSettings _Settings;
		private List<string> _Tokens;
		private int _Position;

		public DefaultConditionConverter(ConverterSettings settings)
		{
			_Settings = settings ?? new ConverterSettings();
		}

		public NotificationCondition Convert(string expression)
		{
			_Tokens = new List<string>();
			var position = 0;
			var text = expression ?? "";
			while (position < text.Length && text.Substring(position).Trim().Length > 0)
			{
				var match = Token.Match(text, position);
				if (!match.Success || match.Index != position)
					throw new NFLException($"Unexpected character at position {position}.");
				_Tokens.Add(match.Value.Trim());
				position += match.Length;
			}

			_Position = 0;
			var condition = ParseOr();
			if (_Position < _Tokens.Count)
				throw new NFLException($"Unexpected '{_Tokens[_Position]}'.");
			return condition;
		}

		private string Peek => _Position < _Tokens.Count ? _Tokens[_Position] : null;

		private bool Accept(string token)
		{
			if (!string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase) || Peek?.StartsWith("'") == true)
				return false;
			_Position++;
			return true;
		}

		private string Next(string expected)
		{
			if (Peek == null)
				throw new NFLException($"The expression ends where {expected} is expected.");
			return _Tokens[_Position++];
		}

		private void Expect(string token)
		{
			if (!Accept(token))
				throw new NFLException($"'{token}' is expected instead of '{Peek ?? "the end"}'.");
		}

		private NotificationCondition ParseOr()
		{
			var children = new List<NotificationCondition> { ParseAnd() };
			while (Accept("or"))
				children.Add(ParseAnd());
			return children.Count == 1 ? children[0] : new OrCondition(children);
		}

		private NotificationCondition ParseAnd()
		{
			var children = new List<NotificationCondition> { ParseFactor() };
			while (Accept("and"))
				children.Add(ParseFactor());
			return children.Count == 1 ? children[0] : new AndCondition(children);
		}

		private NotificationCondition ParseFactor()
		{
			if (Accept("not"))
				return new NotCondition(ParseFactor());
			if (Accept("("))
			{
				var inner = ParseOr();
				Expect(")");
				return inner;
			}

			if (Accept("true"))
				return new StaticCondition(true);
			if (Accept("false"))
				return new StaticCondition(false);

			var field = Next("a field").ToLowerInvariant();
			var operation = Next("an operator").ToLowerInvariant();
			var values = new List<string>();
			if (operation == "in")
			{
				Expect("[");
				do
					values.Add(Unquote(Next("a value")));
				while (Accept(","));
				Expect("]");
			}
			else
				values.Add(Unquote(Next("a value")));

			return CreateCondition(field, operation, values);
		}

		private static string Unquote(string token)
		{
			return token.StartsWith("'") ? token.Substring(1, token.Length - 2).Replace("''", "'") : token;
		}

		private NotificationCondition CreateCondition(string field, string operation, List<string> values)
		{
			switch (field)
			{
				case "source": return new SourceCondition(StringOperation(operation), values);
				case "message": return new MessageCondition(StringOperation(operation), values);
				case "subject": return new SubjectCondition(StringOperation(operation), values);
				case "type": return new TypeCondition(StringOperation(operation), values);
				case "parts": return new PartsCondition(AnyOperation(operation), values.Select(ParseUuid));
				case "characteristics": return new CharacteristicsCondition(AnyOperation(operation), values.Select(ParseUuid));
				case "measurements": return new MeasurementsCondition(AnyOperation(operation), values.Select(ParseUuid));
				case "rule": return new RuleCondition(Equality(operation), values.Select(ParseUuid));
				case "uuid": return new UuidCondition(Equality(operation), values.Select(ParseUuid));
				case "readstate": return new ReadStateCondition(Comparison(operation), values.Select(ParseEnum<ReadState>));
				case "markstate": return new MarkStateCondition(Comparison(operation), values.Select(ParseEnum<MarkState>));
				case "changestate": return new ChangeStateCondition(Comparison(operation), values.Select(ParseEnum<ChangeState>));
				case "priority": return new PriorityCondition(Comparison(operation), values.Select(ParseEnum<Priority>));
				case "created": return new CreatedCondition(Comparison(operation), values.Select(ParseTimestamp));
				case "synctimestamp": return new SyncTimestampCondition(Comparison(operation), values.Select(ParseTimestamp));
				default: throw new NFLException($"Unknown field '{field}'.");
			}
		}

		private static ComparisonOperation Comparison(string operation)
		{
			switch (operation)
			{
				case "=": return ComparisonOperation.Equal;
				case "!=": return ComparisonOperation.NotEqual;
				case ">": return ComparisonOperation.GreaterThan;
				case ">=": return ComparisonOperation.GreaterThanEqual;
				case "<": return ComparisonOperation.LessThan;
				case "<=": return ComparisonOperation.LessThanEqual;
				case "in": return ComparisonOperation.Contains;
				default: throw new NFLException($"The operator '{operation}' is not allowed here.");
			}
		}

		private static StringComparisonOperation StringOperation(string operation)
		{
			return operation == "like" ? StringComparisonOperation.Wildcard : (StringComparisonOperation)System.Enum.Parse(typeof(StringComparisonOperation), Comparison(operation).ToString());
		}

		private static EqualityOperation Equality(string operation)
		{
			switch (operation)
			{
				case "=": return EqualityOperation.Equal;
				case "!=": return EqualityOperation.NotEqual;
				case "in": return EqualityOperation.Contains;
				default: throw new NFLException($"The operator '{operation}' is not allowed for uuids.");
			}
		}

		private static AnyEqualityOperation AnyOperation(string operation)
		{
			switch (operation)
			{
				case "=": return AnyEqualityOperation.Equal;
				case "in": return AnyEqualityOperation.ContainedAny;
				default: throw new NFLException($"The operator '{operation}' is not allowed for lists of uuids.");
			}
		}

		private static Guid ParseUuid(string value)
		{
			return Guid.TryParse(value, out var uuid) ? uuid : throw new NFLException($"'{value}' is not a valid uuid.");
		}

		private static T ParseEnum<T>(string value) where T : struct
		{
			return System.Enum.TryParse(value, true, out T result) && System.Enum.IsDefined(typeof(T), result) ? result : throw new NFLException($"'{value}' is not one of {string.Join(", ", System.Enum.GetNames(typeof(T)))}.");
		}

		private DateTimeOffset ParseTimestamp(string value)
		{
			System.DateTime parsed;
			try
			{
				parsed = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			catch (FormatException)
			{
				throw new NFLException($"'{value}' is not a valid date and time.");
			}

			if (_Settings.EnforceTimezoneSpecifier && parsed.Kind == DateTimeKind.Unspecified)
				throw new NFLException($"The value '{value}' is missing a timezone marker.");
			var utc = parsed.ToUniversalTime();
			if (utc < _Settings.MinValue || utc > _Settings.MaxValue)
				throw new NFLException($"The value '{value}' is out of range.");
			return new DateTimeOffset(utc);
		}
	}
}
