/*
 * Three controls edit a value whose primitive type is chosen at run time. AnyPrimitiveValueUC
 * holds one IPrimitiveValueType instance per type from PrimitiveValueTypeManager.Default and shows
 * the editing controls of the current one. AnyPrimitiveTypeUC lists the same types in a drop-down,
 * with a null entry first. AnyPrimitiveUC places the two side by side and passes a type chosen in
 * the combo box on to the value editor. After Value is set, it copies the value editor's type back
 * to the combo box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.PrimitiveValueTypes;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> Edits a value of any of the primitive types of <see cref="PrimitiveValueTypeManager"/> (null when Type is null). </summary>
	public class AnyPrimitiveValueUC : UserControl
	{
		/// <summary>
		/// One instance per type, created once per control; Show picks among these, and Types
		/// exposes them.
		/// </summary>
		private readonly IPrimitiveValueType[] _types = PrimitiveValueTypeManager.Default.TypeCreators.Select(create => create()).ToArray();
		private IPrimitiveValueType _current;

		public AnyPrimitiveValueUC()
		{
			Size = new System.Drawing.Size(200, 20);
			foreach (var type in _types)
				type.ValueChanged += (s, e) =>
				{
					// Every instance is subscribed, so the sender is checked and only the shown
					// type raises this control's ValueChanged.
					if (s == _current) ValueChanged?.Invoke(this, EventArgs.Empty);
				};
		}

		public event EventHandler ValueChanged;

		public IEnumerable<IPrimitiveValueType> Types => _types;

		/// <summary> The type of the value; setting it keeps what converts of the value. </summary>
		public Type Type
		{
			get => _current?.Type;
			set
			{
				if (value == Type) return;
				// Read before Show clears the controls, so Save runs on the old type; the result
				// goes to the new type's SetInitial, where a failed conversion falls back to null.
				var old = Value;
				// A type not in the list, or null, gives no current type and leaves the control
				// empty.
				Show(_types.FirstOrDefault(t => t.Type == value), old);
				ValueChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public object Value
		{
			get
			{
				if (_current == null) return null;
				_current.Save();
				return _current.GetValue();
			}
			// A null value shows no editor; otherwise the first type that accepts the value is
			// picked, or the first type of the list when none does.
			set => Show(value == null ? null : _types.FirstOrDefault(t => t.ValueIsThisType(value)) ?? _types.First(), value);
		}

		private void Show(IPrimitiveValueType type, object value)
		{
			Controls.Clear();
			_current = type;
			if (type == null) return;
			// Only cast, format and overflow failures are caught, for example text that is not a
			// number; the type then starts from null, and other exceptions propagate.
			try { type.SetInitial(value); }
			catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException) { type.SetInitial(null); }
			// SetInitial runs before CreateControls and Load, so the new controls are filled from
			// the value just set.
			type.CreateControls(this);
			type.Load();
		}
	}

	/// <summary> Chooses one of the primitive types, or null. </summary>
	public class AnyPrimitiveTypeUC : UserControl
	{
		private readonly ComboBox _cmbType;

		public AnyPrimitiveTypeUC()
		{
			Size = new System.Drawing.Size(120, 21);
			_cmbType = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
			_cmbType.Items.Add("(null)");
			foreach (var type in PrimitiveValueTypeManager.Default.TypeCreators.Select(create => create()))
				_cmbType.Items.Add(new TypeItem(type));
			// Starts on the null entry, which Type reports as null because that entry is a string,
			// not a TypeItem.
			_cmbType.SelectedIndex = 0;
			_cmbType.SelectedIndexChanged += (s, e) => TypeChanged?.Invoke(this, EventArgs.Empty);
			Controls.Add(_cmbType);
		}

		public event EventHandler TypeChanged;

		public Type Type
		{
			get => (_cmbType.SelectedItem as TypeItem)?.PrimitiveValueType.Type;
			// A type not in the list, or null, selects the null entry.
			set => _cmbType.SelectedItem = _cmbType.Items.OfType<TypeItem>().FirstOrDefault(i => i.PrimitiveValueType.Type == value) ?? _cmbType.Items[0];
		}

		private class TypeItem
		{
			public TypeItem(IPrimitiveValueType primitiveValueType) => PrimitiveValueType = primitiveValueType;
			public IPrimitiveValueType PrimitiveValueType { get; }
			public override string ToString() => PrimitiveValueType.TypeName;
		}
	}

	/// <summary> A value of any primitive type: its type chosen on the left, the value edited on the right. </summary>
	public class AnyPrimitiveUC : FlowLayoutPanel
	{
		private readonly AnyPrimitiveTypeUC _ucType = new AnyPrimitiveTypeUC { Margin = new Padding(0) };
		private readonly AnyPrimitiveValueUC _ucValue = new AnyPrimitiveValueUC { Margin = new Padding(3, 0, 0, 0) };

		public AnyPrimitiveUC()
		{
			Size = new System.Drawing.Size(330, 21);
			Controls.Add(_ucType);
			Controls.Add(_ucValue);
			_ucType.TypeChanged += (s, e) => _ucValue.Type = _ucType.Type;
			_ucValue.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
			// Keeps the value editor filling the row after the type box and its 3-pixel margin,
			// never narrower than 20; for example, a width of 330 with a 120-wide type box gives
			// 207.
			SizeChanged += (s, e) => _ucValue.Width = Math.Max(20, Width - _ucType.Width - 3);
		}

		public event EventHandler ValueChanged;

		public object Value
		{
			get => _ucValue.Value;
			set
			{
				_ucValue.Value = value;
				// Set after the value so the combo box shows the type the value editor picked; the
				// TypeChanged this raises sets the same type back, which returns at its equality
				// check.
				_ucType.Type = _ucValue.Type;
			}
		}
	}
}
