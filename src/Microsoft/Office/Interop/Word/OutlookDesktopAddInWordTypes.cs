/*
 * Declares the rest of the Word object model (the Word primary interop assembly) that the
 * add-in touches: the Application and Document coclass interfaces, Font, ColorFormat, Find,
 * Hyperlinks, Hyperlink and the WdUnderline and WdUnits enums. Like the types in
 * OutlookDesktopAddInWord.cs these are embedded, type-equivalent copies: each carries Word's own
 * GUID, TypeIdentifier and DispIds, and only the members the add-in calls are declared.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;


    /// <summary>
    ///Specifies the type of underline to apply to text.
    ///</summary>
    [System.Runtime.InteropServices.GuidAttribute("DA77B198-31E3-312B-83EB-A0CFD52B0085")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdUnderline")]
    public enum WdUnderline
    {

        /// <summary>No underline.</summary>
        wdUnderlineNone = 0,

        /// <summary>A single line.</summary>
        wdUnderlineSingle = 1,
    }

    /// <summary>
    ///Specifies a unit of measure to use when moving a range or selection.
    ///</summary>
    [System.Runtime.InteropServices.GuidAttribute("D66B392B-BDA5-3778-A812-F6EEA5A96C2F")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdUnits")]
    public enum WdUnits
    {

        /// <summary>A character.</summary>
        wdCharacter = 1,
    }

    /// <summary>
    ///The Word application: the coclass interface over _Application.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00020970-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Application : _Application
    {
    }

    /// <summary>
    ///An open document: the coclass interface over _Document.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0002096B-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Document : _Document
    {
    }

    /// <summary>
    ///Character formatting of a range, a selection or a Find.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00020952-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Font
    {

        /// <summary>Returns or sets the font size, in points. Read/write.</summary>
        [DispId(141)]
        float Size { [System.Runtime.InteropServices.DispIdAttribute(141)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(141)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns or sets the name of the font. Read/write.</summary>
        [DispId(142)]
        string Name { [System.Runtime.InteropServices.DispIdAttribute(142)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(142)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns or sets bold formatting: 1 (true) or 0 (false). Read/write.</summary>
        [DispId(130)]
        int Bold { [System.Runtime.InteropServices.DispIdAttribute(130)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(130)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns or sets the type of underline applied to the font. Read/write.</summary>
        [DispId(140)]
        WdUnderline Underline { [System.Runtime.InteropServices.DispIdAttribute(140)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(140)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns or sets the color of the font. Read/write.</summary>
        [DispId(137)]
        WdColorIndex ColorIndex { [System.Runtime.InteropServices.DispIdAttribute(137)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(137)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns a ColorFormat object that represents the color of the font. Read-only.</summary>
        [DispId(173)]
        ColorFormat TextColor { [System.Runtime.InteropServices.DispIdAttribute(173)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }
    }

    /// <summary>
    ///A color, here only as the RGB value of a font's text color.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000209C6-0000-0000-C000-000000000046")]
    [DefaultMemberAttribute("RGB")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface ColorFormat
    {

        /// <summary>Returns or sets the red-green-blue value of the color. Read/write.</summary>
        [DispId(0)]
        int RGB { [System.Runtime.InteropServices.DispIdAttribute(0)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(0)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
    }

    /// <summary>
    ///The criteria of a find (and replace) operation over a range.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000209B0-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Find
    {

        /// <summary>Returns or sets the text to find. Read/write.</summary>
        [DispId(22)]
        string Text { [System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(22)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns or sets the character formatting to find. Read/write.</summary>
        [DispId(11)]
        Font Font { [System.Runtime.InteropServices.DispIdAttribute(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(11)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns the replace criteria of the operation. Read-only.</summary>
        [DispId(25)]
        Replacement Replacement { [System.Runtime.InteropServices.DispIdAttribute(25)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }

        /// <summary>Removes text and paragraph formatting from the criteria.</summary>
        [DispId(31)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ClearFormatting();

        /// <summary>Runs the find (and replace); true when the text was found.</summary>
        [DispId(444)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        bool Execute(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object FindText,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchCase,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchWholeWord,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchWildcards,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchSoundsLike,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchAllWordForms,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Forward,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Wrap,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Format,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object ReplaceWith,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Replace,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchKashida,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchDiacritics,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchAlefHamza,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object MatchControl);
    }

    /// <summary>
    ///The hyperlinks of a document or range; enumerating it yields Hyperlink objects.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0002099C-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Hyperlinks : IEnumerable
    {

        /// <summary>Adds a hyperlink over the given anchor range and returns it.</summary>
        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        Hyperlink Add(
            [In][MarshalAs(UnmanagedType.IDispatch)] object Anchor,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Address,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object SubAddress,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object ScreenTip,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object TextToDisplay,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Target);
    }

    /// <summary>
    ///One hyperlink of a document.
    ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0002099D-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Hyperlink
    {

        /// <summary>Returns or sets the address of the link. Read/write.</summary>
        [DispId(1100)]
        string Address { [System.Runtime.InteropServices.DispIdAttribute(1100)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(1100)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns or sets the text shown for the link. Read/write.</summary>
        [DispId(1012)]
        string TextToDisplay { [System.Runtime.InteropServices.DispIdAttribute(1012)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(1012)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>Returns the range the link covers. Read-only.</summary>
        [DispId(1006)]
        Range Range { [System.Runtime.InteropServices.DispIdAttribute(1006)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }
    }
}
