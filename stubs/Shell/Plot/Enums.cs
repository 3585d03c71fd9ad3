// Stand-in for the host shell's plot library enums (AspenTech.Visualisation.Controls.Plot).
using System;

namespace AspenTech.Visualisation.Controls.Plot
{
    public enum PlotAxisVisualElements
    {
        Axis,
        AxisLabel,
        AxisStroke,
        AxisVertLine,
        GridMajor,
        GridMinor,
        LabelText,
        MajorGridlines,
        MajorLabels,
        MajorTickMarks,
        MinorGridlines,
        MinorLabels,
        MinorTickMarks,
        MinorTicks,
        PlotAxisMajorGridLines,
        PlotAxisMinorGridLines,
        YAxisCaption
    }

    public enum PlotAxisID
    {
        AxisBottom,
        AxisLeft,
        PlotAxisBottomStandard,
        PlotAxisLeftStandard,
        SubAxis1,
        SubAxis2,
        XAxis,
        YAxis
    }

    public enum LineStyle
    {
        None,
        Solid,
        Dash,
        Dashed,
        DashDot,
        DashDotDot,
        Dot
    }

    public enum SymbolStyle
    {
        None,
        Solid,
        Circle,
        XyCross
    }

    public enum PlotAxisDataType
    {
        Linear,
        DateTime,
        Logarithmic,
        PlotDateTimeData
    }

    public enum GraphElementPosition
    {
        Best,
        BtmL,
        MidR
    }

    public enum GraphTitlePosition
    {
        UpLine
    }

    public enum ChildAxisLayout
    {
        Expand,
        OppositeExpand
    }

    public enum PlotAxisScaling
    {
        ClampData,
        None
    }

    public enum PlotAxesStyle
    {
        KamInv,
        KamExtInv,
        TridirectionalFourAxis
    }

    [Flags]
    public enum ContextMenuItems
    {
        None = 0,
        MenuAnnotateAxes = 1,
        MenuDefaultZoom = 2,
        MenuShowLegend = 4,
        MenuShowTitle = 8
    }

    public enum MouseTrackMode
    {
        SelectZoom
    }

    public enum PlotDataSourceType
    {
        ByIndex
    }

    public enum ScooterType
    {
        HorizontalFixed
    }
}
