/*
 * Maps a NotableValuePolicy onto the tolerance data it judges against. The red-range policy treats
 * only values outside the tolerance as notable and uses the red-range limits. The yellow-range
 * policy also counts values outside the control limit and uses the yellow-range limits. GetLimits
 * relies on the private GetLimitKey to pick the configured key, then indexes the configuration
 * with it. Any other policy value throws ArgumentOutOfRangeException.
 */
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
        /// <summary>
        /// Returns only the key. Which well-known limit serves as the red or yellow range is
        /// decided by the configuration.
        /// </summary>
        private static WellKnownToleranceLimits GetLimitKey( this NotableValuePolicy notableValuePolicy, ToleranceLimitsConfiguration toleranceLimitsConfiguration )
        {
            if( toleranceLimitsConfiguration == null )
            {
                throw new ArgumentNullException( nameof( toleranceLimitsConfiguration ) );
            }

            switch( notableValuePolicy )
            {
                case NotableValuePolicy.AgainstRedRange:
                    return toleranceLimitsConfiguration.RedRangeLimit;

                case NotableValuePolicy.AgainstYellowRange:
                    return toleranceLimitsConfiguration.YellowRangeLimit;

                default:
                    // Policies other than the two range policies have no limit key and fail here.
                    throw new ArgumentOutOfRangeException( nameof( notableValuePolicy ), notableValuePolicy, null );
            }
        }

        /// <summary>
        /// Yellow is the broader policy. A value outside the control limit but inside tolerance is
        /// notable under AgainstYellowRange and not under AgainstRedRange.
        /// </summary>
        public static bool IsNotable( this Metrology.ValueStatus.MeasuredValueStatus status, NotableValuePolicy notableValuePolicy )
        {
            switch( notableValuePolicy )
            {
                case NotableValuePolicy.AgainstRedRange:
                    return status == Metrology.ValueStatus.MeasuredValueStatus.OutsideTheTolerance;

                case NotableValuePolicy.AgainstYellowRange:
                    // Any other status, including one inside all limits, is not notable under this
                    // policy.
                    return status is Metrology.ValueStatus.MeasuredValueStatus.OutsideTheTolerance or Metrology.ValueStatus.MeasuredValueStatus.OutsideTheControlLimit;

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
            // The configuration's indexer turns the selected key into the actual limit values.
            return toleranceLimitsConfiguration[limitKey];
        }
    }
}
