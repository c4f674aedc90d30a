/*
 * Tests names against a user-supplied pattern whose kind is chosen once in the constructor and
 * stored as a match delegate. A trimmed null or empty pattern matches every non-null name. A
 * single pattern of the form *text*, *text or text* uses a plain contains, ends-with or
 * starts-with test, and anything else becomes a case-insensitive regular expression. Matches
 * rejects null values before calling the delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	public class NameFilter
	{
		/// <summary>
		/// These shapes need at least one character other than * and ? beside the stars, so
		/// patterns like ** or *a?b fall through to the regex branch.
		/// </summary>
		private static readonly Regex ContainsRegex = new Regex( "^\\*[^\\*\\?]+\\*$" );
		private static readonly Regex EndsWithRegex = new Regex( "^\\*[^\\*\\?]+$" );
		private static readonly Regex StartsWithRegex = new Regex( "^[^\\*\\?]+\\*$" );
		private readonly string _FilterString;
		private readonly Regex _FilterRegex;
		/// <summary>
		/// Accepting everything stays in effect when the constructor returns early for an empty
		/// pattern.
		/// </summary>
		private readonly Func<string, bool> _MatchFunction = IsAlwaysTrue;

		public NameFilter( string filterString )
		{
			_FilterString = filterString?.Trim();

			if( string.IsNullOrEmpty( _FilterString ) )
			{
				return;
			}

			// More than one ';'-separated part skips the simple shortcuts; for example *a*;*b*
			// becomes a regex alternation.
			var parts = StringListTools.Split( _FilterString, ';', '"' );

			if( parts.Count <= 1 && ContainsRegex.IsMatch( _FilterString ) )
			{
				_MatchFunction = ValueContains;
				// Both the stored text and each tested value are lowercased, so contains ignores
				// case. Example: *Bore* stores bore and matches Main_BORE_1.
				_FilterString = _FilterString.Substring( 1, _FilterString.Length - 2 ).ToLower();
			}
			else if( parts.Count <= 1 && EndsWithRegex.IsMatch( _FilterString ) )
			{
				_MatchFunction = ValueEndsWith;
				_FilterString = _FilterString.Substring( 1 );
			}
			else if( parts.Count <= 1 && StartsWithRegex.IsMatch( _FilterString ) )
			{
				_MatchFunction = ValueStartsWith;
				_FilterString = _FilterString.Substring( 0, _FilterString.Length - 1 );
			}
			else
			{
				_MatchFunction = ValueMatchesExpression;
				_FilterRegex = BuildExpression( parts, _FilterString );
			}
		}

		public bool Matches( string value )
		{
			return value != null && _MatchFunction( value );
		}

		private static Regex BuildExpression( IEnumerable<string> parts, string filterString )
		{

			// A pattern wrapped in braces is used as a raw regular expression without the braces,
			// ignoring the split parts.
			if( filterString.StartsWith( "{", StringComparison.Ordinal )
				&& filterString.EndsWith( "}", StringComparison.Ordinal ) )
			{
				return new Regex( filterString.Substring( 1, filterString.Length - 2 ), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
			}

			// Each part is converted from wildcard syntax and wrapped in a group, and the groups
			// are joined as alternatives, so matching any one part is enough.
			return new Regex( string.Join( "|", parts.Select( p => string.Format( "({0})", RegExTools.WildcardToRegex( p ) ) ) ), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
		}

		private static bool IsAlwaysTrue( string value )
		{
			return true;
		}

		private bool ValueStartsWith( string value )
		{
			return value.StartsWith( _FilterString, StringComparison.OrdinalIgnoreCase );
		}

		private bool ValueEndsWith( string value )
		{
			return value.EndsWith( _FilterString, StringComparison.OrdinalIgnoreCase );
		}

		private bool ValueContains( string value )
		{
			return value.ToLower().Contains( _FilterString );
		}

		private bool ValueMatchesExpression( string value )
		{
			return _FilterRegex?.IsMatch( value ) ?? false;
		}
	}
}
