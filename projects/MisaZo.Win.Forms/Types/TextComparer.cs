/*
 * Compares the texts of two text boxes line by line and colours lines as equal or added. DoCompare
 * pulls one line at a time from each text with GetLineRange and tests pairs with LinesMatch, which
 * ignores leading and trailing whitespace. It then paints ranges through Mark, which only changes
 * RichTextBox controls. The constructor keeps both boxes and subscribes to their TextChanged and
 * Scroll events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.Types;
public class TextComparer<TTextBox> where TTextBox: TextBoxBase, IScrollableControl {
  private readonly TTextBox _leftTextBox;
  private readonly TTextBox _rightTextBox;

  public TextComparer(TTextBox leftTextBox, TTextBox rightTextBox) {
    this._leftTextBox = leftTextBox;
    this._rightTextBox = rightTextBox;
  
    leftTextBox.TextChanged += _leftTextBox_TextChanged;
    leftTextBox.Scroll += _leftTextBox_Scroll;
    rightTextBox.TextChanged += _rightTextBox_TextChanged;
    rightTextBox.Scroll += _rightTextBox_Scroll;
  }

  private void _rightTextBox_Scroll(object sender, ScrollEventArgs e) {
  }

  private void _leftTextBox_Scroll(object sender, ScrollEventArgs e) {
  }

  private void _leftTextBox_TextChanged(object sender, EventArgs e) {
    
  }

  private void _rightTextBox_TextChanged(object sender, EventArgs e) {
    
  }

  /// <summary>
  /// Walks both texts with separate cursors. Each pass takes the next line from each side and
  /// either marks them equal, or searches ahead on the left for a line equal to the current right
  /// line.
  /// </summary>
  private void DoCompare() {
    string leftText = _leftTextBox.Text;
    string rightText = _rightTextBox.Text;

    int leftPos = 0;
    int rightPos = 0;

    while(true) {
      Range<int>? leftLineRange = GetLineRange(leftText, ref leftPos);
      Range<int>? rightLineRange = GetLineRange(rightText, ref rightPos);

      // Left side exhausted: everything from the current right line to the end of the right text
      // counts as added.
      if(leftLineRange == null) {
        if(rightLineRange != null) Mark(_rightTextBox, new Range<int>(rightLineRange.Value.Start, rightText.Length), TextState.Added);
        break;
      }

      // Right side exhausted: the remaining left text is marked added.
      if(rightLineRange == null) {
        Mark(_leftTextBox, new Range<int>(leftLineRange.Value.Start, leftText.Length), TextState.Added);
        break;
      }

      if(LinesMatch(leftText, leftLineRange.Value, rightText, rightLineRange.Value)) {
        Mark(_leftTextBox, leftLineRange.Value, TextState.Equal);
        Mark(_rightTextBox, rightLineRange.Value, TextState.Equal);
        continue;
      }

      // Lookahead cursors start just after the current lines. The left one scans forward for a
      // line equal to the current right line. Example: left "a\nx\nb" and right "a\nb": after "a"
      // matches, "x" fails against "b", the scan finds "b", "x" is marked added, and leftPos moves
      // past "b".
      int leftLinePos = leftPos;
      int rightLinePos = rightPos;
      while(true) {
        Range<int>? leftLinePosLR = GetLineRange(leftText, ref leftLinePos);
        if(leftLinePosLR != null) {
          if(LinesMatch(leftText, leftLinePosLR.Value, rightText, rightLineRange.Value)) {
            // The skipped-over left lines, from the current left line up to the matching one, are
            // marked added.
            Mark(_leftTextBox, new Range<int>(leftLineRange.Value.Start, leftLinePosLR.Value.Start), TextState.Added);
            Mark(_leftTextBox, leftLinePosLR.Value, TextState.Equal);
            Mark(_rightTextBox, rightLineRange.Value, TextState.Equal);
            leftPos = leftLinePos;
            break;
          }
        } else {
          // No later left line matches, so the right line counts as added. leftPos rewinds to the
          // current left line so it is tried again against the next right line.
          Mark(_rightTextBox, rightLineRange.Value, TextState.Added);
          leftPos = leftLineRange.Value.Start;
          break;
        }

        Range<int>? rightLinePosLR = GetLineRange(rightText, ref rightLinePos);
      }
    }
  }

  /// <summary>
  /// Selects the range and sets background and text colours by state: white on black for equal,
  /// blue tones for added, red tones for changed. Other box types are left untouched.
  /// </summary>
  private void Mark(TextBoxBase textBoxBase, Range<int> range, TextState textState) {
    if(textBoxBase is RichTextBox richTextBox) {
      richTextBox.Select(range);
      switch(textState) {
        case TextState.Equal:
          richTextBox.SelectionBackColor = Color.White;
          richTextBox.SelectionColor = Color.Black;
          break;
        case TextState.Added:
          richTextBox.SelectionBackColor = Color.FromArgb(200, 200, 255);
          richTextBox.SelectionColor = Color.FromArgb(0, 0, 255);
          break;
        case TextState.Changed:
          richTextBox.SelectionBackColor = Color.FromArgb(255, 200, 200);
          richTextBox.SelectionColor = Color.FromArgb(255, 0, 0);
          break;
      }
    }
  }

  private enum TextState {
    Equal,
    Added,
    Changed
  }

  /// <summary>
  /// Returns the span of the line starting at i, excluding the newline, as [start, end), and leaves
  /// i just past the newline. For "ab\ncd" at i=0 it returns (0,2) and sets i=3. It returns null
  /// when no characters precede the newline or the end of text, so an empty line yields null too,
  /// while i still steps over its newline.
  /// </summary>
  private Range<int>? GetLineRange(string text, ref int i) {
    int start = i;
    while(i<text.Length) {
      if(text[i]=='\n') {
        break;
      }
      i++;
    }

    Range<int>? range = start==i ? null : new Range<int>(start, i);
    if(i<text.Length) i++;
    return range;
  }

  /// <summary>
  /// Compares two line ranges after trimming whitespace at both ends. Any whitespace run met at the
  /// same point in both lines is skipped as a unit, so "a  b" matches "a b". Whitespace on only one
  /// side fails the comparison, so "a b" does not match "ab".
  /// </summary>
  private bool LinesMatch(string leftText, Range<int> leftLineRange, string rightText, Range<int> rightLineRange) {
    int leftPos = leftLineRange.Start;
    int rightPos = rightLineRange.Start;
    StringHelper.SkipWhitespace(leftText, leftLineRange.End, Direction.Forward, ref leftPos);
    StringHelper.SkipWhitespace(rightText, rightLineRange.End, Direction.Forward, ref rightPos);

    // End is exclusive, so the last character index is End - 1 before trailing whitespace is
    // trimmed backward.
    int leftEnd = leftLineRange.End - 1;
    int rightEnd = rightLineRange.End -1 ;
    StringHelper.SkipWhitespace(leftText, leftPos, Direction.Backward, ref leftEnd);
    StringHelper.SkipWhitespace(rightText, rightPos, Direction.Backward, ref rightEnd);
    
    while(leftPos <= leftEnd && rightPos <= rightEnd) {
      char left = leftText[leftPos];
      char right = rightText[rightPos];

      if(char.IsWhiteSpace(left) && char.IsWhiteSpace(right)) {
        StringHelper.SkipWhitespace(leftText, leftEnd, Direction.Forward, ref leftPos);
        StringHelper.SkipWhitespace(rightText, rightEnd, Direction.Forward, ref rightPos);
        continue;
      }

      if(left != right) return false;
      leftPos++;
      rightPos++;
    }

    // Both cursors must pass their trimmed ends together; if one line has characters left, it is
    // longer and the lines differ.
    return leftPos > leftEnd && rightPos > rightEnd;
  }


}
