/*
 * Converts a text-box selection to and from Range<int>. For ITextBoxEx boxes the directed Start is
 * the anchor and End is the caret side.
 */
using System;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Types;
using MisaZo.Win.Forms.Interfaces;

public static class _TextBoxBase_Extensions
{
    public static Range<int> GetSelection(this TextBoxBase This)
    {
        return new Range<int>(This.SelectionStart, This.SelectionStart + This.SelectionLength);
    }

    public static Range<int> GetSelectionDirected(this TextBoxBase This)
    {
        if (This is ITextBoxEx thisEx)
            switch (thisEx.SelectionDirection)
            {
                case Direction.Forward:
                    return new Range<int>(This.SelectionStart, This.SelectionStart + This.SelectionLength);
                default:
                    // A non-forward selection swaps the ends: SelectionStart 2 with length 3 gives
                    // Start 5 and End 2.
                    return new Range<int>(This.SelectionStart + This.SelectionLength, This.SelectionStart);
            }

        return new Range<int>(This.SelectionStart, This.SelectionStart + This.SelectionLength);
    }

    /// <summary>
    /// Plain text boxes get start and length only, so the direction is lost.
    /// </summary>
    public static void Select(this TextBoxBase This, Range<int> selection)
    {
        if (This is ITextBoxEx thisEx)
            thisEx.SelectDirected(selection);
        else
            This.Select(selection.Start, selection.GetLength());
    }
}
