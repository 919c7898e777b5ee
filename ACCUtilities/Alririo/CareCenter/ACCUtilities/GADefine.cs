/*
 * Holds fixed analytics identifiers: four nested enums (AppName, KeyName, ActionName, ActionValue)
 * and a static dictionary that maps KeyName member names to index text. Nothing in the code links
 * the enums; a caller picks one member from each, and for a key it can look up the index by the
 * member's name. KeyIndex_mapping has one entry for each of the 18 KeyName members, so a member
 * added to KeyName needs a matching entry there.
 */
using System.Collections.Generic;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Analytics identifiers. The names of the enum members are the keys sent, so renaming a member
    /// changes the reported data.
    /// </summary>
    public class GADefine
    {
        /// <summary>
        /// The class holds only static data and nested types, so an instance carries no state, and
        /// KeyIndex_mapping can be read without one.
        /// </summary>
        public GADefine() { }

        /// <summary>
        /// Maps KeyName member names to an index text. The index is not unique; for example
        /// "My_System", "Tune_up" and "Support" all map to "1". Looking up a KeyName that is
        /// missing here throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> KeyIndex_mapping = new Dictionary<string, string>
        {
            { "NULL", "0" },
            { "UnSet", "0" },
            { "MainUI", "1" },
            { "Tab", "2" },
            { "My_System", "1" },
            { "Health_Monitor", "2" },
            { "Tune_up", "1" },
            { "Recovery_Management", "2" },
            { "Software_Assembler", "2" },
            { "AOM_Agent", "1" },
            { "Update", "2" },
            { "Control_Panel", "3" },
            { "Support", "1" },
            { "Checkup", "2" },
            { "Notification", "1" },
            { "Setting", "3" },
            { "Information", "3" },
            { "Monitor", "4" },
        };

        /// <summary>
        /// AppName distinguishes the two product variants that share this library.
        /// </summary>
        public enum AppName
        {
            /// <summary>
            /// NULL comes first in each of these enums, so an uninitialized enum field holds NULL
            /// (0) and UnSet is 1.
            /// </summary>
            NULL,
            UnSet,
            ControlCenter,
            CareCenter
        }

        public enum KeyName
        {
            /// <summary>
            /// Members with the same name in different enums do not share a number: My_System is 4
            /// here and in ActionName but 2 in ActionValue. Convert between these enums by name,
            /// never by casting the integer.
            /// </summary>
            NULL,
            UnSet,
            MainUI,
            Tab,
            My_System,
            Health_Monitor,
            Tune_up,
            Recovery_Management,
            Software_Assembler,
            AOM_Agent,
            Update,
            Control_Panel,
            Support,
            Checkup,
            Notification,
            Setting,
            Information,
            /// <summary>
            /// Monitor is the only key whose index in KeyIndex_mapping is "4".
            /// </summary>
            Monitor
        }

        /// <summary>
        /// Member order sets the implicit integer values. Insert new members at the end if any
        /// consumer stores or sends the numeric value.
        /// </summary>
        public enum ActionName
        {
            NULL,
            UnSet,
            /// <summary>
            /// FirstClicked_Plugin, MainUIClicked_Plugin, FootBar, Smart_Tuning and
            /// Notification_Settings have no ActionValue member of the same name, so for these an
            /// action cannot be turned into a value by name.
            /// </summary>
            FirstClicked_Plugin,
            MainUIClicked_Plugin,
            My_System,
            Health_Monitor,
            Tune_up,
            Recovery_Management,
            Software_Assembler,
            AOM_Agent,
            Update,
            Control_Panel,
            Support,
            Checkup,
            Notification,
            Setting,
            Information,
            Summary,
            Hardware_configuration,
            Software_Inventory,
            Device_Driver,
            FootBar,
            Startup_Application,
            Delete_junk_files,
            Disk_Cleaner,
            Disk_Defragment,
            Restore,
            Back_Up,
            Application,
            History,
            Overview,
            Policies,
            Software_Deployment,
            Critical_Update,
            General_Update,
            Update_history,
            Remote_Management,
            Wake_On_LAN,
            Product_Registration,
            Find_an_Answer,
            Drivers_and_Manuals,
            Service_center,
            Warranty ,
            Smart_Tuning,
            Notification_Settings,
            Monitor
        }

        /// <summary>
        /// "restore" and "Restore", and "Settings" and "Setting", are separate members. They differ
        /// only by case or a trailing "s", and each is reported as written.
        /// </summary>
        public enum ActionValue
        {
            NULL,
            UnSet,
            My_System,
            Tune_up,
            Recovery_Management,
            Software_Assembler,
            AOM_Agent,
            Update,
            Control_Panel,
            Support,
            Checkup,
            Notification,
            Settings,
            Information,
            Monitor,
            Summary,
            Hardware_configuration,
            Software_Inventory,
            Device_Driver,
            /// <summary>
            /// Health_Monitor comes after Device_Driver here, so its value is 19, while
            /// ActionName.Health_Monitor is 5.
            /// </summary>
            Health_Monitor,
            Startup_Application,
            Delete_junk_files,
            Disk_Cleaner,
            Disk_Defragment,
            Restore,
            Back_Up,
            Application,
            History,
            Overview,
            Policies,
            Software_Deployment,
            Critical_Update,
            General_Update,
            Update_history,
            Remote_Management,
            Wake_On_LAN,
            Product_Registration,
            Find_an_Answer,
            Drivers_and_Manuals,
            Service_center,
            Warranty,
            /// <summary>
            /// Setting is 41 and Settings is 12, so code that stores or compares the number has to
            /// pick the intended one.
            /// </summary>
            Setting,
            NoAction,
            More,
            Install,
            Uninstall,
            How_does_it_work,
            View_Support_site_for_driver,
            Download_User_Manual,
            Export,
            View_Suggestion,
            restore,
            Set,
            Clean,
            Search,
            Delete,
            Analyze,
            Optimize,
            Refresh,
            Restore_System_to_Factory_Default,
            Restore_System_and_Retain_User_Data,
            Restore_from_Restore_Point,
            Create_Factory_Default_Back_up,
            Create_Wifi_LAN_Drivers_Back_up,
            Create_System_Image_Back_up,
            Enable_Service,
            Clear,
            Import_certification,
            Diagnosis,
            Change_Notification,
            Change_Remote_Assistant,
            Change_Remote_Desktop,
            Allow_Connections,
            Advanced_settings,
            Change,
            Open_Windows_Control_Panel,
            Register_product,
            Create_an_Alririo_ID,
            Submit_create_Alririo_ID_form,
            Forgot_Password,
            Usage,
            View_Benefits_of_register_Alririo_ID,
            View_Privacy_Policy,
            Alririo_Community_link,
            FAQ_link,
            Support_link,
            Drivers_and_Manuals_link,
            Copy_SN,
            Copy_SNID,
            Click_find_Service_Center_Information_link,
            Change_Country,
            Check_hard_disk,
            Check_battery,
            Check_network,
            Delete_single_history,
            Clear_all_history,
            Click_history,
            Auto_remove_junk_files,
            Auto_disk_defragment,
            /// <summary>
            /// These four repeat Overview, History, Policies and Software_Deployment with a prefix,
            /// and they are separate members with their own values.
            /// </summary>
            AOM_Agent_Overview,
            AOM_Agent_History,
            AOM_Agent_Policies,
            AOM_Agent_Software_Deployment,
            Check_for_updates,
            Auto_update,
            /// <summary>
            /// Each feature from here to Manage_policy_SW_distribution has a _Toast member and a
            /// _Click member, so the two are reported as separate values.
            /// </summary>
            Startup_Toast,
            Startup_Click,
            Delete_junk_files_Toast,
            Delete_junk_files_Click,
            Disk_Cleaner_Toast,
            Disk_Cleaner_Click,
            Disk_Defragment_Toast,
            Disk_Defragment_Click,
            Smart_Delete_junk_files_Toast,
            Smart_Delete_junk_files_Click,
            Smart_Disk_Defragment_Toast,
            Smart_Disk_Defragment_Click,
            Registration_Toast,
            Registration_Click,
            Critical_update_Toast,
            Critical_update_Click,
            Storage_space_detection_Toast,
            Storage_space_detection_Click,
            Manage_policy_SW_distribution_Toast,
            Manage_policy_SW_distribution_Click,
            Scan,
            Open_File,
            Cancel,
            Redo,
            Auto_check,
            Click_Warranty_extension_link,
            /// <summary>
            /// Page_view is the last member. A new member placed after it leaves every existing
            /// value unchanged.
            /// </summary>
            Page_view
        }
    }
}
