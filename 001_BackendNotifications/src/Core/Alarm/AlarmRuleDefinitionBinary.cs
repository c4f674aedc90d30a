/*
 * Pairs a rule definition's uuid with its raw bytes; a null array is rejected, and the given array
 * itself is stored, not a copy.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
    public class AlarmRuleDefinitionBinary
    {
        public AlarmRuleDefinitionBinary(Guid uuid, byte[] content)
        {
            Uuid = uuid;
            Content = content ?? throw new ArgumentNullException(nameof(content));
        }

        public Guid Uuid { get; }

        public byte[] Content { get; }
    }
}
