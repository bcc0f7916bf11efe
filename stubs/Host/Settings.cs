// Stand-in for the host inventory system, which can't be had here: settings and table look-ups
// read from the in-memory HostStore. Only the members that src/ calls.
using System;
using System.Linq;
using FASTER.Application.Common;

namespace FASTER.Application
{
    public static class ExceptionResources
    {
        public const string ObjectViewNotAllowed = "The user is not allowed to view {0}.";
    }
}

namespace FASTER.Application.Common
{
    public enum ApplicationSetting
    {
        CostingMethod = 1
    }
}

namespace FASTER.Application.FieldConfiguration
{
    public class ApplicationSettingsInfo
    {
        public int ApplicationSettingID { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The setting, or one whose ID is 0 and whose Value is null when it was never set.
        /// </summary>
        public static ApplicationSettingsInfo GetInfo(ApplicationSetting setting)
        {
            return HostStore.Find<ApplicationSettingsInfo>((int)setting) ?? new ApplicationSettingsInfo();
        }

        /// <summary>
        /// The costing method setting, or null when there is none.
        /// </summary>
        public static ApplicationSettingsInfo GetCostingInfo()
        {
            return HostStore.Find<ApplicationSettingsInfo>((int)ApplicationSetting.CostingMethod);
        }
    }
}

namespace FASTER.Application.TableLookup
{
    public class TLStoreroomInfo
    {
        public int StoreroomID { get; set; }

        public string Storeroom { get; set; }

        public decimal DefaultMarkup { get; set; }

        public static TLStoreroomInfo GetInfo(string storeroom, bool readOnly)
        {
            return HostStore.Rows<TLStoreroomInfo>().FirstOrDefault(s => s.Storeroom == storeroom) ?? new TLStoreroomInfo();
        }
    }

    public class TLPartPriceAdjustmentReasonInfo
    {
        public int PartPriceAdjustmentReasonID { get; set; }

        public string Description { get; set; }

        public static TLPartPriceAdjustmentReasonInfo GetInfo(string description)
        {
            return HostStore.Rows<TLPartPriceAdjustmentReasonInfo>().FirstOrDefault(r => r.Description == description) ?? new TLPartPriceAdjustmentReasonInfo();
        }
    }

    [Serializable]
    public class TLPartCategory : HostObject<TLPartCategory>
    {
        internal override int Key { get => PartCategoryID; set => PartCategoryID = value; }

        public int PartCategoryID { get; set; }

        public string Description { get; set; }

        private TLPartCategory()
        {
        }

        public static TLPartCategory NewTLPartCategory()
        {
            return Csla.DataPortal.Create<TLPartCategory>();
        }

        public static TLPartCategory Get(string description)
        {
            return Fetch(c => string.Equals(c.Description, description, StringComparison.OrdinalIgnoreCase));
        }
    }
}
