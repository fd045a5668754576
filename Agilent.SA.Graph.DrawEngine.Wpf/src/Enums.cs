/*
 * Declares the option values passed between the drawing controls and their engine.
 * TraceMouseButtons, ReflectToObjectsType and ScaleLimitType are bit flags meant to be combined;
 * the rest are single choices. Every member has an explicit number, so adding or reordering
 * members leaves existing values unchanged.
 */
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;

    /// <summary>
    /// Mouse buttons and keys as the key-state flags of a mouse message's wParam.
    /// </summary>
    [Flags]
    public enum TraceMouseButtons
    {
        /// <summary>
        /// None means no flag is set; with [Flags], HasFlag(None) is always true, so test for None
        /// by equality.
        /// </summary>
        None = 0,
        Left = 0x01,
        Right = 0x02,
        Shift = 0x04,
        Control = 0x08,
        Middle = 0x10,
        XButton1 = 0x20,
        XButton2 = 0x40
    }

    /// <summary>
    /// The property groups whose shortcut setters on the control reach their objects.
    /// </summary>
    [Flags]
    public enum ReflectToObjectsType
    {
        None = 0,
        Annotation = 0x01,
        Data = 0x02,
        Draw = 0x04,
        Grid = 0x08,
        Marker = 0x10,
        Markers = 0x20,
        Scale = 0x40,
        /// <summary>
        /// 0x7F is the seven flags above OR-ed together (1+2+4+8+16+32+64 = 127); a new group needs
        /// its own bit and All raised to include it.
        /// </summary>
        All = 0x7F
    }

    /// <summary>
    /// Flags, so a scale can be both LimitsValid and LimitsActive, which is 3.
    /// </summary>
    [Flags]
    public enum ScaleLimitType
    {
        None = 0,
        LimitsValid = 1,
        LimitsActive = 2
    }

    public enum RefreshType
    {
        Data = 0,
        Annot = 1,
        Map = 2
    }

    public enum ScrollRepaintState
    {
        None = 0,
        PostPaint = 1,
        Locked = 2
    }

    public enum ScrollState
    {
        Valid = 0,
        Invalid = 1
    }

    public enum TblScrollState
    {
        TSS_NOSCROLL = 0,
        TSS_UNKNOWN = 1,
        TSS_SCROLL = 2
    }

    /// <summary>
    /// Numbered as the engine's TEXT_TYPE.
    /// </summary>
    public enum TextType
    {
        None = 0,
        Title = 1,
        XAxis = 2,
        YAxis = 3,
        Marker = 4,
        Grid = 5,
        User = 6
    }

    public enum MkrShapeType
    {
        Auto = 0,
        Diamond = 1,
        Triangle = 2,
        Line = 3
    }

    /// <summary>
    /// Numbered as the engine's MOVE_TYPE.
    /// </summary>
    public enum MkrMoveType
    {
        Peak = 0,
        NextPeakLeft = 1,
        NextPeakRight = 2,
        Minimum = 3,
        Left = 4,
        Right = 5,
        First = 6,
        Last = 7
    }

    public enum ShapeDrawType { None = 0, Square = 1, Circle = 2, Diamond = 3 }

    /// <summary>
    /// All = 3 equals Pilot (1) plus State (2), but the enum has no [Flags], so values are compared
    /// whole by equality; DrawLimitType.Both below follows the same pattern.
    /// </summary>
    public enum StateDrawType { None = 0, Pilot = 1, State = 2, All = 3 }

    public enum StateType { Dot = 0, Square = 1, Circle = 2, Cross = 3 }

    public enum PointDrawType { Line = 0, Dot = 1, Symbol = 2 }

    public enum DrawLimitType { None = 0, Upper = 1, Lower = 2, Both = 3 }

    public enum BarDrawType { None = 0, Solid = 1, Outline = 2 }

    public enum GraphDrawType { Line = 0, Points = 1, Bars = 2 }

    public enum SymbolDrawType { None = 0, Constellation = 1, Eye = 2 }

    public enum GridDrawType { None = 0, Solid = 1, Dotted = 2 }

    public enum BorderType { None = 0, Single = 1, Sunken = 2, Raised = 3 }

    public enum XGridDivType { Auto = 0, Fixed = 1 }

    public enum YGridDivType { Auto = 0, Fixed = 1 }

    public enum MapColorType { Spectrum = 0, Gray = 1, User = 2 }

    public enum MapType { None = 0, Spectrogram = 1, Waterfall = 2 }

    public enum NumberType { Auto = 0, Fixed = 1, Scientific = 2, Engineering = 3 }

    public enum CodeOrderType { Normal = 0, Reverse = 1 }

    public enum YAxisType { Normal = 0, Dual = 1 }

    public enum XAxisType { Normal = 0, Time = 1 }

    public enum BaseType { Bottom = 0, Zero = 1, Top = 2 }

    public enum PeakType { None = 0, Max = 1, Min = 2 }

    public enum XCoordType { Linear = 0, Log = 1 }

    public enum YCoordType { Linear = 0, Db = 1, Watts = 2, Volts = 3 }

    /// <summary>
    /// Same names and numbers as YCoordType, so a value converts between the two by an int cast.
    /// </summary>
    public enum AxisCoordType { Linear = 0, Db = 1, Watts = 2, Volts = 3 }
}
