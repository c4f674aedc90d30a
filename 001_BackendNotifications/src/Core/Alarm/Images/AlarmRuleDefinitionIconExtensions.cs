/*
 * Loads alarm rule definition icons from resources embedded in the executing assembly, matching a
 * resource by the end of its name. The default bell icon goes through the same path.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using log4net;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Images
{
	public static class AlarmRuleDefinitionIconExtensions
	{
		private static readonly ILog Log = LogManager.GetLogger( typeof( AlarmRuleDefinitionIconExtensions ) );

		public const string DefaultAlarmRuleDefinitionIconPath = "Images.alarm_bell.png";

		public static ImmutableArray<byte> GetAlarmRuleDefinitionDefaultIcon()
		{
			return ReadImage( DefaultAlarmRuleDefinitionIconPath );
		}

		public static ImmutableArray<byte> ReadImage( string path )
		{
			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			try
			{
				// Single throws when no resource name, or more than one, ends with the path. The
				// catch logs that and returns a default array instead of throwing.
				var resourceName = assembly.GetManifestResourceNames().Single( str => str.EndsWith( path ) );
				using ( var stream = assembly.GetManifestResourceStream( resourceName ) )
				using ( var memoryStream = new MemoryStream() )
				{
					stream?.CopyTo( memoryStream );
					return memoryStream.ToArray().ToImmutableArray();
				}
			}
			catch ( Exception ex )
			{
				Log.Error( ex.Message );
				return default;
			}
		}
	}
}
