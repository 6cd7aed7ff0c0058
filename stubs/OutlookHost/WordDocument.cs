// Stand-in for the Word document Outlook gives each mail window as its body editor (Inspector.WordEditor): an
// in-memory document of characters, each with its font, and hyperlinks over ranges of them, ending in Word's
// final paragraph mark. It does what the add-in's Word calls do (WordDocumentService): Range(start, end),
// Content, Text, a Selection that types text and paragraphs and moves, Hyperlinks.Add and their addresses,
// fonts, and Find.Execute (text or formatting, with replace). Ranges follow edits as Word's do. Mail body
// text and HTML (with the fonts) come from it while the mail is open (IMailBodyDocument).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Lannolia.Stubs.OutlookHost
{
    internal sealed class CharFormat
    {
        public float Size = 11;
        public string Name = "Calibri";
        public int Bold;
        public int Underline;
        public int ColorIndex;
        public int Rgb;

        public CharFormat Copy() => (CharFormat)MemberwiseClone();
    }

    [StandsFor("Microsoft.Office.Interop.Word.Document", typeof(IMailBodyDocument))]
    public sealed class WordDocument : IMailBodyDocument
    {
        private readonly StringBuilder _text = new StringBuilder("\r");
        private readonly List<CharFormat> _formats = new List<CharFormat> { new CharFormat() };
        private readonly List<WordRange> _ranges = new List<WordRange>();

        public WordDocument(string name)
        {
            Name = name;
            Application = new WordApplication(this);
        }

        public string Name { get; }

        public WordApplication Application { get; }

        public WordRange Content => new WordRange(this, 0, Length);

        public WordHyperlinks Hyperlinks => new WordHyperlinks(this, null);

        internal List<WordHyperlink> Links { get; } = new List<WordHyperlink>();

        internal int Length => _text.Length;

        public WordRange Range(ref object Start, ref object End)
        {
            return new WordRange(this, ToInt(Start, 0), ToInt(End, Length));
        }

        // Plain text as Outlook shows it (without the final paragraph mark).
        public string Body
        {
            get => TextOf(0, Length - 1).Replace("\r", "\r\n").Replace("\v", "\r\n");
            set => SetContent(value ?? string.Empty, new List<(int, int, string)>());
        }

        public string HTMLBody
        {
            get
            {
                var html = new StringBuilder("<html><body><p>");
                var position = 0;
                foreach (var link in Links.OrderBy(l => l.Range.Start))
                {
                    html.Append(Encode(position, link.Range.Start));
                    html.Append("<a href=\"").Append(WebUtility.HtmlEncode(link.Address)).Append("\">").Append(Encode(link.Range.Start, link.Range.End)).Append("</a>");
                    position = link.Range.End;
                }

                html.Append(Encode(position, Length - 1));
                return html.Append("</p></body></html>").ToString();
            }
            set
            {
                var text = new StringBuilder();
                var links = new List<(int, int, string)>();
                var formats = new List<CharFormat>();
                var format = new CharFormat();
                var linkStart = 0;
                string address = null;
                var html = Regex.Replace(value ?? string.Empty, @"<head.*?</head>|<style.*?</style>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                foreach (Match token in Regex.Matches(html, @"<a\s[^>]*href=""([^""]*)""[^>]*>|(</a>)|<span\s[^>]*style=""([^""]*)""[^>]*>|(</span>)|<br\s*/?>|</p>|<[^>]*>|[^<]+", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                {
                    if (token.Groups[1].Success)
                    {
                        linkStart = text.Length;
                        address = WebUtility.HtmlDecode(token.Groups[1].Value);
                    }
                    else if (token.Groups[2].Success && address != null)
                    {
                        links.Add((linkStart, text.Length - linkStart, address));
                        address = null;
                    }
                    else if (token.Groups[3].Success || token.Groups[4].Success)
                    {
                        format = token.Groups[3].Success ? FormatOf(token.Groups[3].Value) : new CharFormat();
                    }
                    else if (Regex.IsMatch(token.Value, @"^(<br\s*/?>|</p>)$", RegexOptions.IgnoreCase))
                    {
                        text.Append('\r');
                    }
                    else if (!token.Value.StartsWith("<"))
                    {
                        text.Append(WebUtility.HtmlDecode(token.Value).Replace("\r", string.Empty).Replace("\n", string.Empty));
                    }

                    formats.AddRange(Enumerable.Range(0, text.Length - formats.Count).Select(_ => format.Copy()));
                }

                SetContent(text.ToString().TrimEnd('\r'), links, formats);
            }
        }

        /// <summary>The text with links shown as [text](address), for the host's output.</summary>
        public string Render()
        {
            var shown = new StringBuilder();
            var position = 0;
            foreach (var link in Links.OrderBy(l => l.Range.Start))
            {
                shown.Append(TextOf(position, link.Range.Start)).Append('[').Append(link.Range.Text).Append("](").Append(link.Address).Append(')');
                position = link.Range.End;
            }

            return shown.Append(TextOf(position, Length - 1)).ToString().Replace("\r", Environment.NewLine).Replace("\v", Environment.NewLine);
        }

        internal string TextOf(int start, int end) => _text.ToString(start, Math.Max(0, end - start));

        internal CharFormat FormatAt(int position) => _formats[Math.Min(Math.Max(position, 0), _formats.Count - 1)];

        internal int Clamp(int position) => Math.Min(Math.Max(position, 0), Length);

        internal void Track(WordRange range) => _ranges.Add(range);

        /// <summary>Replaces [start, end) with text (taking the font before it) and moves every range as Word does.</summary>
        internal void Replace(int start, int end, string text)
        {
            // The final paragraph mark stays: text goes before it and is never deleted with it.
            start = Math.Min(Clamp(start), Length - 1);
            end = Math.Max(start, Math.Min(Clamp(end), Length - 1));
            var format = FormatAt(start > 0 ? start - 1 : start).Copy();
            _text.Remove(start, end - start).Insert(start, text);
            _formats.RemoveRange(start, end - start);
            _formats.InsertRange(start, Enumerable.Range(0, text.Length).Select(_ => format.Copy()));
            var delta = text.Length - (end - start);
            // As in Word, a collapsed range (the Selection, or a Range saved from it) at the insertion point stays before the new text.
            foreach (var range in _ranges.Where(r => !(start == end && r.Start == start && r.End == start)))
            {
                var newStart = range.Start < start ? range.Start : range.Start >= end ? range.Start + delta : start;
                var newEnd = range.End <= start ? range.End : range.End >= end ? range.End + delta : start + text.Length;
                range.Move(newStart, Math.Max(newStart, newEnd));
            }

            Links.RemoveAll(l => l.Range.Start >= l.Range.End);
        }

        internal void Format(int start, int end, Action<CharFormat> change)
        {
            for (var i = Clamp(start); i < Clamp(end); i++)
            {
                change(_formats[i]);
            }
        }

        internal static int ToInt(object value, int missing) => value == null || value is System.Reflection.Missing ? missing : Convert.ToInt32(value);

        private void SetContent(string text, List<(int Start, int Length, string Address)> links, List<CharFormat> formats = null)
        {
            Links.Clear();
            Replace(0, Length - 1, text.Replace("\r\n", "\r").Replace("\n", "\r"));
            for (var i = 0; i < Length - 1; i++)
            {
                _formats[i] = formats?[i] ?? new CharFormat();
            }

            foreach (var link in links)
            {
                Links.Add(new WordHyperlink(this, link.Start, link.Start + link.Length, link.Address));
            }
        }

        private static string Encode(string text) => WebUtility.HtmlEncode(text).Replace("\r", "<br>").Replace("\v", "<br>");

        // Text with its fonts, as Word writes them into the mail's HTML: a span for each run that differs from the default.
        private string Encode(int start, int end)
        {
            var html = new StringBuilder();
            for (var run = start; run < end;)
            {
                var style = StyleOf(FormatAt(run));
                var next = run + 1;
                while (next < end && StyleOf(FormatAt(next)) == style)
                {
                    next++;
                }

                var text = Encode(TextOf(run, next));
                html.Append(style == StyleOf(new CharFormat()) ? text : $"<span style=\"{style}\">{text}</span>");
                run = next;
            }

            return html.ToString();
        }

        // Word's RGB is 0xBBGGRR; CSS colours are #RRGGBB.
        private static string StyleOf(CharFormat f) =>
            $"font-family:{f.Name};font-size:{f.Size.ToString(CultureInfo.InvariantCulture)}pt;color:#{f.Rgb & 0xFF:X2}{f.Rgb >> 8 & 0xFF:X2}{f.Rgb >> 16 & 0xFF:X2}"
            + (f.Underline != 0 ? ";text-decoration:underline" : string.Empty);

        private static CharFormat FormatOf(string style)
        {
            string Css(string name) => Regex.Match(style, name + @"\s*:\s*([^;]+)").Groups[1].Value.Trim();
            var format = new CharFormat { Underline = Css("text-decoration") == "underline" ? 1 : 0 };
            format.Name = Css("font-family").Length > 0 ? Css("font-family") : format.Name;
            format.Size = float.TryParse(Css("font-size").Replace("pt", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out var size) ? size : format.Size;
            var rgb = Css("color").StartsWith("#") ? Convert.ToInt32(Css("color").Substring(1), 16) : 0;
            format.Rgb = (rgb >> 16 & 0xFF) | (rgb & 0xFF00) | (rgb & 0xFF) << 16;
            return format;
        }
    }

    [StandsFor("Microsoft.Office.Interop.Word.Application")]
    public sealed class WordApplication
    {
        public WordApplication(WordDocument document)
        {
            Selection = new WordSelection(document);
        }

        public string Name => "Microsoft Word";

        public WordSelection Selection { get; }

        /// <summary>
        /// ScreenUpdating is only stored here and changes nothing. In Word, setting it to false
        /// stops the screen from redrawing until it is set back to true.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
    }

    /// <summary>A span of the document that follows edits.</summary>
    [StandsFor("Microsoft.Office.Interop.Word.Range")]
    public class WordRange
    {
        private WordFind _find;

        public WordRange(WordDocument document, int start, int end)
        {
            Document = document;
            Move(start, end);
            document.Track(this);
        }

        internal WordDocument Document { get; }

        public int Start { get; set; }

        public int End { get; set; }

        public string Text
        {
            get => Document.TextOf(Start, End);
            set
            {
                var start = Start;
                Document.Replace(Start, End, value ?? string.Empty);
                Move(start, start + (value ?? string.Empty).Length);
            }
        }

        public WordFont Font => new WordFont(this);

        public WordRange Duplicate => new WordRange(Document, Start, End);

        public WordHyperlinks Hyperlinks => new WordHyperlinks(Document, this);

        public WordFind Find => _find ?? (_find = new WordFind(this));

        internal void Move(int start, int end)
        {
            Start = Document.Clamp(start);
            End = Math.Max(Start, Document.Clamp(end));
        }

        public void Collapse(ref object Direction)
        {
            var toEnd = Direction != null && !(Direction is System.Reflection.Missing) && Convert.ToInt32(Direction) == 0;
            Move(toEnd ? End : Start, toEnd ? End : Start);
        }

        public void InsertAfter(string Text)
        {
            var start = Start;
            var end = End;
            Document.Replace(end, end, Text ?? string.Empty);
            Move(start, end + (Text ?? string.Empty).Length);
        }

        /// <summary>
        /// Unit is ignored here, so Count always counts characters. Word's Range.MoveStart moves by
        /// the unit it is given, such as words or paragraphs.
        /// </summary>
        public int MoveStart(ref object Unit, ref object Count)
        {
            var old = Start;
            Move(Start + WordDocument.ToInt(Count, 1), Math.Max(End, Start + WordDocument.ToInt(Count, 1)));
            return Start - old;
        }

        /// <summary>
        /// As in MoveStart, Unit is ignored and Count always counts characters, unlike Word, which
        /// moves the end by the given unit.
        /// </summary>
        public int MoveEnd(ref object Unit, ref object Count)
        {
            var old = End;
            End = Math.Max(Start, Document.Clamp(End + WordDocument.ToInt(Count, 1)));
            return End - old;
        }

        /// <summary>
        /// Unit is ignored, so a collapsed range deletes Count characters. Word deletes Count units
        /// of the given kind, such as words.
        /// </summary>
        public int Delete(ref object Unit, ref object Count)
        {
            if (Start == End)
            {
                var count = WordDocument.ToInt(Count, 1);
                Document.Replace(count < 0 ? Start + count : Start, count < 0 ? Start : Start + count, string.Empty);
                return Math.Abs(count);
            }

            Document.Replace(Start, End, string.Empty);
            return 1;
        }
    }

    /// <summary>The insertion point or selected text of the document's window.</summary>
    [StandsFor("Microsoft.Office.Interop.Word.Selection")]
    public sealed class WordSelection : WordRange
    {
        public WordSelection(WordDocument document)
            : base(document, 0, 0)
        {
        }

        // As in Word, the text of an insertion point is the character after it.
        public new string Text => Start == End ? Document.TextOf(Start, Math.Min(Start + 1, Document.Length)) : Document.TextOf(Start, End);

        public WordRange Range => new WordRange(Document, Start, End);

        // As in Word, an insertion point cannot follow the final paragraph mark.
        public void SetRange(int Start, int End) => Move(Math.Min(Start, Document.Length - 1), Start == End ? Math.Min(End, Document.Length - 1) : End);

        /// <summary>
        /// Count is ignored, and the search only runs forward, stopping before the final paragraph
        /// mark. In Word, Count limits how far the selection moves, and wdBackward or a negative
        /// count moves it backward.
        /// </summary>
        public int MoveUntil(ref object Cset, ref object Count)
        {
            var characters = Convert.ToString(Cset);
            var position = End;
            while (position < Document.Length - 1 && characters.IndexOf(Document.TextOf(position, position + 1)[0]) < 0)
            {
                position++;
            }

            var moved = position - End;
            Move(position, position);
            return moved;
        }

        /// <summary>
        /// Unit and Extend are ignored: the selection always collapses and moves by characters. In
        /// Word, Extend set to wdExtend extends the selection instead of collapsing it, and Unit
        /// can be words, lines and so on.
        /// </summary>
        public int MoveLeft(ref object Unit, ref object Count, ref object Extend)
        {
            var position = Document.Clamp(Start - WordDocument.ToInt(Count, 1));
            var moved = Start - position;
            Move(position, position);
            return moved;
        }

        /// <summary>
        /// As in MoveLeft, Unit and Extend are ignored here, unlike Word: the selection always
        /// collapses and moves by characters.
        /// </summary>
        public int MoveRight(ref object Unit, ref object Count, ref object Extend)
        {
            var position = Math.Min(End + WordDocument.ToInt(Count, 1), Document.Length - 1);
            var moved = position - End;
            Move(position, position);
            return moved;
        }

        public void TypeText(string Text)
        {
            var start = Start;
            Document.Replace(Start, End, Text ?? string.Empty);
            Move(start + (Text ?? string.Empty).Length, start + (Text ?? string.Empty).Length);
        }

        public void TypeParagraph() => TypeText("\r");
    }

    /// <summary>The font of a range: reads give the first character's, writes set every character's.</summary>
    [StandsFor("Microsoft.Office.Interop.Word.Font")]
    public sealed class WordFont
    {
        private readonly WordRange _range;

        public WordFont(WordRange range)
        {
            _range = range;
        }

        /// <summary>
        /// A read returns the first character's value, or that of the character before an insertion
        /// point, even when the range mixes formatting. Word returns wdUndefined (9999999) for a
        /// mixed range.
        /// </summary>
        private CharFormat First => _range.Document.FormatAt(_range.Start == _range.End ? _range.Start - 1 : _range.Start);

        public float Size { get => First.Size; set => _range.Document.Format(_range.Start, _range.End, f => f.Size = value); }

        public string Name { get => First.Name; set => _range.Document.Format(_range.Start, _range.End, f => f.Name = value); }

        public int Bold { get => First.Bold; set => _range.Document.Format(_range.Start, _range.End, f => f.Bold = value); }

        public object Underline { get => First.Underline; set => _range.Document.Format(_range.Start, _range.End, f => f.Underline = Convert.ToInt32(value)); }

        public object ColorIndex { get => First.ColorIndex; set => _range.Document.Format(_range.Start, _range.End, f => f.ColorIndex = Convert.ToInt32(value)); }

        public WordColorFormat TextColor => new WordColorFormat(() => First.Rgb, rgb => _range.Document.Format(_range.Start, _range.End, f => f.Rgb = rgb));
    }

    [StandsFor("Microsoft.Office.Interop.Word.ColorFormat")]
    public sealed class WordColorFormat
    {
        private readonly Func<int> _get;
        private readonly Action<int> _set;

        public WordColorFormat(Func<int> get, Action<int> set)
        {
            _get = get;
            _set = set;
        }

        public int RGB { get => _get(); set => _set(value); }
    }

    /// <summary>The formatting a Find looks for; unset parts match anything.</summary>
    [StandsFor("Microsoft.Office.Interop.Word.Font")]
    public sealed class FindFont
    {
        private int? _rgb;

        public float? Size { get; set; }

        public string Name { get; set; }

        public int? Bold { get; set; }

        public object Underline { get; set; }

        public object ColorIndex { get; set; }

        public WordColorFormat TextColor => new WordColorFormat(() => _rgb ?? 0, rgb => _rgb = rgb);

        internal bool IsSet => Size != null || Name != null || Bold != null || Underline != null || ColorIndex != null || _rgb != null;

        internal bool Matches(CharFormat format) =>
            (Size == null || Size == format.Size) && (Name == null || Name == format.Name) && (Bold == null || Bold == format.Bold)
            && (Underline == null || Convert.ToInt32(Underline) == format.Underline) && (ColorIndex == null || Convert.ToInt32(ColorIndex) == format.ColorIndex)
            && (_rgb == null || _rgb == format.Rgb);
    }

    [StandsFor("Microsoft.Office.Interop.Word.Replacement")]
    public sealed class WordReplacement
    {
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// This has an empty body. In Word it clears the formatting set on the replacement, but
        /// here a replacement carries only its text, which takes the font of the character before
        /// the match.
        /// </summary>
        public void ClearFormatting()
        {
        }
    }

    /// <summary>Finds text (or formatting) inside its range; a match becomes the range, and the next search goes on after it.</summary>
    [StandsFor("Microsoft.Office.Interop.Word.Find")]
    public sealed class WordFind
    {
        private readonly WordRange _range;
        private (int Start, int End, int Limit)? _lastMatch;

        public WordFind(WordRange range)
        {
            _range = range;
        }

        public string Text { get; set; } = string.Empty;

        public FindFont Font { get; set; } = new FindFont();

        public WordReplacement Replacement { get; } = new WordReplacement();

        public void ClearFormatting() => Font = new FindFont();

        /// <summary>
        /// MatchWholeWord, MatchWildcards, MatchSoundsLike, MatchAllWordForms, Forward, Wrap and
        /// the language options are ignored here. The search always runs forward inside the range,
        /// with no wildcards and no wrapping, whereas Word honours each of these. Any Replace value
        /// other than 0 or 1 acts as replace all.
        /// </summary>
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards, ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format, ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics, ref object MatchAlefHamza, ref object MatchControl)
        {
            var document = _range.Document;
            // Only ^l and ^p are translated. Word also knows other special codes, such as ^t for a
            // tab, which are searched for literally here.
            var text = (FindText as string ?? Text).Replace("^l", "\v").Replace("^p", "\r");
            var useFormat = Format is bool format && format && Font.IsSet;
            var comparison = MatchCase is bool matchCase && matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var replaceWith = ReplaceWith as string ?? Replacement.Text;
            var replace = Replace == null || Replace is System.Reflection.Missing ? 0 : Convert.ToInt32(Replace);

            var from = _range.Start;
            var limit = _range.End;
            if (_lastMatch is var last && last != null && last.Value.Start == _range.Start && last.Value.End == _range.End)
            {
                from = _range.End;
                limit = last.Value.Limit;
            }

            var found = false;
            while (true)
            {
                var match = Next(document, text, useFormat, comparison, from, limit);
                if (match == null)
                {
                    return found;
                }

                found = true;
                if (replace == 0)
                {
                    _range.Move(match.Value.Start, match.Value.End);
                    _lastMatch = (match.Value.Start, match.Value.End, limit);
                    return true;
                }

                document.Replace(match.Value.Start, match.Value.End, replaceWith);
                limit += replaceWith.Length - (match.Value.End - match.Value.Start);
                from = match.Value.Start + replaceWith.Length;
                if (replace == 1)
                {
                    return true;
                }
            }
        }

        private (int Start, int End)? Next(WordDocument document, string text, bool useFormat, StringComparison comparison, int from, int limit)
        {
            if (text.Length == 0)
            {
                if (!useFormat)
                {
                    return null;
                }

                var start = from;
                while (start < limit && !Font.Matches(document.FormatAt(start)))
                {
                    start++;
                }

                var end = start;
                while (end < limit && Font.Matches(document.FormatAt(end)))
                {
                    end++;
                }

                return end > start ? (start, end) : ((int, int)?)null;
            }

            var haystack = document.TextOf(from, limit);
            for (var index = haystack.IndexOf(text, comparison); index >= 0; index = haystack.IndexOf(text, index + 1, comparison))
            {
                var start = from + index;
                if (!useFormat || Enumerable.Range(start, text.Length).All(i => Font.Matches(document.FormatAt(i))))
                {
                    return (start, start + text.Length);
                }
            }

            return null;
        }
    }

    /// <summary>The hyperlinks of the document, or of those inside a range.</summary>
    [StandsFor("Microsoft.Office.Interop.Word.Hyperlinks")]
    public sealed class WordHyperlinks : IEnumerable
    {
        private readonly WordDocument _document;
        private readonly WordRange _within;

        public WordHyperlinks(WordDocument document, WordRange within)
        {
            _document = document;
            _within = within;
        }

        public int Count => Items().Count();

        /// <summary>
        /// SubAddress, ScreenTip and Target are ignored, so a link keeps only its address and its
        /// shown text, whereas Word stores them on the hyperlink.
        /// </summary>
        public WordHyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
        {
            var anchor = (WordRange)Anchor;
            var address = Convert.ToString(Address);
            var shown = TextToDisplay as string ?? (anchor.Start == anchor.End ? address : anchor.Text);
            var start = Math.Min(anchor.Start, _document.Length - 1);
            var selection = _document.Application.Selection;
            var atSelection = selection.Start == anchor.Start && selection.End == anchor.End;
            _document.Replace(anchor.Start, anchor.End, shown);
            var link = new WordHyperlink(_document, start, start + shown.Length, address);
            if (atSelection)
            {
                // The insertion point goes on after a link added at it.
                selection.Move(link.Range.End, link.Range.End);
            }

            _document.Links.Add(link);
            return link;
        }

        public IEnumerator GetEnumerator() => Items().ToList().GetEnumerator();

        private IEnumerable<WordHyperlink> Items() =>
            _document.Links.OrderBy(l => l.Range.Start).Where(l => _within == null || (l.Range.Start >= _within.Start && l.Range.End <= _within.End));
    }

    [StandsFor("Microsoft.Office.Interop.Word.Hyperlink")]
    public sealed class WordHyperlink
    {
        public WordHyperlink(WordDocument document, int start, int end, string address)
        {
            Range = new WordRange(document, start, end);
            Address = address;
        }

        public string Address { get; set; }

        public string TextToDisplay
        {
            get => Range.Text;
            set => Range.Text = value;
        }

        public WordRange Range { get; }
    }
}
