/*
 * Adds word-wise caret moves, selection and deletion, plus undo and redo, to text boxes that
 * implement ITextBoxEx. ProcessCommand dispatches a command to a helper. The helpers find word
 * boundaries from the active end of the directed selection, using GetPreviousWordIndex and
 * GetNextWordIndex, and apply the result through the Range-based Select, which keeps the
 * direction. A false result means the command was not handled, so the caller can fall back to
 * default handling.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Attributes;
using MisaZo.Types;
using MisaZo.Win.Forms.Enums;
using MisaZo.Win.Forms.Interfaces;

[LoMI]
public static class _ITextBoxEx_Extensions
{
    public static bool ProcessCommand<T>(this T This, TextBoxCommand command)
        where T : TextBoxBase, ITextBoxEx
    {
        switch (command)
        {
            case TextBoxCommand.PreviousWord:
                This.ProcessCommand_PreviousWord();
                break;
            case TextBoxCommand.NextWord:
                This.ProcessCommand_NextWord();
                break;
            case TextBoxCommand.SelectPreviousWord:
                This.ProcessCommand_SelectPreviousWord();
                break;
            case TextBoxCommand.SelectNextWord:
                This.ProcessCommand_SelectNextWord();
                break;
            case TextBoxCommand.DeletePreviousWord:
                This.ProcessCommand_DeletePreviousWord();
                break;
            case TextBoxCommand.DeleteNextWord:
                This.ProcessCommand_DeleteNextWord();
                break;
            case TextBoxCommand.Undo:
                ((ITextBoxEx)This).Undo();
                break;
            case TextBoxCommand.Redo:
                This.Redo();
                break;
            default:
                return false;
        }
        return true;
    }

    private static void ProcessCommand_PreviousWord<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        var index = This.GetPreviousWordIndex();
        // A length of 0 collapses any selection to a caret at the word boundary.
        This.Select(index, 0);
    }

    private static void ProcessCommand_NextWord<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        var index = This.GetNextWordIndex();
        This.Select(index, 0);
    }

    private static void ProcessCommand_SelectPreviousWord<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        var index = This.GetPreviousWordIndex();
        // Keeps the anchor, which is the directed Start, and moves only the active end. Repeated
        // calls therefore grow or shrink the selection from the same anchor.
        This.Select(new Range<int>(This.GetSelectionDirected().Start, index));
    }

    private static void ProcessCommand_SelectNextWord<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        var index = This.GetNextWordIndex();
        This.Select(new Range<int>(This.GetSelectionDirected().Start, index));
    }

    private static void ProcessCommand_DeletePreviousWord<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        var index = This.GetPreviousWordIndex();
        // Removes everything from the previous word's start to the end of the selection, so
        // selected text is deleted as well.
        This.Text = This.Text.Substring(0, index) + This.Text.Substring(This.SelectionStart + This.SelectionLength);
        This.Select(new Range<int>(index));
    }

    private static void ProcessCommand_DeleteNextWord<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        var start = This.SelectionStart;
        var index = This.GetNextWordIndex();
        // Removes from the selection start to the next word's start, then leaves the caret where
        // the deletion began.
        This.Text = This.Text.Substring(0, This.SelectionStart) + This.Text.Substring(index);
        This.Select(new Range<int>(start));
    }

    private static int GetPreviousWordIndex<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        // Steps back from the character before the active end over spaces and tabs. For example,
        // with End 4 in "ab  " it skips indexes 3 and 2 and stops on 'b' at 1, then asks for the
        // word start from index 2. If the text before End is all whitespace, i reaches -1 and
        // index 0 is used.
        var i = This.GetSelectionDirected().End - 1;
        while (i >= 0 && (This.Text[i] == ' ' || This.Text[i] == '\t'))
            i--;
        i = This.GetFirstCharIndexOfWord(i + 1);
        return i;
    }

    private static int GetNextWordIndex<T>(this T This)
        where T : TextBoxBase, ITextBoxEx
    {
        // Moves to the end of the current word, then past any spaces and tabs. The result is never
        // more than Text.Length.
        var i = This.GetSelectionDirected().End;
        i = This.GetLastCharIndexOfWord(i);
        while (i < This.Text.Length && (This.Text[i] == ' ' || This.Text[i] == '\t'))
            i++;
        return i;
    }
}
