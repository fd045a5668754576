// Stand-in for the native trace engine that the graph library links in: the native records it
// shares with the library. The layout is for 32-bit pointers (the library builds for x86) and puts
// at the raw offsets the library reads the fields it names: the unit strings at 1720 to 1748, a
// data trace's value buffer at +52 and its X flag at +17, a marker's screen point at +142.
using System;
using System.Runtime.InteropServices;
using Agilent.SA.Graph.DrawEngine.Wpf;

public struct HDC__ { public int unused; }
public struct HWND__ { public int unused; }
public struct HFONT__ { public int unused; }
public struct HBITMAP__ { public int unused; }
public struct HHOOK__ { public int unused; }

public struct tagRECT { public int left, top, right, bottom; }
public struct tagPOINT { public int x, y; }
public struct Perim { public int left, top, right, bottom; }

/// <summary>A reference-counted wide string: the first field points at the characters.</summary>
public unsafe struct Data_t { public char* m_wstr; public sbyte* m_str; public uint m_RefCount; }
public unsafe struct _bstr_t { public Data_t* m_Data; }

/// <summary>The texts written around the grid, one per corner.</summary>
public struct GridText { public _bstr_t t0, t1, t2, t3; public const int Count = 4; }

public enum CORD_TYPE { WINDOW = 0, BITMAP = 1, IMAGE = 2, EMF = 3, SVG = 4 }
public enum PEN_TYPE { PEN_TYPE_TRACE = 0, PEN_TYPE_GRID = 1, PEN_TYPE_BOX = 2 }
public enum AXIS_PART { PIX_LEFT = 0, PIX_RIGHT = 1, PIX_TOP = 2 }
public enum TEXT_TYPE { None = 0, Title = 1, XAxis = 2, YAxis = 3, Marker = 4, Grid = 5, User = 6 }
public enum MOVE_TYPE { Peak = 0, NextPeakLeft = 1, NextPeakRight = 2, Minimum = 3, Left = 4, Right = 5, First = 6, Last = 7 }

public struct TEXT_BLOCK { public int textType; public tagPOINT leftTop; public tagRECT rc; }

/// <summary>One data trace: its points as doubles, x (when set), real, imaginary (when complex).</summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
public unsafe struct DataTrace
{
    [FieldOffset(0)] public int nPoints;
    [FieldOffset(4)] public int nSegCount;
    [FieldOffset(8)] public int nNumTimeSegs;
    [FieldOffset(16)] public byte bComplex;
    [FieldOffset(17)] public byte bX;
    [FieldOffset(18)] public byte bMinMax;
    [FieldOffset(20)] public double xFirst;
    [FieldOffset(28)] public double xDelta;
    [FieldOffset(36)] public double timeSegXDelta;
    [FieldOffset(52)] public double* rValues;
}

/// <summary>One marker: its point, values and flags, and the screen point where it was drawn.</summary>
[StructLayout(LayoutKind.Explicit, Size = 148)]
public struct MarkerProp
{
    [FieldOffset(0)] public int position;
    [FieldOffset(4)] public int iTrace;
    [FieldOffset(8)] public double x;
    [FieldOffset(16)] public double y;
    [FieldOffset(24)] public double seg;
    [FieldOffset(32)] public double scanTime;
    [FieldOffset(40)] public int rgb;
    [FieldOffset(44)] public int shape;
    [FieldOffset(48)] public byte isVisible;
    [FieldOffset(49)] public byte isOnDataPoint;
    [FieldOffset(50)] public byte isPeakSearch;
    [FieldOffset(51)] public byte isMoved;
    [FieldOffset(142)] public short ptX;
    [FieldOffset(144)] public short ptY;
}

/// <summary>The control's trace record.</summary>
[StructLayout(LayoutKind.Explicit)]
public unsafe struct TraceStruct
{
    // data
    [FieldOffset(0)] public int nNumDataTraces;
    [FieldOffset(4)] public byte bNewScan;
    [FieldOffset(8)] public double xGapStart;
    [FieldOffset(16)] public double xGapWidth;
    [FieldOffset(24)] public double xOffset;
    [FieldOffset(32)] public int nBarCount;
    [FieldOffset(36)] public short barBase;
    [FieldOffset(38)] public short xPtsPerSym;
    [FieldOffset(40)] public short ptsPerSym;
    [FieldOffset(44)] public int llOrder;
    [FieldOffset(48)] public double segFirst;
    [FieldOffset(56)] public double segDelta;
    [FieldOffset(64)] public double xBlankMax;
    [FieldOffset(72)] public double xBlankMin;
    [FieldOffset(80)] public byte bXBlank;
    [FieldOffset(81)] public byte bPower;
    [FieldOffset(82)] public byte bZoom;
    [FieldOffset(83)] public byte bYUnitAutoOff;
    [FieldOffset(84)] public byte bDrawOnDataSet;
    [FieldOffset(88)] public int xScrollPoints;
    [FieldOffset(92)] public float xScrollWidth;
    [FieldOffset(96)] public byte bXWidth;
    // draw
    [FieldOffset(100)] public int symStateExtent;
    [FieldOffset(104)] public byte isMinMaxConnect;
    [FieldOffset(108)] public int barBitRevMsb;
    [FieldOffset(112)] public byte isBarBitRev;
    [FieldOffset(116)] public int lineWidth_EtchAvgLine;
    [FieldOffset(120)] public int rgbFgndEtchAvgLine;
    [FieldOffset(124)] public byte updateTemplt;
    [FieldOffset(125)] public byte isOnlySymbols;
    [FieldOffset(126)] public byte isVisible;
    [FieldOffset(128)] public float stateSize;
    [FieldOffset(132)] public float pilotSize;
    [FieldOffset(136)] public int pilotShape;
    [FieldOffset(140)] public int stateShape;
    [FieldOffset(144)] public int barType;
    [FieldOffset(148)] public int pointType;
    [FieldOffset(152)] public int shapeSize;
    [FieldOffset(156)] public short shapeType;
    [FieldOffset(160)] public int drawLimit;
    [FieldOffset(164)] public byte isBoxRectValid;
    [FieldOffset(168)] public tagRECT boxRect;
    [FieldOffset(184)] public int symType;
    [FieldOffset(188)] public int nDrawColors;
    [FieldOffset(192)] public fixed int rgbDraw[8];
    [FieldOffset(224)] public fixed int rgbDrawAlt[8];
    [FieldOffset(256)] public fixed int rgbDrawSym[8];
    [FieldOffset(288)] public int nGraphTypes;
    [FieldOffset(292)] public fixed int graphType[8];
    [FieldOffset(324)] public int nLineWidths;
    [FieldOffset(328)] public fixed int lineWidth[8];
    [FieldOffset(360)] public int nBarColors;
    [FieldOffset(364)] public fixed int rgbBar[8];
    [FieldOffset(396)] public int nSegColors;
    [FieldOffset(400)] public fixed int rgbSeg[8];
    // grid
    [FieldOffset(432)] public int rgbBackGridLine;
    [FieldOffset(436)] public int rgbGridLine;
    [FieldOffset(440)] public int rgbBoxGridLine;
    [FieldOffset(444)] public int lineWidth_Grid;
    [FieldOffset(448)] public int lineWidthBox_Grid;
    [FieldOffset(452)] public int yGridLineType;
    [FieldOffset(456)] public int xGridLineType;
    [FieldOffset(460)] public int yGridLines;
    [FieldOffset(464)] public int xGridLines;
    [FieldOffset(468)] public double xGridMaxDecadesLog;
    [FieldOffset(476)] public int boxType;
    [FieldOffset(480)] public Perim dataPerim;
    [FieldOffset(496)] public tagRECT graphRect;
    [FieldOffset(512)] public int xGridDivType;
    [FieldOffset(516)] public int yGridDivType;
    [FieldOffset(520)] public double xIncrPerDiv;
    [FieldOffset(528)] public double yIncrPerDiv;
    // map
    [FieldOffset(536)] public byte allowNewScan;
    [FieldOffset(537)] public byte resetOnNextOutput;
    [FieldOffset(538)] public byte mapBitsInvalid;
    [FieldOffset(539)] public fixed byte mapMarkerScanSelect[4];
    [FieldOffset(544)] public int mapColorModel;
    [FieldOffset(548)] public short mapColorCount;
    [FieldOffset(552)] public double mapColorHitMin;
    [FieldOffset(560)] public short mapColorEnhance;
    [FieldOffset(564)] public int mapType;
    [FieldOffset(568)] public byte mapHeightModel;
    [FieldOffset(572)] public int mapGridHeightPix;
    [FieldOffset(576)] public byte mapFirstScanModel;
    [FieldOffset(580)] public int mapFirstScan;
    [FieldOffset(584)] public int traceScanCol;
    [FieldOffset(588)] public int traceScanLimit;
    [FieldOffset(592)] public int mapMaxScans;
    [FieldOffset(596)] public double mapSumScaleTopVal;
    [FieldOffset(604)] public double mapSumScaleBottomVal;
    [FieldOffset(612)] public byte mapSumScaleModelAuto;
    [FieldOffset(613)] public byte sumContinuous;
    [FieldOffset(614)] public byte sumShortCountIntegers;
    [FieldOffset(616)] public int sumCountSizeDx;
    [FieldOffset(620)] public int sumCountSizeDy;
    [FieldOffset(624)] public double sumCountLeft;
    [FieldOffset(632)] public double sumCountRight;
    [FieldOffset(640)] public double sumCountTop;
    [FieldOffset(648)] public double sumCountBottom;
    [FieldOffset(656)] public int sumCountUpdateCount;
    [FieldOffset(660)] public int sumCountXPoint;
    [FieldOffset(664)] public int sumCountXCount;
    [FieldOffset(668)] public int nMapUserColors;
    [FieldOffset(672)] public fixed int mapUserColors[16];
    // marker
    [FieldOffset(736)] public int nMkrCount;
    [FieldOffset(740)] public int mkrLineWidth;
    [FieldOffset(744)] public byte mkrIsAnnotVisible;
    [FieldOffset(745)] public byte mkrIsKeyEnable;
    [FieldOffset(746)] public byte mkrIsMouseEnable;
    [FieldOffset(747)] public byte mkrIsCustom;
    [FieldOffset(748)] public int mkrActive;
    // annotation
    [FieldOffset(752)] public byte xyIsForeColor;
    [FieldOffset(756)] public int rgbYTextEtchText;
    [FieldOffset(760)] public int rgbXTextEtchText;
    [FieldOffset(764)] public int rgbBackText;
    [FieldOffset(768)] public int rgbFgndText;
    [FieldOffset(772)] public tagRECT traceRect;
    [FieldOffset(788)] public int yNumberType;
    [FieldOffset(792)] public int xNumberType;
    [FieldOffset(796)] public byte isYVisible;
    [FieldOffset(797)] public byte isXVisible;
    [FieldOffset(798)] public byte isLinesTopAuto;
    [FieldOffset(800)] public Perim textPerim;
    [FieldOffset(816)] public int anTextActive;
    [FieldOffset(820)] public int nText;
    [FieldOffset(824)] public int textGroupStart;
    // scale
    [FieldOffset(828)] public int xAxisStyle;
    [FieldOffset(832)] public double yScaleFactor;
    [FieldOffset(840)] public int codeOrder;
    [FieldOffset(844)] public byte doAvgCalc;
    [FieldOffset(848)] public int yBaseStyle;
    [FieldOffset(852)] public int yPeakStyle;
    [FieldOffset(856)] public double inputImpedance;
    [FieldOffset(864)] public float eyeLength;
    [FieldOffset(868)] public double phaseWrap;
    [FieldOffset(876)] public double phaseOffset;
    [FieldOffset(884)] public double phaseCenter;
    [FieldOffset(892)] public float aperturePct;
    [FieldOffset(896)] public double polarXCenter;
    [FieldOffset(904)] public double xDataMax;
    [FieldOffset(912)] public double xDataMin;
    [FieldOffset(920)] public int yStyle;
    [FieldOffset(924)] public double yMax;
    [FieldOffset(932)] public double yMin;
    [FieldOffset(940)] public int xStyle;
    [FieldOffset(944)] public double xAxisMax;
    [FieldOffset(952)] public double xAxisMin;
    [FieldOffset(960)] public int yCoordinate;
    [FieldOffset(964)] public int xCoordinate;
    [FieldOffset(968)] public byte limitValid;
    [FieldOffset(969)] public byte limitsActive;
    [FieldOffset(972)] public int yRealCoordinate;
    [FieldOffset(976)] public int yImagCoordinate;
    [FieldOffset(980)] public int xAxisBaseStyle;
    [FieldOffset(984)] public int xAxisPeakStyle;
    [FieldOffset(988)] public byte isDbAutoAsPower;
    [FieldOffset(992)] public double displayScanMemRightX;
    [FieldOffset(1000)] public double displayScanMemLeftX;
    [FieldOffset(1008)] public double displayScanMemTopY;
    [FieldOffset(1016)] public double displayScanMemBottomY;
    [FieldOffset(1024)] public int traceAvgCount;
    [FieldOffset(1028)] public byte dualYAxis;
    [FieldOffset(1032)] public double yAxisMax;
    [FieldOffset(1040)] public double yAxisMin;
    // control
    [FieldOffset(1048)] public CORD_TYPE Type;
    [FieldOffset(1052)] public int TrcCtlWndFirstCtlInx;
    [FieldOffset(1056)] public uint Tid;
    [FieldOffset(1060)] public int BkClr;
    [FieldOffset(1064)] public int FgClr;
    [FieldOffset(1068)] public int ThisTrcInx;
    [FieldOffset(1072)] public tagRECT ClientRect;
    [FieldOffset(1088)] public double Scale;
    [FieldOffset(1096)] public short Debug;
    [FieldOffset(1100)] public BorderType BorderStyle;
    [FieldOffset(1104)] public int ClientWidth;
    [FieldOffset(1108)] public int ClientHeight;
    [FieldOffset(1112)] public int bmpWidth;
    [FieldOffset(1116)] public int bmpHeight;
    // strings (the units at the offsets that Data reads)
    [FieldOffset(1720)] public _bstr_t xUnit;
    [FieldOffset(1724)] public _bstr_t yUnit;
    [FieldOffset(1728)] public _bstr_t yImagUnit;
    [FieldOffset(1732)] public _bstr_t szXText;
    [FieldOffset(1736)] public _bstr_t szYText;
    [FieldOffset(1740)] public _bstr_t Title;
    [FieldOffset(1744)] public _bstr_t DebugCtlName;
    [FieldOffset(1748)] public _bstr_t segUnit;
    // pointers and flags
    [FieldOffset(1752)] public GridText g_Text;
    [FieldOffset(1768)] public DataTrace* rDataTrace;
    [FieldOffset(1772)] public MarkerProp* rMarkers;
    [FieldOffset(1776)] public TEXT_BLOCK* rText;
    [FieldOffset(1780)] public short* rSegs;
    [FieldOffset(1784)] public HDC__* MemDcDraw;
    [FieldOffset(1788)] public HBITMAP__* hBmpDraw;
    [FieldOffset(1792)] public void* hBmpOld;
    [FieldOffset(1796)] public void* DrawMutex;
    [FieldOffset(1800)] public IntPtr Hfont;
    [FieldOffset(1804)] public bool IsSizeChanged;
    [FieldOffset(1805)] public bool IsChanged;
    [FieldOffset(1806)] public bool LayoutDirty;
    [FieldOffset(1807)] public bool IsUpdateDataTimerReq;
    [FieldOffset(1808)] public bool IsDataChanged;
    [FieldOffset(1809)] public bool IsUseMouseWheel;
    [FieldOffset(1810)] public bool IsUseKeyEvents;
}
