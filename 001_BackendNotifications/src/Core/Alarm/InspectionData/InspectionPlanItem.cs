/*
 * Projects a domain inspection plan entry into the alarm-rule view of a part or characteristic.
 * The constructor copies the uuid and wraps every attribute. It then reads the characteristic type
 * attribute to decide whether the item gets a catalog uuid or the counted flag; measured items get
 * neither. It also exposes the path element values and how many of them belong to parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Attributes;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.InspectionData
{
    public class InspectionPlanItem : IInspectionPlanItem
    {
        private const ushort CharacteristicTypeKey = 12004;
        private const ushort CatalogKey = 12005;

        public InspectionPlanItem(InspectionPlanBase inspectionPlanBase)
        {
            if (inspectionPlanBase == null)
            {
                throw new ArgumentNullException(nameof(inspectionPlanBase));
            }

            Uuid = inspectionPlanBase.Uuid;

            // Any entry that is not an InspectionPlanCharacteristic is classed as a part.
            Type = inspectionPlanBase is InspectionPlanCharacteristic
                ? InspectionPlanItemType.Characteristic
                : InspectionPlanItemType.Part;

            // not sure if we should just map all attributes, but it seems to be the only sane way to add the items without mapping them all manually
            Attributes = inspectionPlanBase.Attributes.Select(a => new Attribute(a)).ToList();

            var characteristicType = GetCharacteristicType(inspectionPlanBase);

            switch (characteristicType)
            {
                case Characteristic.Type.Enumerated:
                    CatalogUuid = GetCatalogUuid(inspectionPlanBase);
                    break;
                case Characteristic.Type.Counted:
                    IsCounted = true;
                    break;
            }

            // Deferred projection of the domain path's element values.
            Path = inspectionPlanBase.Path.Select(element => element.Value);
            // For a part the whole path is counted; for a characteristic only its parent part path
            // is counted, so the characteristic's own levels are left out.
            PartCountInPath = inspectionPlanBase.Path.Type == InspectionPlanEntity.Part ? inspectionPlanBase.Path.Count : inspectionPlanBase.Path.ParentPartPath.Count;
        }

        /// <summary>
        /// A missing attribute and an integer that names no Characteristic.Type member both fall
        /// back to Measured.
        /// </summary>
        private static Characteristic.Type GetCharacteristicType(IAttributeItem attributeItem)
        {
            var characteristicType = attributeItem.GetIntAttributeValue(CharacteristicTypeKey);
            if (!characteristicType.HasValue)
            {
                return Characteristic.Type.Measured;
            }

            var enumCharacteristicType = (Characteristic.Type) characteristicType.Value;
            return Enum.IsDefined(typeof(Characteristic.Type), enumCharacteristicType) ? enumCharacteristicType : Characteristic.Type.Measured;
        }

        private static Guid? GetCatalogUuid(IAttributeItem attributeItem)
        {
            var value = attributeItem.GetAttributeValue(CatalogKey);
            // A missing or unparsable value yields null, which leaves IsEnumerated false even for
            // an enumerated characteristic.
            return value != null && Guid.TryParse(value, out var guid) ? guid : default(Guid?);
        }

        public Guid Uuid { get; }

        public InspectionPlanItemType Type { get; }

        public bool IsEnumerated => CatalogUuid.HasValue;

        public Guid? CatalogUuid { get; }

        public bool IsCounted { get; }

        public IEnumerable<string> Path { get; }

        public int PartCountInPath { get; }

        public IEnumerable<IAttribute> Attributes { get; }
    }
}
