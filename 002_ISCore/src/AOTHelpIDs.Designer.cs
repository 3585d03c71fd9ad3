namespace IS.Core {
    
    
    /// <summary>
    /// A class that contains all the Help IDs used in the application.
    /// </summary>
    public static class AOTHelpIDs {

        public const string HelpID_Overview = "0";
        public const string HelpID_Tags_Tab = "1";
        public const string HelpID_Globals_Tab = "2";
        public const string HelpID_Alarms_Tab = "3";
        public const string HelpID_Plots_Tab = "4";
        public const string HelpID_Window_Tab_Within_The_Editor_Module = "5";
        public const string HelpID_Valve_Face_Plate_Editor = "6";
        public const string HelpID_Controller_Face_Plate_Editor = "7";
        public const string HelpID_Custom_Face_Plate_Editor = "8";
        public const string HelpID_Synchroniser_Form = "10";
        public const string HelpID_User_Roles_Property_Form = "11";
        public const string HelpID_Security_Elements_Property_Form = "12";
        public const string HelpID_Security_Property_Form = "13";
        public const string HelpID_Configuration_Form = "14";
        public const string HelpID_Login_Dialog_Box = "15";
        public const string HelpID_Brush_Picker = "17";
        public const string HelpID_Editor_Validation_Dialog_Box = "18";
        public const string HelpID_Static_Points_Dialog_Box = "19";
        public const string HelpID_Columns_Editor = "20";
        public const string HelpID_Rows_Editor = "21";
        public const string HelpID_Window_Tab_Within_The_Runtime_Module = "22";
        public const string HelpID_Runtime_Communication_Window = "23";
        public const string HelpID_Save_Snapshot_Dialog_Box = "24";
        public const string HelpID_OPC_Server_Form_Within_The_Runtime_Module = "25";
        public const string HelpID_Update_Project_Dialog_Box = "26";
        public const string HelpID_Performance_Index_Window = "27";
        public const string HelpID_Trend_Curve_Plot = "28";
        public const string HelpID_Map_Curve_Plot = "29";
        public const string HelpID_OPC_Server_Form_Within_The_Communication_Module = "30";
        public const string HelpID_Historical_Data_Form = "31";
        public const string HelpID_Sequencer_Form = "32";
        public const string HelpID_Runtime_Form = "34";
        public const string HelpID_What_Is_New = "35";
        public const string HelpID_Import_Data_Tables_Dialog_Box = "36";
        public const string HelpID_Select_Tags_Dialog_Box = "37";
        public const string HelpID_Speed_Dialog_Box = "38";
        public const string HelpID_Log_Window = "39";
        public const string HelpID_Communication_Mod_Window = "40";
        public const string HelpID_Streams_Tab = "41";
        public const string HelpID_Import_Data_Tables_Streams_Dialog_Box = "42";
        public const string HelpID_Palette = "43";
        public const string HelpID_Properties = "44";
        public const string HelpID_FindTagProject_Dialog_Box = "45";
    }
}
