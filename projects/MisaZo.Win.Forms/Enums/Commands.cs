namespace MisaZo.Win.Forms.Enums
{
	/// <summary> The commands of RichTextBoxEx's keyboard (TextBoxKeyboard). </summary>
	public enum TextBoxCommand
	{
		PreviousWord,
		NextWord,
		SelectPreviousWord,
		SelectNextWord,
		DeletePreviousWord,
		DeleteNextWord,
		Undo,
		Redo,
	}

	/// <summary> The commands of CodeRichTextBoxBase's keyboard (CodeKeyboard); each runs its ProcessCommand_ method. </summary>
	public enum CodeCommand
	{
		IncreaseIndent,
		DecreaseIndent,
		AutoComplete,
		ClearAutoCompleteCache,
		NewLine,
		EmptyLineBefore,
		UpperCase,
		LowerCase,
		Comment,
		Uncomment,
		Cut,
		Copy,
		ScrollByLineUp,
		ScrollByLineDown,
		GoToLine,
		GoToLineStart,
	}
}
