/*
 * Holds a font description for Word text: bold, size, underline style and font name. It has no
 * behaviour of its own.
 */
using Microsoft.Office.Interop.Word;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers
{
    public class TextFormat
    {
        public bool Bold { get; set; }
        public int Size { get; set; }
        public WdUnderline UnderlineStyle { get; set; }
        public string FontName { get; set; }
    }
}
