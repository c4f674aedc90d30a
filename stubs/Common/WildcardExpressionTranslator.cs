// Stand-in for the platform's filter condition helpers (FilterConditions): wildcard translation, filter texts.
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.FilterConditions
{
	public class WildcardExpressionTranslator
	{
		private readonly char _AnyText;
		private readonly char _AnyCharacter;
		private readonly char _TargetAnyText;
		private readonly char _TargetAnyCharacter;

		private WildcardExpressionTranslator(char anyText, char anyCharacter, char targetAnyText, char targetAnyCharacter)
		{
			_AnyText = anyText;
			_AnyCharacter = anyCharacter;
			_TargetAnyText = targetAnyText;
			_TargetAnyCharacter = targetAnyCharacter;
		}

		/// <summary>'*' (any text) and '?' (one character) become '%' and '_'.</summary>
		public static WildcardExpressionTranslator UserInterfaceToDatabaseWildcardExpressionTranslator { get; } = new WildcardExpressionTranslator('*', '?', '%', '_');

		public string Translate(string expression)
		{
			var result = new StringBuilder();
			foreach (var character in expression ?? "")
				result.Append(character == _AnyText ? _TargetAnyText : character == _AnyCharacter ? _TargetAnyCharacter : character);
			return result.ToString();
		}
	}

	public static class GenericFilterConditionBuilder
	{
		/// <summary>The filter as text, e.g. "4 GreaterThan '2020-01-01' AND 5 Equal 'x'".</summary>
		public static string GenericConditionToString(GenericSearchCondition condition)
		{
			switch (condition)
			{
				case GenericSearchAnd and:
					return string.Join(" AND ", and.Conditions.Select(GenericConditionToString));
				case GenericSearchAttributeCondition attribute:
					return $"{attribute.Attribute} {attribute.Operation} '{attribute.Value}'";
				default:
					return "";
			}
		}
	}
}
