// Stand-in for the Android.Text bindings of Mono.Android (text watchers, editable and spanned
// text, input types and filters, Html, TextUtils, the text layouts and spans, movement and
// transformation methods): spans are kept with their text; StaticLayout wraps a text into lines
// by the paint's measure and draws them on a canvas, with SkiaSharp.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Graphics;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000,
        TextFlagCapSentences = 0x4000, TextFlagMultiLine = 0x20000, TextFlagImeMultiLine = 0x40000,
        TextVariationEmailAddress = 0x20, TextVariationLongMessage = 0x50, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90
    }

    [Flags]
    public enum SpanTypes { InclusiveExclusive = 17, InclusiveInclusive = 18, ExclusiveExclusive = 33, ExclusiveInclusive = 34 }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int beforeCount, int afterCount)
        {
            Text = text?.ToString() ?? "";
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);

        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);

        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class kind);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    public interface IEditable : ISpannable
    {
    }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    /// <summary>Keeps a text to at most Max characters: what doesn't fit of the new input is dropped.</summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }

        public int Max { get; }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep <= 0)
                return new Java.Lang.String("");
            if (keep >= end - start)
                return null;
            // Unlike Android's LengthFilter, this stub may cut a surrogate pair in two.
            return new Java.Lang.String(source.ToString().Substring(start, keep));
        }
    }

    /// <summary>A text with its spans (the span object and its range).</summary>
    public class SpannableString : Java.Lang.Object, ISpannable
    {
        protected readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableString(string source)
        {
            Text = source ?? "";
        }

        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString())
        {
            // Unlike Android, which copies spans from any Spanned source, this stub copies them
            // only from a SpannableString.
            if (source is SpannableString spanned)
                spans.AddRange(spanned.spans);
        }

        protected string Text { get; set; }

        public int Length() => Text.Length;

        public char CharAt(int index) => Text[index];

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > Text.Length || start > end)
                throw new Java.Lang.IndexOutOfBoundsException($"setSpan ({start} ... {end}) ends beyond length {Text.Length}");
            spans.Add((what, start, end, flags));
        }

        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class kind)
        {
            return spans.FindAll(s => s.Start < end && s.End > start && (kind == null || kind.IsInstance(s.What))).ConvertAll(s => s.What).ToArray();
        }

        public override string ToString() => Text;
    }

    public class SpannableStringBuilder : SpannableString, IEditable
    {
        public SpannableStringBuilder() : base("") { }

        public SpannableStringBuilder(string text) : base(text) { }

        public SpannableStringBuilder Delete(int start, int end)
        {
            Text = Text.Remove(start, end - start);
            // Unlike Android, which shifts spans after the deleted range back by its length, this
            // stub leaves their offsets unchanged.
            spans.RemoveAll(s => s.Start >= start && s.End <= end);
            return this;
        }

        public SpannableStringBuilder Append(string text)
        {
            Text += text;
            return this;
        }

        public SpannableStringBuilder Append(Java.Lang.ICharSequence text)
        {
            int offset = Text.Length;
            Text += text?.ToString();
            if (text is SpannableString spanned)
                foreach (var span in spanned.GetSpans(0, int.MaxValue, null))
                    SetSpan(span, offset, Text.Length, SpanTypes.ExclusiveExclusive);
            return this;
        }
    }

    public static class TextUtils
    {
        public enum TruncateAt { Start = 0, Middle = 1, End = 2, Marquee = 3 }

        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    /// <summary>HTML to text: tags are dropped, links keep their text as a URLSpan, entities decoded.</summary>
    public static class Html
    {
        private static readonly Regex Link = new Regex("<a\\s[^>]*href\\s*=\\s*['\"]([^'\"]*)['\"][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Break = new Regex("<br\\s*/?>|</p>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex("<[^>]+>");

        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// This stub ignores the flags and makes spans only for links, while Android also turns
        /// tags such as b or i into spans.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var builder = new SpannableStringBuilder();
            int at = 0;
            foreach (Match link in Link.Matches(source ?? ""))
            {
                builder.Append(PlainText(source.Substring(at, link.Index - at)));
                int start = builder.Length();
                builder.Append(PlainText(link.Groups[2].Value));
                builder.SetSpan(new Android.Text.Style.URLSpan(link.Groups[1].Value), start, builder.Length(), SpanTypes.ExclusiveExclusive);
                at = link.Index + link.Length;
            }
            builder.Append(PlainText((source ?? "").Substring(at)));
            return builder;
        }

        private static string PlainText(string html) => System.Net.WebUtility.HtmlDecode(Tag.Replace(Break.Replace(html, "\n"), ""));
    }

    public class TextPaint : Paint
    {
        public TextPaint() { }

        public TextPaint(PaintFlags flags) : base(flags) { }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment { AlignNormal = 0, AlignOpposite = 1, AlignCenter = 2 }
    }

    /// <summary>A text broken into lines no wider than the width (at spaces where it can), drawn line by line.</summary>
    public class StaticLayout : Layout
    {
        private readonly List<string> lines = new List<string>();
        private readonly TextPaint paint;

        /// <summary>
        /// This stub ignores includePad, while Android adds extra top and bottom padding when it is
        /// true.
        /// </summary>
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
        {
            this.paint = paint;
            Text = source ?? "";
            Width = width;
            GetAlignment = align;
            SpacingMultiplier = spacingMult;
            SpacingAdd = spacingAdd;
            foreach (var paragraph in Text.Split('\n'))
                BreakLines(paragraph);
        }

        public StaticLayout(Java.Lang.ICharSequence source, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
            : this(source?.ToString(), paint, width, align, spacingMult, spacingAdd, includePad) { }

        private void BreakLines(string paragraph)
        {
            string line = "";
            foreach (var word in paragraph.Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && paint.MeasureText(candidate) > Width)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = candidate;
                }
                while (line.Length > 1 && paint.MeasureText(line) > Width)
                {
                    int fit = line.Length - 1;
                    while (fit > 1 && paint.MeasureText(line.Substring(0, fit)) > Width)
                        fit--;
                    lines.Add(line.Substring(0, fit));
                    line = line.Substring(fit);
                }
            }
            lines.Add(line);
        }

        public string Text { get; }

        public int Width { get; }

        public Alignment GetAlignment { get; }

        public float SpacingMultiplier { get; }

        public float SpacingAdd { get; }

        public int LineCount => lines.Count;

        private float LineHeight => paint.FontSpacing * SpacingMultiplier + SpacingAdd;

        public int Height => (int)Math.Ceiling(LineHeight * lines.Count);

        public int GetLineTop(int line) => (int)(LineHeight * line);

        public int GetLineBaseline(int line) => (int)(LineHeight * line - paint.Ascent());

        public float GetLineWidth(int line) => paint.MeasureText(lines[line]);

        public void Draw(Canvas canvas)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                float x = GetAlignment switch
                {
                    Alignment.AlignOpposite => Width - GetLineWidth(i),
                    Alignment.AlignCenter => (Width - GetLineWidth(i)) / 2,
                    _ => 0
                };
                canvas.DrawText(lines[i], x, GetLineBaseline(i), paint);
            }
        }
    }
}

namespace Android.Text.Style
{
    public class CharacterStyle : Java.Lang.Object
    {
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Color color)
        {
            ForegroundColor = color;
        }

        public Color ForegroundColor { get; }
    }

    public class UnderlineSpan : CharacterStyle
    {
    }

    public class StyleSpan : CharacterStyle
    {
        public StyleSpan(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }
    }

    public class URLSpan : CharacterStyle
    {
        public URLSpan(string url)
        {
            URL = url;
        }

        public string URL { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public interface ITransformationMethod
    {
    }

    /// <summary>Links in the text can be tapped; the host opens a URLSpan's URL.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}
