/*
 * Holds the measurements that make up one detected measured-value-status pattern and exposes them
 * read-only to the scanner and the notification builder.
 */
#region Using Directives

using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using static System.String;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.MeasuredValueStatus
{
   class MeasuredValueStatusPattern : IMeasurementPattern
   {
      /// <summary>
      /// Stores the caller's list itself without copying it, so later changes to that list show
      /// through PatternMeasurements.
      /// </summary>
      private readonly System.Collections.Generic.List<DataMeasurement> _Measurements;

      #region Construction

      internal MeasuredValueStatusPattern(System.Collections.Generic.List<DataMeasurement> measurements)
      {
         _Measurements = measurements ?? throw new ArgumentNullException(nameof(measurements));
      }
      #endregion

      #region Exposed Properties

      /// <summary>
      /// Returns the same list instance typed as read-only.
      /// </summary>
      public System.Collections.Generic.IReadOnlyList<DataMeasurement> PatternMeasurements => _Measurements;

      #endregion
   }
}
