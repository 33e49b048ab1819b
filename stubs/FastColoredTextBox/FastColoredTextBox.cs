// A small replacement for the FastColoredTextBox control, written for this project from the way ELROBEX uses it
// (FormFormulaTracer and Utility/Utilities.cs): a text box that draws its text in the colours of
// the styles set on regular-expression matches, with a line-number gutter, bracket highlighting, selection, copy,
// plain typing unless ReadOnly, and tooltips for the hovered word. It keeps no undo history.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FastColoredTextBoxNS
{
	/// <summary>
	/// Colouring runs one way. The Text setter gives every character a fresh, empty style slot and
	/// raises TextChanged, whose handlers fill CharStyles through Range.SetStyle and ClearStyle.
	/// OnPaint then reads those slots cell by cell. Typing and Delete go through Replace and so
	/// through the Text setter, which means every edit starts from no styles and relies on the
	/// TextChanged handlers to colour the text again.
	/// </summary>
	public enum Language { Custom }

	public enum StyleIndex { All }

	public enum BracketsHighlightStrategy { Strategy1 }

	/// <summary>
	/// Accepted from the designer; not used.
	/// </summary>
	public class ServiceColors
	{
	}

	public abstract class Style
	{
	}

	public class TextStyle : Style
	{
		public TextStyle(Brush foreBrush, Brush backgroundBrush, FontStyle fontStyle)
		{
			ForeBrush = foreBrush;
			BackgroundBrush = backgroundBrush;
			FontStyle = fontStyle;
		}

		public Brush ForeBrush { get; }
		public Brush BackgroundBrush { get; }
		public FontStyle FontStyle { get; }
	}

	public class MarkerStyle : Style
	{
		public MarkerStyle(Brush backgroundBrush)
		{
			BackgroundBrush = backgroundBrush;
		}

		public Brush BackgroundBrush { get; }
	}

	public class AutocompleteItem
	{
		public AutocompleteItem(string text)
		{
			Text = text;
		}

		public string Text { get; }
		public int ImageIndex { get; set; } = -1;
		public string ToolTipTitle { get; set; }
		public string ToolTipText { get; set; }
	}

	public class SnippetAutocompleteItem : AutocompleteItem
	{
		public SnippetAutocompleteItem(string snippet) : base(snippet)
		{
		}
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(Range changedRange)
		{
			ChangedRange = changedRange;
		}

		public Range ChangedRange { get; }
	}

	public class ToolTipNeededEventArgs : EventArgs
	{
		public ToolTipNeededEventArgs(string hoveredWord)
		{
			HoveredWord = hoveredWord;
		}

		public string HoveredWord { get; }
		public string ToolTipTitle { get; set; }
		public string ToolTipText { get; set; }
	}

	/// <summary>
	/// The whole text of a box.
	/// </summary>
	public class Range
	{
		private readonly FastColoredTextBox _box;

		public Range(FastColoredTextBox box)
		{
			_box = box;
		}

		/// <summary>
		/// Gives the style to the characters of every match that have no style yet, so the first style set wins.
		/// </summary>
		public void SetStyle(Style style, Regex regex)
		{
			var styles = _box.CharStyles;
			foreach (Match m in regex.Matches(_box.Text))
			{
				for (int i = m.Index; i < m.Index + m.Length; i++)
				{
					if (styles[i] == null) styles[i] = style;
				}
			}
			_box.Invalidate();
		}

		public void ClearStyle(params Style[] styles)
		{
			var chars = _box.CharStyles;
			for (int i = 0; i < chars.Length; i++)
			{
				if (Array.IndexOf(styles, chars[i]) >= 0) chars[i] = null;
			}
			_box.Invalidate();
		}

		public void ClearStyle(StyleIndex styles)
		{
			Array.Clear(_box.CharStyles, 0, _box.CharStyles.Length);
			_box.Invalidate();
		}
	}

	public class FastColoredTextBox : UserControl, ISupportInitialize
	{
		private string _text = "";
		private readonly List<Style> _styles = new List<Style>();
		private readonly ToolTip _toolTip = new ToolTip();
		private string _hoveredWord = "";
		private int _anchor;
		private int _caret;

		public FastColoredTextBox()
		{
			DoubleBuffered = true;
			AutoScroll = true;
			OnFontChanged(EventArgs.Empty);
		}

		public new event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<ToolTipNeededEventArgs> ToolTipNeeded;

		internal Style[] CharStyles { get; private set; } = new Style[0];

		public bool ReadOnly { get; set; }
		public Color SelectionColor { get; set; } = Color.FromArgb(60, 0, 0, 255);
		public Color CaretColor { get; set; } = Color.Black;
		public Color IndentBackColor { get; set; } = Color.WhiteSmoke;
		public Color LineNumberColor { get; set; } = Color.Teal;
		public char LeftBracket { get; set; } = '(';
		public char RightBracket { get; set; } = ')';
		public char LeftBracket2 { get; set; } = '[';
		public char RightBracket2 { get; set; } = ']';
		public MarkerStyle BracketsStyle { get; set; }
		public MarkerStyle BracketsStyle2 { get; set; }
		public int ReservedCountOfLineNumberChars { get; set; } = 1;
		public Padding Paddings { get; set; }
		public int CharWidth { get; set; }
		public int CharHeight { get; set; }
		// Accepted from the designer and the setup code; this replacement has no use for them.
		public bool ShowFoldingLines { get; set; }
		public Language Language { get; set; }
		public BracketsHighlightStrategy BracketsHighlightStrategy { get; set; }
		public Color DisabledColor { get; set; }
		public bool AutoIndent { get; set; }
		public bool AutoIndentChars { get; set; }
		public string AutoIndentCharsPatterns { get; set; }
		public char[] AutoCompleteBracketsList { get; set; }
		public Brush BackBrush { get; set; }
		public int DefaultMarkerSize { get; set; }
		public string Hotkeys { get; set; }
		public bool IsReplaceMode { get; set; }
		public ServiceColors ServiceColors { get; set; }
		public int Zoom { get; set; } = 100;

		public override string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				CharStyles = new Style[_text.Length];
				_anchor = _caret = Math.Min(_caret, _text.Length);
				UpdateScrollSize();
				OnTextChanged();
				Invalidate();
			}
		}

		/// <summary>
		/// The whole text.
		/// </summary>
		public Range Range => new Range(this);

		public int AddStyle(Style style)
		{
			_styles.Add(style);
			return _styles.Count - 1;
		}

		public void ClearStylesBuffer()
		{
			_styles.Clear();
			Array.Clear(CharStyles, 0, CharStyles.Length);
		}

		public void OnTextChanged()
		{
			TextChanged?.Invoke(this, new TextChangedEventArgs(Range));
		}

		/// <summary>
		/// Language.Custom leaves the colouring to the TextChanged handlers.
		/// </summary>
		public void OnSyntaxHighlight(TextChangedEventArgs args)
		{
			Invalidate();
		}

		/// <summary>
		/// No undo history is kept.
		/// </summary>
		public void ClearUndo()
		{
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		private int TextLeft => (Math.Max(ReservedCountOfLineNumberChars, LineStarts().Count.ToString().Length) + 2) * CharWidth + Paddings.Left;

		private List<int> LineStarts()
		{
			var starts = new List<int> { 0 };
			for (int i = 0; i < _text.Length; i++)
			{
				if (_text[i] == '\n') starts.Add(i + 1);
			}
			return starts;
		}

		private void UpdateScrollSize()
		{
			var starts = LineStarts();
			int longest = 0;
			for (int line = 0; line < starts.Count; line++) longest = Math.Max(longest, LineEnd(starts, line) - starts[line]);
			AutoScrollMinSize = new Size(TextLeft + Paddings.Right + longest * CharWidth, Paddings.Vertical + starts.Count * CharHeight);
		}

		private int LineEnd(List<int> starts, int line)
		{
			int end = line + 1 < starts.Count ? starts[line + 1] - 1 : _text.Length;
			return end > starts[line] && _text[end - 1] == '\r' ? end - 1 : end;
		}

		private int IndexAt(Point p)
		{
			var starts = LineStarts();
			int line = Math.Max(0, Math.Min(starts.Count - 1, (p.Y - AutoScrollPosition.Y - Paddings.Top) / CharHeight));
			int column = (p.X - AutoScrollPosition.X - TextLeft + CharWidth / 2) / CharWidth;
			return starts[line] + Math.Max(0, Math.Min(column, LineEnd(starts, line) - starts[line]));
		}

		private Point PointOf(int index)
		{
			var starts = LineStarts();
			int line = starts.FindLastIndex(s => s <= index);
			return new Point(TextLeft + (index - starts[line]) * CharWidth + AutoScrollPosition.X, Paddings.Top + line * CharHeight + AutoScrollPosition.Y);
		}

		private void Replace(string text)
		{
			int from = Math.Min(_anchor, _caret), length = Math.Abs(_anchor - _caret);
			_anchor = _caret = from + text.Length;
			Text = _text.Remove(from, length).Insert(from, text);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _toolTip.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			CharWidth = TextRenderer.MeasureText("MMMMMMMMMM", Font, Size.Empty, TextFormatFlags.NoPadding).Width / 10;
			CharHeight = Font.Height;
			UpdateScrollSize();
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			_caret = IndexAt(e.Location);
			if ((ModifierKeys & Keys.Shift) == 0) _anchor = _caret;
			Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
			{
				_caret = IndexAt(e.Location);
				Invalidate();
			}
			int i = IndexAt(e.Location), start = i, end = i;
			while (start > 0 && IsWordChar(_text[start - 1])) start--;
			while (end < _text.Length && IsWordChar(_text[end])) end++;
			string word = _text.Substring(start, end - start);
			if (word == _hoveredWord) return;
			_hoveredWord = word;
			var args = new ToolTipNeededEventArgs(word);
			if (word.Length > 0) ToolTipNeeded?.Invoke(this, args);
			_toolTip.ToolTipTitle = args.ToolTipTitle ?? "";
			_toolTip.SetToolTip(this, args.ToolTipText);
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return (keyData & Keys.KeyCode) == Keys.Delete || base.IsInputKey(keyData);
		}

		/// <summary>
		/// Only Ctrl+A, Ctrl+C and Delete are handled here. The arrow keys, Home, End, Ctrl+V,
		/// Ctrl+X and Ctrl+Z do nothing, whereas FastColoredTextBox moves the caret, pastes, cuts
		/// and undoes with them.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Control && e.KeyCode == Keys.A)
			{
				_anchor = 0;
				_caret = _text.Length;
				Invalidate();
			}
			else if (e.Control && e.KeyCode == Keys.C && _text.Length > 0)
			{
				Clipboard.SetText(_anchor == _caret ? _text : _text.Substring(Math.Min(_anchor, _caret), Math.Abs(_anchor - _caret)));
			}
			else if (e.KeyCode == Keys.Delete && !ReadOnly)
			{
				if (_anchor == _caret && _caret < _text.Length) _caret++;
				Replace("");
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (ReadOnly || (e.KeyChar < ' ' && e.KeyChar != '\b' && e.KeyChar != '\r')) return;
			if (e.KeyChar == '\b' && _anchor == _caret && _caret > 0) _caret--;
			Replace(e.KeyChar == '\b' ? "" : e.KeyChar == '\r' ? Environment.NewLine : e.KeyChar.ToString());
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			var starts = LineStarts();
			int left = TextLeft;
			using (var gutter = new SolidBrush(IndentBackColor)) g.FillRectangle(gutter, 0, 0, left - CharWidth, ClientSize.Height);
			int from = Math.Min(_anchor, _caret), to = Math.Max(_anchor, _caret);
			var fonts = new Dictionary<FontStyle, Font> { { Font.Style, Font } };
			using (var selection = new SolidBrush(SelectionColor))
			{
				for (int line = 0; line < starts.Count; line++)
				{
					int y = Paddings.Top + line * CharHeight + AutoScrollPosition.Y;
					if (y + CharHeight < 0 || y > ClientSize.Height) continue;
					TextRenderer.DrawText(g, (line + 1).ToString(), Font, new Rectangle(0, y, left - CharWidth * 3 / 2, CharHeight), LineNumberColor, TextFormatFlags.Right | TextFormatFlags.NoPadding);
					for (int i = starts[line]; i < LineEnd(starts, line); i++)
					{
						var cell = new Rectangle(left + (i - starts[line]) * CharWidth + AutoScrollPosition.X, y, CharWidth, CharHeight);
						if (cell.Right < left || cell.Left > ClientSize.Width) continue;
						var style = CharStyles[i] as TextStyle;
						if (style?.BackgroundBrush != null) g.FillRectangle(style.BackgroundBrush, cell);
						if (CharStyles[i] is MarkerStyle marker) g.FillRectangle(marker.BackgroundBrush, cell);
						if (i >= from && i < to) g.FillRectangle(selection, cell);
						var color = style?.ForeBrush is SolidBrush brush ? brush.Color : ForeColor;
						var fontStyle = style?.FontStyle ?? Font.Style;
						if (!fonts.ContainsKey(fontStyle)) fonts[fontStyle] = new Font(Font, fontStyle);
						TextRenderer.DrawText(g, _text[i].ToString(), fonts[fontStyle], cell, color, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
					}
				}
			}
			foreach (var font in fonts.Values)
			{
				if (font != Font) font.Dispose();
			}
			MarkBrackets(g, LeftBracket, RightBracket, BracketsStyle);
			MarkBrackets(g, LeftBracket2, RightBracket2, BracketsStyle2);
			if (Focused && !ReadOnly)
			{
				var p = PointOf(_caret);
				using (var pen = new Pen(CaretColor)) g.DrawLine(pen, p.X, p.Y, p.X, p.Y + CharHeight);
			}
		}

		// Marks the bracket at the caret (an opening one after it or a closing one before it) and its partner.
		private void MarkBrackets(Graphics g, char open, char close, MarkerStyle style)
		{
			if (style == null) return;
			int a = -1, b = -1;
			if (_caret < _text.Length && _text[_caret] == open) b = Partner(a = _caret, 1, open, close);
			else if (_caret > 0 && _text[_caret - 1] == close) b = Partner(a = _caret - 1, -1, close, open);
			if (b < 0) return;
			foreach (int i in new[] { a, b })
			{
				g.FillRectangle(style.BackgroundBrush, new Rectangle(PointOf(i), new Size(CharWidth, CharHeight)));
			}
		}

		private int Partner(int from, int step, char self, char partner)
		{
			for (int i = from, depth = 0; i >= 0 && i < _text.Length; i += step)
			{
				if (_text[i] == self) depth++;
				else if (_text[i] == partner && --depth == 0) return i;
			}
			return -1;
		}
	}
}
