// Stand-in for the platform's wildcard translation (FilterConditions): user interface wildcards to database wildcards.
using System.Text;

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
}
