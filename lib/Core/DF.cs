/*
 * Groups the string codes of columns, XML attributes, parameters, dials and views into nested
 * static classes, so callers use a constant instead of a literal. Several values must stay equal
 * to names used elsewhere in the code, or they no longer match them.
 */
namespace VELVITO.Library.Core
{
    /// <summary>
    /// Names of the columns and XML attributes common to all objects.
    /// </summary>
    public static class CommonDF
    {
        public static class Column
        {
            public const string ID = "ID";
        }

        public static class Attribute
        {
            /// <summary>
            /// IDContact and IDContactOwner are the attribute names that PartnerVehicleQuickSearch
            /// writes. PartnerInfoCollection reads IDContact from Contact elements.
            /// </summary>
            public const string IDContact = "IDContact";
            public const string IDContactOwner = "IDContactOwner";
        }
    }

    public static class CoreDF
    {
        public static class Parameter
        {
            /// <summary>
            /// This is equal to the name of the SearchedText property of VehicleWheelStoreBrowser.
            /// </summary>
            public const string SearchedText = "SearchedText";
        }
    }

    /// <summary>
    /// Codes of the configuration's dials and parameters.
    /// </summary>
    public static class ConfigurationDF
    {
        public static class Dial
        {
            public const string WorkSourceDialX = "WorkSourceDialX";
            public const string WorkSourceTypeDialX = "WorkSourceTypeDialX";
            public const string WorkTypeDialX = "WorkTypeDialX";
        }

        public static class Parameter
        {
            public const string ContactIDs = "ContactIDs";
        }
    }

    /// <summary>
    /// Codes of the host's own views and their parameters.
    /// </summary>
    public static class VECTONDF
    {
        public static class View
        {
            public const string WebBrowser = "WebBrowser";
        }

        public static class Parameter
        {
            public const string Url = "Url";
        }
    }
}

namespace VELVITO.Library.BELSADEX.Contact
{
    public static class BELSADEXContactDF
    {
        public static class Dial
        {
            public const string ContactLocationDialX = "ContactLocationDialX";
        }

        public static class Parameter
        {
            public const string IDPartnerType = "IDPartnerType";
            public const string SPZ = "SPZ";
            public const string AllowedObjectTypes = "AllowedObjectTypes";
            public const string IDContactList = "IDContactList";
        }

        public static class View
        {
            public const string PartnerVehicleEdit = "PartnerVehicleEdit";
            public const string PartnerInfo = "PartnerInfo";
        }

        public static class Attribute
        {
            /// <summary>
            /// This is equal to the SPZ attribute that PartnerVehicleQuickSearch writes on each
            /// Contact element.
            /// </summary>
            public const string SPZ = "SPZ";
        }
    }
}

namespace VELVITO.Library.BELSADEX.Sale
{
    public static class BELSADEXSaleDF
    {
        public static class Dial
        {
            /// <summary>
            /// This dial's values fill the work flag bits that WorkFlagSupport masks with 7: 0
            /// none, 1 waiting, 2 in progress and 4 done.
            /// </summary>
            public const string OrderOutWorkFlagFullDialX = "OrderOutWorkFlagFullDialX";
        }

        public static class Parameter
        {
            public const string FlowWorkCollection = "FlowWorkCollection";
            /// <summary>
            /// This parameter's name matches the allowedRoles argument of PartnerQuickSearch, where
            /// an empty or missing list allows every partner type.
            /// </summary>
            public const string AllowedRoles = "AllowedRoles";
        }

        public static class View
        {
            public const string PartnerVehicleInfoPage = "PartnerVehicleInfoPage";
        }
    }
}
