using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using MisaZo.Interfaces;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Forms
{
	/// <summary>
	/// A dialog that edits an object of a base type (or of one of its subclasses): OK and Cancel buttons, the types that can be created,
	/// a window state kept between uses, and the nesting that lets editors inside it raise their events to its owner.
	/// </summary>
	public class ObjectEditFormBase : DialogFormBase, IEditControl
	{
		private object _state;
		private bool _readOnly;

		public event EventHandler<NestedEventArgs> NestedEvent;

		/// <summary> Adds the control that edits the object: over the form above the buttons, growing with it. </summary>
		protected T AddEditor<T>(T editor) where T : Control
		{
			editor.Location = new System.Drawing.Point(12, 12);
			// 12 px margins each side. The editor ends 47 px above the bottom, leaving 12 px above
			// the 23 px buttons that sit 12 px above the bottom edge.
			editor.Size = new System.Drawing.Size(ClientSize.Width - 24, ClientSize.Height - 59);
			editor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(editor);
			return editor;
		}

		/// <summary> Whether the object is only shown: OK is hidden. </summary>
		public bool ReadOnly
		{
			get => _readOnly;
			// Stores the flag and hides OK in one step.
			set => btnOk.Visible = !(_readOnly = value);
		}

		public Type BaseType { get; private set; }

		public INestedControl OwnerNestedControl { get; set; }

		public virtual object CurrentObject => null;

		/// <summary> Sets the type of the edited objects and offers the concrete types that can be created for it. </summary>
		public void SetBaseType(Type baseType)
		{
			BaseType = baseType;
			// A null base type offers no creatable types.
			SetTypesUI(baseType == null ? Type.EmptyTypes : GetCreatableTypes(baseType));
		}

		/// <summary> The base type if it is concrete, and its concrete subclasses or implementations in the loaded assemblies. </summary>
		public static IEnumerable<Type> GetCreatableTypes(Type baseType)
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			var types = baseType.IsInterface ? baseType.GetImplementingClasses(assemblies) : baseType.GetNonAbstractSubClasses(assemblies);
			if (!baseType.IsAbstract && !baseType.IsInterface)
				types = new[] { baseType }.Concat(types);
			// Keeps value types, string, and types with a default constructor. ToList stops
			// callers from rescanning the assemblies on each enumeration.
			return types.Where(t => !t.IsGenericTypeDefinition && (t.IsValueType || t == typeof(string) || t.HasDefaultConstructor())).Distinct().ToList();
		}

		protected virtual void SetTypesUI(IEnumerable<Type> types) { }

		public virtual void SetState(object state)
		{
			if (state is WindowSettings windowSettings)
			{
				if (windowSettings.Size != null) Size = windowSettings.Size.Value;
				if (windowSettings.State == FormWindowState.Maximized) WindowState = FormWindowState.Maximized;
			}
		}

		public virtual void SaveState(ref object state)
		{
			var windowSettings = state as WindowSettings;
			if (windowSettings == null) state = windowSettings = new WindowSettings();
			windowSettings.State = WindowState;
			// The size is kept only in the Normal state, so a maximized window restores to its
			// earlier normal size.
			if (WindowState == FormWindowState.Normal) windowSettings.Size = Size;
		}

		/// <summary> A copy of the value to edit, so that Cancel leaves the original as it was. </summary>
		public static object CloneValue(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case ICloneable cloneable:
					return cloneable.Clone();
			}
			var type = value.GetType();
			if (type.IsBuiltin())
				return value;
			var cloneMethod = type.GetInterfaces().FirstOrDefault(i => typeof(ICloneable<>).IsGenericDefinitionOf(i))?.GetMethod(nameof(ICloneable<object>.Clone));
			if (cloneMethod != null)
				return cloneMethod.Invoke(value, null);

			var text = new StringWriter();
			using (var writer = XmlWriter.Create(text))
				new MisaZo.Xml.XmlSerializer().Serialize(writer, value, type);
			using (var reader = XmlReader.Create(new StringReader(text.ToString())))
				return new MisaZo.Xml.XmlDeserializer().Deserialize(reader, type);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Restores what this instance saved when it last closed.
			if (_state != null) SetState(_state);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			SaveState(ref _state);
			base.OnFormClosed(e);
		}

		protected virtual void OnNestedEvent(NestedEventArgs e) => NestedEvent?.Invoke(this, e);
	}
}
