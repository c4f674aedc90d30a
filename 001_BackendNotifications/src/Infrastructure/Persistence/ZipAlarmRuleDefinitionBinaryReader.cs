/*
 * Loads an alarm rule definition package from raw zip bytes, which are wrapped in a memory stream
 * and read under a virtual URI built from the rule UUID. Null data throws ArgumentNullException.
 * Packaging failures are rethrown as AlarmRuleDefinitionServiceException naming the UUID.
 */
using System;
using System.IO;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Infrastructure;
using Zenlelio.WELVIREL.PiWeb.Extensions.Packaging.Core;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public class ZipAlarmRuleDefinitionBinaryReader : IAlarmRuleDefinitionBinaryReader
	{
		public AlarmRuleDefinitionPackage ReadPackage( Guid uuid, byte[] data )
		{
			if( data == null )
			{
				throw new ArgumentNullException( nameof( data ) );
			}

			try
			{
				// The stream is disposed once loading returns or throws.
				using( var stream = new MemoryStream( data ) )
				{
					var virtualUri = new Uri( $"rule-data://{uuid}" );

					return AlarmRuleDefinitionPackageLoad.FromZipStream( stream, virtualUri );
				}
			}
			catch( PackagingException e )
			{
				throw new AlarmRuleDefinitionServiceException( $"Failed to read package with uuid '{uuid}'.", e );
			}
		}
	}
}
