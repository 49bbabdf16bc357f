namespace FenneTor.Resx {
    using System.Reflection;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin Studio", "5.10.1.16")]
    public class AddMembersToGroupResxCulture {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        public AddMembersToGroupResxCulture() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FenneTor.Resx.AddMembersToGroupResx", typeof(FenneTor.Views.MainPage).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }


        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}


		/// <summary>
        ///   Looks up a localized string similar to Scan Code.
        /// </summary>
        public static string AddMembersToGroupScanCode {
            get {
                return ResourceManager.GetString("AddMembersToGroupScanCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose File.
        /// </summary>
        public static string ImportCsvChooseFile {
            get {
                return ResourceManager.GetString("ImportCsvChooseFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scan code.
        /// </summary>
        public static string ImportCsvScanCode {
            get {
                return ResourceManager.GetString("ImportCsvScanCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Members To Group.
        /// </summary>
        public static string PageTitleAddMembersToGroup {
            get {
                return ResourceManager.GetString("PageTitleAddMembersToGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Group.
        /// </summary>
        public static string PageTitleDeleteGroup {
            get {
                return ResourceManager.GetString("PageTitleDeleteGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit Group.
        /// </summary>
        public static string PageTitleEditGroup {
            get {
                return ResourceManager.GetString("PageTitleEditGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Home.
        /// </summary>
        public static string PageTitleHome {
            get {
                return ResourceManager.GetString("PageTitleHome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Device Finder.
        /// </summary>
        public static string PageTitleNewDeviceFinder {
            get {
                return ResourceManager.GetString("PageTitleNewDeviceFinder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Media.
        /// </summary>
        public static string PageTitleNewMedia {
            get {
                return ResourceManager.GetString("PageTitleNewMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parts.
        /// </summary>
        public static string PageTitleNewParts {
            get {
                return ResourceManager.GetString("PageTitleNewParts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New Task.
        /// </summary>
        public static string PageTitleNewTask {
            get {
                return ResourceManager.GetString("PageTitleNewTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PM.
        /// </summary>
        public static string PageTitleNewTaskPm {
            get {
                return ResourceManager.GetString("PageTitleNewTaskPm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify Service Access.
        /// </summary>
        public static string PageTitleNewVerifyServiceID {
            get {
                return ResourceManager.GetString("PageTitleNewVerifyServiceID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove Members From Group.
        /// </summary>
        public static string PageTitleRemoveMembersFromGroup {
            get {
                return ResourceManager.GetString("PageTitleRemoveMembersFromGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Groups.
        /// </summary>
        public static string PageTitleViewAllGroups {
            get {
                return ResourceManager.GetString("PageTitleViewAllGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Group Details.
        /// </summary>
        public static string PageTitleViewGroupDetails {
            get {
                return ResourceManager.GetString("PageTitleViewGroupDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View Group Members.
        /// </summary>
        public static string PageTitleViewGroupMembers {
            get {
                return ResourceManager.GetString("PageTitleViewGroupMembers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SMART™.
        /// </summary>
        public static string SmartTitle {
            get {
                return ResourceManager.GetString("SmartTitle", resourceCulture);
            }
        }
    }
}
