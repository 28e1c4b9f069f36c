/*
 * Lists the icons the UI can name and ties each one to the text drawn for it through an Icon
 * attribute, which IconAttribute.GetIconUnicode reads by member name at run time. Members carry no
 * explicit numbers, so each value is its position in this list, and inserting or reordering
 * members changes the numbers of every member after it. Every member here has an attribute, so
 * none of them falls back to the empty string.
 */
using Shared.Ui.Attributes;

namespace Shared.Ui.Enums;

public enum FontAwesomeIcon
{
    #region Nord icons

    [Icon("\uE667")]
    ArrowDownFromBracket,

    [Icon("\uF090")]
    ArrowRightToBracket,

    [Icon("\uF021")]
    ArrowsRotate,

    [Icon("\uE66A")]
    ArrowUpToBracket,

    [Icon("\uE2E1")]
    ArrowTurnDownLeft,

    [Icon("\uF04A")]
    Backward,

    [Icon("\uF049")]
    BackwardFast,

    [Icon("\uF048")]
    BackwardStep,

    [Icon("\uF05E")]
    Ban,

    [Icon("\uF466")]
    Box,

    [Icon("\uF467")]
    BoxCheck,

    [Icon("\uF49E")]
    BoxOpen,

    [Icon("\uF0D7")]
    CaretDown,

    [Icon("\uF0D9")]
    CaretLeft,

    [Icon("\uF0DA")]
    CaretRight,

    [Icon("\uF0D8")]
    CaretUp,

    [Icon("\uE0E3")]
    ChartColumn,

    [Icon("\uF00C")]
    Check,

    /// <summary>
    /// ChevronsDown comes before ChevronDown, and the other plural chevrons are mixed among the
    /// singular ones. Their numeric values follow this placement, not alphabetical order, so moving
    /// them to tidy the list renumbers them.
    /// </summary>
    [Icon("\uF322")]
    ChevronsDown,

    [Icon("\uF078")]
    ChevronDown,

    [Icon("\uF323")]
    ChevronsLeft,

    [Icon("\uF053")]
    ChevronLeft,

    [Icon("\uF054")]
    ChevronRight,

    [Icon("\uF324")]
    ChevronsRight,

    [Icon("\uF325")]
    ChevronsUp,

    [Icon("\uF077")]
    ChevronUp,

    [Icon("\uF058")]
    CircleCheck,

    [Icon("\uF06A")]
    CircleExclamation,

    [Icon("\uF059")]
    CircleQuestion,

    [Icon("\uF28B")]
    CirclePause,

    [Icon("\uF144")]
    CirclePlay,

    [Icon("\uF28D")]
    CircleStop,

    [Icon("\uF057")]
    CircleXmark,

    [Icon("\uF46C")]
    ClipBoardCheck,

    [Icon("\uF0C5")]
    Copy,

    [Icon("\uE5F8")]
    ConveyorBeltArm,

    [Icon("\uF55A")]
    DeleteLeft,

    [Icon("\uE5E3")]
    DisplayChartUp,

    [Icon("\uF354")]
    Down,

    [Icon("\uF06E")]
    Eye,

    /// <summary>
    /// Exclamation and Plus store plain ASCII characters rather than escapes. The lookup treats
    /// them the same way and returns the one-character string exactly as it is stored.
    /// </summary>
    [Icon("!")]
    Exclamation,

    [Icon("\uF15B")]
    File,

    [Icon("\uE493")]
    FileCircleInfo,

    [Icon("\uF31C")]
    FileEdit,

    [Icon("\uF319")]
    FilePlus,

    [Icon("\uF65B")]
    FileSpreadSheet,

    [Icon("\uF0C7")]
    FloppyDisk,

    [Icon("\uF07C")]
    FolderOpen,

    [Icon("\uF04E")]
    Forward,

    [Icon("\uF050")]
    ForwardFast,

    [Icon("\uF051")]
    ForwardStep,

    [Icon("\uF866")]
    FontCase,

    [Icon("\uF013")]
    Gear,

    [Icon("\uF085")]
    Gears,

    [Icon("\uE5EB")]
    GearComplexCode,

    [Icon("\uE5E9")]
    GearComplex,

    [Icon("\uE5E8")]
    GearCode,

    [Icon("\uF129")]
    Info,

    [Icon("\uF256")]
    Hand,

    [Icon("\uF5FE")]
    LayerMinus,

    [Icon("\uF5FF")]
    LayerPlus,

    [Icon("\uF03A")]
    List,

    [Icon("\uF0CA")]
    ListUl,

    [Icon("\uF023")]
    Lock,

    [Icon("\uF30D")]
    LockKeyhole,

    [Icon("\uF002")]
    MagnifyingGlass,

    [Icon("\uF2DB")]
    Microchip,

    [Icon("\uE49A")]
    MemoCircleInfo,

    [Icon("\uF04C")]
    Pause,

    [Icon("\uF483")]
    PalletBoxes,

    [Icon("\uF0C6")]
    Paperclip,

    [Icon("\uF044")]
    PenToSquare,

    [Icon("\uF04B")]
    Play,

    [Icon("\uE22F")]
    PlayPause,

    [Icon("+")]
    Plus,

    [Icon("\uF02F")]
    Print,

    [Icon("\uF2F1")]
    Rotate,

    [Icon("\uF30F")]
    SquareInfo,

    [Icon("\uF04D")]
    Stop,

    [Icon("\uE60A")]
    SwapArrows,

    [Icon("\uF00B")]
    TableList,

    [Icon("\uF02C")]
    Tags,

    [Icon("\uE2B4")]
    TrashXmark,

    [Icon("\uF071")]
    TriangleExclamation,

    [Icon("\uF48B")]
    TruckFast,

    [Icon("\uF09C")]
    Unlock,

    [Icon("\uF13E")]
    UnlockKeyhole,

    [Icon("\uF357")]
    Up,

    [Icon("\uE04B")]
    UserRobot,

    [Icon("\uF00D")]
    Xmark,

    [Icon("\uE59B")]
    XmarkLarge,

    #endregion Nord icons
}
