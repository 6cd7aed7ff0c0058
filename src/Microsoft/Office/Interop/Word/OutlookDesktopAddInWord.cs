/*
 * Declares embedded, type-equivalent copies of a small slice of the Word object model: three enums
 * and the Application, Document, Range, Replacement and Selection interfaces. Each one carries the
 * real Word type's GUID and TypeIdentifier, so the runtime treats it as that type, and only the
 * members declared here can be called through it. Each DispId must match Word's own, or the call
 * reaches the wrong member. A Range is reached from Document.Content, from Document.Range, or from
 * Application.Selection and its Range property, and Find and Hyperlinks lead on from there.
 * Optional arguments are boxed objects passed by ref. In WdColorIndex, wdAuto and wdNoHighlight
 * are both 0, so a value of 0 cannot be told apart by name.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    ///The CollapseDirection enumeration determines whether a range collapses to the starting or ending position. The CollapseDirection enumeration is used by the C#  Range.Collapse() method and the Visual Basic Range.Collapse method.
    ///</summary>
    [System.Runtime.InteropServices.GuidAttribute("2DEF3465-D4C4-369B-B91E-68C9711F3A6C")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdCollapseDirection")]
    public enum WdCollapseDirection
    {
        
        /// <summary>Indicates that the range collapsed to the starting position.</summary>
        wdCollapseStart = 1,
        
        /// <summary>Indicates the range collapsed to the ending position.</summary>
        wdCollapseEnd = 0,
    }

    /// <summary>
   ///Specifies the word highlight colors.
   ///</summary>
    [System.Runtime.InteropServices.GuidAttribute("B1F5A6AB-437D-319F-8B38-0E087D112FEA")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdColorIndex")]
    public enum WdColorIndex
    {
        
        /// <summary>Automatic color. Default; usually black.</summary>
        wdAuto = 0,
        
        /// <summary>Black color.</summary>
        wdBlack = 1,
        
        /// <summary>Blue color.</summary>
        wdBlue = 2,
        
        /// <summary>Turquoise color.</summary>
        wdTurquoise = 3,
        
        /// <summary>Bright green color.</summary>
        wdBrightGreen = 4,
        
        /// <summary>Pink color.</summary>
        wdPink = 5,
        
        /// <summary>Red color.</summary>
        wdRed = 6,
        
        /// <summary>Yellow color.</summary>
        wdYellow = 7,
        
        /// <summary>White color.</summary>
        wdWhite = 8,
        
        /// <summary>Dark Blue color.</summary>
        wdDarkBlue = 9,
        
        /// <summary>Teal color.</summary>
        wdTeal = 10,
        
        /// <summary>Green color.</summary>
        wdGreen = 11,
        
        /// <summary>Violet color.</summary>
        wdViolet = 12,
        
        /// <summary>Dark red color.</summary>
        wdDarkRed = 13,
        
        /// <summary>Dark yellow color.</summary>
        wdDarkYellow = 14,
        
        /// <summary>50 percent gray color.</summary>
        wdGray50 = 15,
        
        /// <summary>25 percent gray color.</summary>
        wdGray25 = 16,
        
        /// <summary>Color specified by author.</summary>
        wdByAuthor = -1,
        
        /// <summary>No highlighting.</summary>
        wdNoHighlight = 0,
    }

    /// <summary>
   ///Specifies whether to replace no items, the first occurrence, or all occurrences of the given criteria in a search-and-replace operation.
   ///</summary>
    [System.Runtime.InteropServices.GuidAttribute("739A8B0A-D71D-3C99-84FF-1E3440263312")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdReplace")]
    public enum WdReplace
    {
        
        /// <summary>No items are to be replaced.</summary>
        wdReplaceNone = 0,
        
        /// <summary>Replace only the first occurrence.</summary>
        wdReplaceOne = 1,
        
        /// <summary>Replace all occurrences.</summary>
        wdReplaceAll = 2,
    }

    /// <summary>
   ///The Application object represents the entire Word application.
   ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00020970-0000-0000-C000-000000000046")]
    [DefaultMemberAttribute("Name")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface _Application
    {
        
        /// <summary>
        ///Returns a string value representing the application's name.
        ///</summary>
        [DispId(0)]
        string Name { [System.Runtime.InteropServices.DispIdAttribute(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }
        
        
        /// <summary>
        ///Selection object that represents the active selection in the specified window or pane. If the window doesn't have the focus, this property returns the selection in the window's contents. For a window that contains an inactive document, this property causes the document to become the active document and returns the new selection in it.
        ///</summary>
        [DispId(5)]
        Selection Selection { [System.Runtime.InteropServices.DispIdAttribute(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }
        
        
        /// <summary>
        ///Set the ScreenUpdating property to false to prevent the screen from being redrawn continuously while code is running
        ///</summary>
        [DispId(0x1A)]
        bool ScreenUpdating { [System.Runtime.InteropServices.DispIdAttribute(0x1A)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(0x1A)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
    }

    /// <summary>
   ///A Document object represents an open document. A document is a collection of text and graphics that exists as a single named object (for example, MyDoc.doc or README.doc).
   ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0002096B-0000-0000-C000-000000000046")]
    [DefaultMemberAttribute("Name")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface _Document
    {
        
        /// <summary>
        ///Returns a string that represents the name of the object.
        ///</summary>
        [DispId(0)]
        string Name { [System.Runtime.InteropServices.DispIdAttribute(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }
        
        /// <summary>
        ///Returns an Application Object that represents the Microsoft Word application.
        ///</summary>
        [DispId(1)]
        Application Application { [System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }

        /// <summary>
        ///Returns a Range object that represents the main document story. Read-only.
        ///</summary>
        [DispId(41)]
        Microsoft.Office.Interop.Word.Range Content { 
            // The getter repeats the property's dispatch ID 41. InternalCall with a Runtime code
            // type means the getter has no managed body, so the runtime forwards the call to the
            // Word COM object, which hands back the document's main story as a Range.
            [System.Runtime.InteropServices.DispIdAttribute(41)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get; 
        }
        
        /// <summary>
        ///Returns a Hyperlinks object that represents all the hyperlinks in the specified document. Read-only.
        ///</summary>
        [DispId(61)]
        Hyperlinks Hyperlinks { [System.Runtime.InteropServices.DispIdAttribute(61)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }

        /// <summary>
        ///Returns a Range object that represents a contiguous area in a document. Each Range object is defined by a starting and ending character position.
        ///</summary>
        [DispId(2000)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        Microsoft.Office.Interop.Word.Range Range(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Start, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object End);
    }

    /// <summary>
   ///A Range object represents a contiguous area in a document. Each Range object is defined by a starting and ending character position. Using Range objects is a more efficient way of working with document sections than is selecting text.
   ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0002095E-0000-0000-C000-000000000046")]
    [DefaultMemberAttribute("Text")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Range
    {
        
        /// <summary>Returns or sets the text contained in a range. Read/write String.</summary>
        [DispId(0)]
        string Text { [System.Runtime.InteropServices.DispIdAttribute(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(0)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>
        ///Returns or sets the character position at the beginning of a specified selection, range, or object. Read/write.
        ///</summary>
        [DispId(3)]
        int Start { [System.Runtime.InteropServices.DispIdAttribute(3)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(3)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>
        ///Returns or sets the character position at the end of a specified selection, range, or object. Read/write.
        ///</summary>
        [DispId(4)]
        int End { [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(4)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>Returns or sets a Font object. Used to set the character attributes of a range or selection. Read/write.</summary>
        [DispId(5)]
        Font Font { [System.Runtime.InteropServices.DispIdAttribute(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(5)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>Returns a copy of the Range object. Read-only.</summary>
        [DispId(6)]
        Range Duplicate { [System.Runtime.InteropServices.DispIdAttribute(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }
        
        /// <summary>
        ///Returns a Hyperlinks collection that represents the hyperlinks in the specified range. Read-only.
        ///</summary>
        [DispId(156)]
        Hyperlinks Hyperlinks { [System.Runtime.InteropServices.DispIdAttribute(156)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }

        /// <summary>
        ///Returns a Find object for the specified range or selection.
        ///</summary>
        [DispId(262)]
        Find Find { [System.Runtime.InteropServices.DispIdAttribute(262)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }

        /// <summary>
        ///Collapses a range or selection to its starting point or ending point.
        ///</summary>
        [DispId(101)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void Collapse(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Direction);
    
        /// <summary>Inserts text at the end of the range, expanding the range to include it.</summary>
        [DispId(104)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void InsertAfter([In][MarshalAs(UnmanagedType.BStr)] string Text);

        /// <summary>
        ///Moves the start position of a range or selection by the specified number of units. Returns the number of units the range was moved.
        ///</summary>
        [DispId(110)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int MoveStart(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Unit,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Count);
        
        /// <summary>
        ///Moves the end position of a range or selection by the specified number of units and returns the number of units the range was moved.
        ///</summary>
        [DispId(111)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int MoveEnd(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Unit,
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Count);

        /// <summary>
        /// Deletes the specified number of characters or words.
        /// </summary>
        [DispId(127)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int Delete(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Unit, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Count);
    }

    /// <summary>
   ///The Replacement object contains properties and methods that can be used to access the replacement of specified text in a find and replace operation. To specify the characteristics of a replacement operation, use the Replace property to return a Replacement object. For example, you can use the Replacement object to insert new text or format the replacement text.
   ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000209B1-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Replacement
    {
        
        /// <summary>
        ///Specifies the text to replace the found text (maximum 255 characters). Read/write String.
        ///</summary>
        [DispId(15)]
        string Text { [System.Runtime.InteropServices.DispIdAttribute(15)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(15)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }

        /// <summary>
        ///Clears all replacement formatting.
        ///</summary>
        [DispId(20)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void ClearFormatting();
    }

    /// <summary>
   ///The Selection object represents the selection, which is the highlighted area in a document. Each document window has a single Selection object that represents the selection of the active document. If more than one document window is open, each window has its own Selection object. A document can have only one selection.
   ///</summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00020975-0000-0000-C000-000000000046")]
    [DefaultMemberAttribute("Text")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface Selection
    {
        
        /// <summary>
        ///Returns or sets the text in a specified object.
        ///</summary>
        [DispId(0)]
        string Text { [System.Runtime.InteropServices.DispIdAttribute(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; 
        // Dispatch ID 0 is the COM default member, which matches DefaultMember("Text") on this
        // interface. The setter takes an input-only BSTR, and assigning it replaces whatever the
        // selection currently covers with that string.
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        [param: In, MarshalAs(UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>
        ///Returns or sets the ending character position of a range or selection. Read/write Long.
        ///</summary>
        [DispId(4)]
        int End { [System.Runtime.InteropServices.DispIdAttribute(4)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(4)]
        [param: In]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>Returns or sets a Font object. Used to set the character attributes of a range or selection. Read/write.</summary>
        [DispId(5)]
        Font Font { [System.Runtime.InteropServices.DispIdAttribute(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; [System.Runtime.InteropServices.DispIdAttribute(5)]
        [param: In]
        [param: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        set; }
        
        /// <summary>
        ///Returns a Range object that represents the portion of the document that's contained in the specified range or selection. Read-only.
        ///</summary>
        [DispId(400)]
        Microsoft.Office.Interop.Word.Range Range { [System.Runtime.InteropServices.DispIdAttribute(400)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        get; }

        /// <summary>
        ///Sets the anchor and active positions of a Selection object.
        ///</summary>
        [DispId(100)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void SetRange([In] int Start, [In] int End);

        /// <summary>
        ///Extends a selection or range by continuing to move until it encounters a character in a particular set of characters. For example, providing the characters ".?!" to the Cset argument will set extend the selection until encountering a period, question mark or exclamation point.
        ///</summary>
        [DispId(115)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int MoveUntil(
            [In][MarshalAs(UnmanagedType.Struct)] ref object Cset, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Count);
        
        /// <summary>
        ///Moves a selection or range to the left.
        ///</summary>
        [DispId(500)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int MoveLeft(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Unit, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Count, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Extend);
        
        /// <summary>
        ///Moves a selection or range to the right.
        ///</summary>
        [DispId(501)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        int MoveRight(
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Unit, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Count, 
            [Optional][In][MarshalAs(UnmanagedType.Struct)] ref object Extend);

        /// <summary>
        /// Inserts text at the insertion point, or replaces the current selection with text.
        /// </summary>
        [DispId(507)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void TypeText(
            [In][MarshalAs(UnmanagedType.BStr)] string Text);
        
        /// <summary>
        /// Inserts a new paragraph.
        /// </summary>
        [DispId(512)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        void TypeParagraph();
    }
}
