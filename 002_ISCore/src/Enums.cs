/*
 * Declares the fixed option sets used across the core library for alarms, chart lines,
 * connections, OPC servers, graphics, indicators, projects, thresholds, transitions, menu entries
 * and users. Members carrying a LocalizableDescriptionAttribute pair the member with a resource
 * key and the IS.Core.Resource type.
 */
using IS.Helper;

namespace IS.Core
{
    /// <summary>
    /// Values are set explicitly, so each member keeps its number regardless of declaration order;
    /// Warning equals the default value 0.
    /// </summary>
    public enum AlarmPriorities
    {
        [LocalizableDescriptionAttribute("AlarmPriorities_Warning", typeof(IS.Core.Resource))]
        Warning = 0,
        [LocalizableDescriptionAttribute("AlarmPriorities_Critical", typeof(IS.Core.Resource))]
        Critical = 100,
    }

    public enum AlarmConditions
    {
        [LocalizableDescriptionAttribute("AlarmConditions_Low", typeof(IS.Core.Resource))]
        Low = 0,
        [LocalizableDescriptionAttribute("AlarmConditions_High", typeof(IS.Core.Resource))]
        High = 100,
    }

    public enum cChartDashStyle
    {
        /// <summary>
        /// NotSet is 0, so an unassigned field of this type reads as NotSet.
        /// </summary>
        NotSet = 0,
        Dash = 1,
        Dot = 4,
        Solid = 5,
    }

    public enum ConnectionTypes
    {
        Hysys = 0,
        /// <summary>
        /// Retained just for importing old projects.
        /// </summary>
        OPC = 1,
        OPCServer = 2,

        PCXSim = 10,
        JSSim = 20,
        Simit = 40,
        ABB = 50,
        DeltaV = 60,
        ACM = 70,
        AspenDynamics = 80,
        VMGSim = 90,

        External = 100,
    }
    
    public enum GraphicTypes
    {
        [LocalizableDescriptionAttribute("GraphicTypes_Type1", typeof(IS.Core.Resource))]
        Type1 = 1,
        [LocalizableDescriptionAttribute("GraphicTypes_Type2", typeof(IS.Core.Resource))]
        Type2 = 5,
        [LocalizableDescriptionAttribute("GraphicTypes_Type3", typeof(IS.Core.Resource))]
        Type3 = 10,
    }

    public enum MenuContainerType
    {
        /// <summary>
        /// No explicit values are given, so Normal is 0, Toggle 1 and Separator 2.
        /// </summary>
        Normal,
        Toggle,
        Separator
    }

    public enum OPCServerTypes
    {
        OPCDA = 0,
        OPCUA = 1,
        OPCXMLDA = 2,
    }

    public enum PerformanceIndicatorTypes
    {
        [LocalizableDescriptionAttribute("PerformanceIndicatorTypes_Integrate", typeof(IS.Core.Resource))]
        Integrate = 0,
        [LocalizableDescriptionAttribute("PerformanceIndicatorTypes_Threshold", typeof(IS.Core.Resource))]
        Threshold = 1,
    }

    public enum ProjectTypes
    {
        Normal = 0,
        Synchro = 1,
        OnlyCanvasEditor = 2
    }

    public enum ThresholdTypes
    {
        [LocalizableDescriptionAttribute("ThresholdTypes_Min", typeof(IS.Core.Resource))]
        Min = 0,
        [LocalizableDescriptionAttribute("ThresholdTypes_Max", typeof(IS.Core.Resource))]
        Max = 1,
    }


    public enum TransitionConditions
    {
        GREATERorEQUAL = 0,
        GREATER = 5,
        SMALLERorEQUAL = 10,
        SMALLER = 15,
    }

    public enum TransitionLogicConditions
    {
        AND = 0,
        OR = 5,
    }

    public enum TransitionType
    {
        /// <summary>
        /// Time takes the implicit value 0 while Conditions is pinned to 5.
        /// </summary>
        Time,
        Conditions = 5
    }

    /// <summary>
    /// The byte base type limits the underlying values to 0 through 255.
    /// </summary>
    public enum UserStatus : byte
    {
        Active = 0,
        Suspended = 1
    }
}
