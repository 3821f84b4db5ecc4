using System;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Types;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;

namespace MisaZo.Win.Forms.Interfaces
{
	/// <summary> A control inside another one; events raised up the tree (RaiseEventUpTree) reach its owners' On&lt;Event&gt; methods. </summary>
	public interface INestedControl
	{
		INestedControl OwnerNestedControl { get; }
	}

	/// <summary> A nested control that edits an object. </summary>
	public interface IEditControl : INestedControl
	{
		/// <summary>
		/// SingleObjectForm gives its working copy here.
		/// </summary>
		object CurrentObject { get; }
	}

	/// <summary> A list control whose items show the text of a property path or template (DisplayMemberEx) or of its ItemTextNeeded event. </summary>
	public interface IListControlEx
	{
		string DisplayMemberEx { get; set; }
	}

	/// <summary> An editor of the values of one primitive type, in the controls it creates in a container. </summary>
	public interface IPrimitiveValueType
	{
		event EventHandler ValueChanged;
		string TypeName { get; }
		Type Type { get; }
		bool ValueIsThisType(object value);
		void CreateControls(Control container);
		void Load();
		void Save();
		void SetInitial(object initialValue);
		object GetValue();
	}

	/// <summary> Edits the properties it knows: it sets e.Handled when it does. </summary>
	public interface IPropertyEditor
	{
		/// <summary>
		/// EditPropertyHelper stops at the first editor that sets e.Handled, so set it only when
		/// the property is taken.
		/// </summary>
		void TryEditProperty(EditPropertyEventArgs e);
	}

	/// <summary> A control that can size its height to its content while its width stays fixed. </summary>
	public interface IAutoSizingControl
	{
		AutoSizeMode? AutoSizeY { get; set; }
	}

	/// <summary> A control that reports its scrolling. </summary>
	public interface IScrollableControl
	{
		event ScrollEventHandler Scroll;
		void OnScroll(ScrollEventArgs e);
	}

	/// <summary> A control that edits a value of an entity type. </summary>
	public interface IEntityControl<TValue>
	{
		event EventHandler ValueChanged;
		TValue Value { get; set; }
	}

	/// <summary> A text box with its own undo history, directed selections and word boundaries. </summary>
	public interface ITextBoxEx
	{
		Direction SelectionDirection { get; }
		void SelectDirected(Range<int> selection);
		void Undo();
		void Redo();
		int GetFirstCharIndexOfWord(int index);
		int GetLastCharIndexOfWord(int index);
	}

	/// <summary> A control that edits an expression; events of the editors inside it are raised up the tree from it. </summary>
	public interface IExpressionControl : INestedControl
	{
	}

	/// <summary> Edits the expressions of the types it knows: a short form in a field, the whole of it in a full view. </summary>
	public interface IExpressionEditor
	{
		bool CanEdit(Type type);
		void EditField(IExpression expression, ExpressionFieldUC container);
		void EditFull(IExpression expression, ExpressionFullUC container, ExpressionFieldUC fieldContainer, bool showFieldProperties);
	}
}
