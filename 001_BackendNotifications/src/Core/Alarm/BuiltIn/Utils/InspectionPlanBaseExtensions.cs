#region Using directives

using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService.Common.Mappings;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.PiWeb.Shared.DomainImmutable.Core.InspectionPlan;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
    public static class InspectionPlanBaseExtensions
    {
        /// <summary>
        ///     Gets the characteristic text information of an inspection plan item.<br />
        ///     An inspection plan item can be an inspection plan characteristic or an inspection plan feature.<br />
        /// </summary>
        /// <param name="characteristic">The inspection plan item to get the name and path of the characteristic from.</param>
        /// <returns>The characteristic text information.</returns>
        public static CharacteristicTextInformation GetCharacteristicTextInformation( this InspectionPlanBase characteristic )
        {
            // When the path has no name, the item's Uuid as text is passed instead, so the text
            // information still carries a name.
            return string.IsNullOrEmpty( characteristic.Path?.Name )
                       ? characteristic.Path.ToRest().GetCharacteristicTextInformation( characteristic.Uuid.ToString() )
                       : characteristic.Path.ToRest().GetCharacteristicTextInformation();
        }
    }
}
