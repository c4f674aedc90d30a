#region Using directives

using System;
using AlarmService;
using Common;
using Zenlelio.WELVIREL.PiWeb.Metrology.Configuration;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
    public static class NotableValuePolicyExtensions
    {
        private static WellKnownToleranceLimits GetLimitKey( this NotableValuePolicy notableValuePolicy, ToleranceLimitsConfiguration toleranceLimitsConfiguration )
        {
            if( toleranceLimitsConfiguration == null )
            {
                throw new ArgumentNullException( nameof( toleranceLimitsConfiguration ) );
            }

            switch( notableValuePolicy )
            {
                case NotableValuePolicy.Red:
                    return toleranceLimitsConfiguration.RedRangeLimit;

                case NotableValuePolicy.Yellow:
                    return toleranceLimitsConfiguration.YellowRangeLimit;

                default:
                    throw new ArgumentOutOfRangeException( nameof( notableValuePolicy ), notableValuePolicy, null );
            }
        }

        public static ToleranceLimits GetLimits( this NotableValuePolicy notableValuePolicy, ToleranceLimitsConfiguration toleranceLimitsConfiguration )
        {
            if( toleranceLimitsConfiguration == null )
            {
                throw new ArgumentNullException( nameof( toleranceLimitsConfiguration ) );
            }

            WellKnownToleranceLimits limitKey = GetLimitKey( notableValuePolicy, toleranceLimitsConfiguration );
            return toleranceLimitsConfiguration[limitKey];
        }
    }
}
