namespace VELVITO.ViewModels.BELSADEX.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VELVITO.ViewModels.BELSADEX.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ContactCompanyViewModel_VATNumVerify_User {
            get {
                return ResourceManager.GetString("ContactCompanyViewModel_VATNumVerify_User", resourceCulture);
            }
        }
        
        public static string ContactCompanyViewModel_VATNumVerify_Vies {
            get {
                return ResourceManager.GetString("ContactCompanyViewModel_VATNumVerify_Vies", resourceCulture);
            }
        }
        
        public static string ContactNotFound {
            get {
                return ResourceManager.GetString("ContactNotFound", resourceCulture);
            }
        }
        
        public static string DeleteCommand {
            get {
                return ResourceManager.GetString("DeleteCommand", resourceCulture);
            }
        }
        
        public static string DocNotFound {
            get {
                return ResourceManager.GetString("DocNotFound", resourceCulture);
            }
        }
        
        public static string OpenCommand {
            get {
                return ResourceManager.GetString("OpenCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddDiscardingOrderOutFlowError {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddDiscardingOrderOutFlowError", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddFlowItemServiceCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddFlowItemServiceCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddGeneralArticleByFlowStoreExternalConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddGeneralArticleByFlowStoreExternalConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddGeneralArticleOrderOutFlowCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddGeneralArticleOrderOutFlowCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddGeneralServiceOrderOutFlowCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddGeneralServiceOrderOutFlowCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_AddOrderOutFlowStoreExternalFromFlowOrderOutCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_AddOrderOutFlowStoreExternalFromFlowOrderOutCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_CancelSupplierExternalStoreInCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_CancelSupplierExternalStoreInCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_CloseDocCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_CloseDocCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_CopyOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_CopyOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_CreateSupplierExternalStoreInCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_CreateSupplierExternalStoreInCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_CreateSupplierExternalStoreInConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_CreateSupplierExternalStoreInConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_CreateSupplierExternalStoreInInfo {
            get {
                return ResourceManager.GetString("OrderOutViewModel_CreateSupplierExternalStoreInInfo", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_DeleteDocConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_DeleteDocConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_DeleteFlowCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_DeleteFlowCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_DeleteFlowConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_DeleteFlowConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_DeleteOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_DeleteOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_DiscardOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_DiscardOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_FlowWithAmountBackorderConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_FlowWithAmountBackorderConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_FlowWorkSourceRequiredConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_FlowWorkSourceRequiredConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_OpenOrderOutFlowItemDescrAltCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_OpenOrderOutFlowItemDescrAltCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_OpenOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_OpenOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_OpenPartnerVehicleInfoWarning {
            get {
                return ResourceManager.GetString("OrderOutViewModel_OpenPartnerVehicleInfoWarning", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_OrderOutFlowStoreExternalCount {
            get {
                return ResourceManager.GetString("OrderOutViewModel_OrderOutFlowStoreExternalCount", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_ResetOrderOutFlowStoreExternalCollectionCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_ResetOrderOutFlowStoreExternalCollectionCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_ResetOrderOutFlowStoreExternalCollectionConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_ResetOrderOutFlowStoreExternalCollectionConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_RestoreOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_RestoreOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_SetOrderOutFlowWorkSourceCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_SetOrderOutFlowWorkSourceCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_SwapOrderOutFlowStoreExternalCollectionCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_SwapOrderOutFlowStoreExternalCollectionCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_SwapOrderOutFlowStoreExternalCommand {
            get {
                return ResourceManager.GetString("OrderOutViewModel_SwapOrderOutFlowStoreExternalCommand", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_VATDateUpdateConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_VATDateUpdateConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_VATDateUpdateRequiredConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_VATDateUpdateRequiredConfirmation", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_VATDateUpdateWarning {
            get {
                return ResourceManager.GetString("OrderOutViewModel_VATDateUpdateWarning", resourceCulture);
            }
        }
        
        public static string OrderOutViewModel_ZeroPriceFlowsConfirmation {
            get {
                return ResourceManager.GetString("OrderOutViewModel_ZeroPriceFlowsConfirmation", resourceCulture);
            }
        }
        
        public static string PartnerCompanyEditViewModel_FindARESWarning {
            get {
                return ResourceManager.GetString("PartnerCompanyEditViewModel_FindARESWarning", resourceCulture);
            }
        }
        
        public static string PartnerCompanyEditViewModel_InitializeByARESCommand {
            get {
                return ResourceManager.GetString("PartnerCompanyEditViewModel_InitializeByARESCommand", resourceCulture);
            }
        }
        
        public static string PartnerCompanyEditViewModel_SelectOrInitializeCommand {
            get {
                return ResourceManager.GetString("PartnerCompanyEditViewModel_SelectOrInitializeCommand", resourceCulture);
            }
        }
        
        public static string SearchCommand {
            get {
                return ResourceManager.GetString("SearchCommand", resourceCulture);
            }
        }
        
        public static string WorkPlanViewModel_CreatePartnerVehicleConfirmation {
            get {
                return ResourceManager.GetString("WorkPlanViewModel_CreatePartnerVehicleConfirmation", resourceCulture);
            }
        }
        
        public static string WorkPlanViewModel_DeleteOrderOutConfirmation {
            get {
                return ResourceManager.GetString("WorkPlanViewModel_DeleteOrderOutConfirmation", resourceCulture);
            }
        }
        
        public static string WorkPlanViewModel_DeleteOrderOutInfo {
            get {
                return ResourceManager.GetString("WorkPlanViewModel_DeleteOrderOutInfo", resourceCulture);
            }
        }
        
        public static string WorkPlanViewModel_DeleteOrderOutWarning {
            get {
                return ResourceManager.GetString("WorkPlanViewModel_DeleteOrderOutWarning", resourceCulture);
            }
        }
    }
}
