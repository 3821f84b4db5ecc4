/*
 * Builds WinForms editing UIs for expression objects by reflecting over their public read-write
 * properties. EditFull splits these properties into two groups. Plain values go into one shared
 * SingleObjectUC grid. Expression-valued properties each get a labeled row from EditFull_One,
 * which routes to a nested ExpressionUC, a collection editor or the EditProperty pipeline.
 * Subclasses supply CanEdit and EditField for the compact field view, and can widen
 * ExcludedProperties to hide properties their field view already edits; edits write back through
 * reflection or an index setter and then call container.OnValueChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.ExpressionEditors
{
	public abstract class ExpressionEditorBase : IExpressionEditor
	{
		public ExpressionEditorBase()
		{
			LabelsWidth = 100;
		}

		public abstract bool CanEdit(Type type);
		public abstract void EditField(IExpression expression, ExpressionFieldUC container);
		/// <summary>
		/// Width in pixels of the label column; field editors start at this x offset and labels
		/// take this width minus 3.
		/// </summary>
		[System.ComponentModel.DefaultValue(100)]
        public int LabelsWidth { get; set; }

        public virtual void EditFull(IExpression expression, ExpressionFullUC container, ExpressionFieldUC fieldContainer, bool showFieldProperties)
		{
			Type expressionType = expression.GetType();
			// Only properties with both a getter and a setter are considered, since every editor
			// path writes the value back.
			IEnumerable<PropertyInfo> allProperties = expressionType.GetPropertiesCached(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);
			// Names from ExcludedProperties are dropped unless showFieldProperties is set, so
			// properties already handled by the subclass's field view are not edited twice.
			IEnumerable<PropertyInfo> properties = allProperties.Where(p => showFieldProperties || !ExcludedProperties.Contains(p.Name));
			// Plain properties are those that are not IExpression, not an IExpression<> type, and
			// do not pass the IList<> generic-definition check with an IExpression-compatible
			// element; these go to the shared grid, and the rest are edited one by one below.
			IEnumerable<PropertyInfo> editablePropertiesWithSingleObjectUC = properties.Where(p => p.PropertyType != typeof(IExpression) && !(typeof(IList<>).IsGenericDefinitionOf(p.PropertyType) && typeof(IExpression).IsAssignableFrom(p.PropertyType.GetGenericArguments()[0])) && !(p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(IExpression<>)));

			if (editablePropertiesWithSingleObjectUC.Any())
			{
				// The grid goes into the first FlowLayoutPanel found in the container's control
				// tree.
				FlowLayoutPanel flp = container.SelectRecursive().OfType<FlowLayoutPanel>().FirstOrDefault();
				EventHandler singleObjectUC_PropertyValueChanged = (s, e) => container.OnValueChanged(EventArgs.Empty);
				SingleObjectUC singleObjectUC = ControlPool<SingleObjectUC>.Default.AddTo(flp);
                singleObjectUC.Width = container.Width - 10;
                // Height allows 26 pixels per property plus 6, e.g. three plain properties give 3
                // * 26 + 6 = 84.
                singleObjectUC.Height = editablePropertiesWithSingleObjectUC.Count() * 26 + 6;
                singleObjectUC.LabelsWidth = LabelsWidth;
				singleObjectUC.ExcludedProperties.Clear();
				// The exclusion list is every readable-writable property outside the plain set,
				// which includes expression-valued and field-view properties, so the grid shows
				// exactly the plain set.
				singleObjectUC.ExcludedProperties.AddRange(allProperties.Except(editablePropertiesWithSingleObjectUC).Select(p => p.Name));
				singleObjectUC.SelectedObject = expression;
				// Grid modifications are forwarded as the container's ValueChanged; the matching
				// unsubscribe is registered through AttachRemoveHandler.
				singleObjectUC.ObjectModified += singleObjectUC_PropertyValueChanged;
				singleObjectUC.AttachRemoveHandler(() => singleObjectUC.ObjectModified -= singleObjectUC_PropertyValueChanged);
			}

			// Remaining properties (expression, generic expression, expression list) each get
			// their own labeled row, in property order.
			foreach (PropertyInfo property in properties.Except(editablePropertiesWithSingleObjectUC))
			{
				EditFull_One(expression, container, property);
			}
		}

		/// <summary>
		/// Names hidden from the full view when showFieldProperties is false; empty here, while
		/// LiteralExpressionEditor adds Value and LambdaVariableExpressionEditor adds Name.
		/// </summary>
		protected virtual IEnumerable<string> ExcludedProperties
		{
			get { return _excludedProperties; }
		}

		readonly string[] _excludedProperties = new string[0];

		/// <summary>
		/// Adds a row titled by DisplayNameAttribute or else the property name, then dispatches on
		/// property type: single or generic expression, expression collection (IEnumerable&lt;&gt;
		/// or IList&lt;&gt; of IExpression-compatible items), or anything else.
		/// </summary>
		private void EditFull_One(IExpression expression, ExpressionFullUC container, PropertyInfo property)
		{
			object value = property.GetValue(expression, null);
			Panel panel = AddLabeledField(container, property.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true).Cast<System.ComponentModel.DisplayNameAttribute>().FirstOrDefault()?.DisplayName ?? property.Name);
			if (property.PropertyType == typeof(IExpression) || (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(IExpression<>)))
			{
				EditFull_One_Expression(expression, container, property, (IExpression)value, panel);
				return;
			}
			if ((typeof(IEnumerable<>).IsGenericDefinitionOf(property.PropertyType) || typeof(IList<>).IsGenericDefinitionOf(property.PropertyType)) && typeof(IExpression).IsAssignableFrom(property.PropertyType.GetGenericArguments()[0]))
			{
				EditFull_One_ExpressionCollection(expression, container, property, (IList)value, panel);
				return;
			}
			EditFull_One_Other(expression, property, value, panel);
		}

		/// <summary>
		/// The field panel sits right of the label column, e.g. with LabelsWidth 100 in a 400-wide
		/// row it starts at x 100 and is 300 wide.
		/// </summary>
		private void EditFull_One_Other(IExpression expression, PropertyInfo property, object value, Panel panel)
		{
			var fieldPanel = new PanelEx { Location = new System.Drawing.Point(LabelsWidth, 0), Size = new System.Drawing.Size(panel.Width - LabelsWidth, 20), Name = "fieldPanel", Text = "fieldPanel" };
			panel.Controls.Add(fieldPanel);
			if (property.PropertyType == typeof(object))
			{
				EditFull_One_Other_Object(expression, property, value, panel, fieldPanel);
			}
			else
			{
				EditFull_One_Other_EditProperty(expression, property, value, panel, fieldPanel);
			}
		}

		private void EditFull_One_Other_Object(IExpression expression, PropertyInfo property, object value, Panel panel, Panel fieldPanel)
		{
			var anyPrimitiveValueUC = new AnyPrimitiveUC() { FlowDirection = FlowDirection.LeftToRight, Size = fieldPanel.Size };
			fieldPanel.Controls.Add(anyPrimitiveValueUC);
		}

		/// <summary>
		/// The request is first raised as an EditProperty event up the IEditControl ancestors, then
		/// handed to EditPropertyHelper.TryEditProperty; its setter writes straight into the
		/// expression by reflection.
		/// </summary>
		private void EditFull_One_Other_EditProperty(IExpression expression, PropertyInfo property, object value, Panel panel, Panel fieldPanel)
		{
			var e = new EditPropertyEventArgs(fieldPanel.GetAscendant<IEditControl>(), fieldPanel, null, expression, property.Name, property.PropertyType, value, v => property.SetValue(expression, v, null));
			fieldPanel.GetAscendant<IEditControl>().RaiseEventUpTree("EditProperty", e);
			EditPropertyHelper.TryEditProperty(e);
		}

		/// <summary>
		/// Appends a 20-pixel-high row to the container's first FlowLayoutPanel, kept 25 pixels
		/// narrower than the container as it resizes, with a right-aligned label in the first
		/// LabelsWidth - 3 pixels; callers place their editor into the returned panel.
		/// </summary>
		protected virtual Panel AddLabeledField(ExpressionFullUC container, string labelText)
		{
			FlowLayoutPanel flp = container.SelectRecursive().OfType<FlowLayoutPanel>().FirstOrDefault();
			PanelEx pnlLabeledField = new PanelEx { Size = new System.Drawing.Size(container.Width - 25, 20), Name = "pnlLabeledField", Text = "pnlLabeledField" };
			EventHandler container_SizeChanged = (s, e) => pnlLabeledField.Width = container.Width - 25;
			container.SizeChanged += container_SizeChanged;
			flp.Controls.Add(pnlLabeledField);
			// Unsubscribing on removal stops the container's SizeChanged from keeping a reference
			// to the removed row.
			pnlLabeledField.AttachRemoveHandler(() => container.SizeChanged -= container_SizeChanged);
			var label = new Label
			{
				Text = labelText,
				AutoSize = false,
				Location = new System.Drawing.Point(0, 0),
				Size = new System.Drawing.Size(LabelsWidth - 3, 20),
				TextAlign = System.Drawing.ContentAlignment.MiddleRight
			};
			pnlLabeledField.Controls.Add(label);
			return pnlLabeledField;
		}

		private void EditFull_One_Expression(IExpression expression, ExpressionFullUC container, PropertyInfo property, IExpression value, Panel panel)
		{
			EditOneExpression(container, value, panel, property.PropertyType, LabelsWidth, container.Width - LabelsWidth, v => property.SetValue(expression, v, null));
		}

		/// <summary>
		/// Places an ExpressionUC at x = left, width - 25 pixels wide; each value change is written
		/// through setValue before the container is notified, so observers see the updated
		/// expression.
		/// </summary>
		private void EditOneExpression(ExpressionFullUC container, IExpression value, Panel panel, Type baseType, int left, int width, Action<object> setValue)
		{
			var expressionUC = new ExpressionUC { Location = new System.Drawing.Point(left, 0), Size = new System.Drawing.Size(width - 25, 20) };
			panel.Controls.Add(expressionUC);
			expressionUC.ValueChanged += (s_, e_) =>
			{
				setValue(expressionUC.Value);
				container.OnValueChanged(EventArgs.Empty);
			};
			// When the ExpressionUC asks for a full editor area, a panel is inserted into the
			// row's parent flow right after the row, e.g. a row at index 2 gets the area at index
			// 3; panel.Parent must be a FlowLayoutPanel for the cast to succeed.
			expressionUC.NeedFullContainer += (s_, e_) =>
			{
				FlowLayoutPanel flp = (FlowLayoutPanel)panel.Parent;
				PanelEx pnlFullContainer = ControlPool<PanelEx>.Default.AddTo(flp);
				pnlFullContainer.Name = "pnlFullContainer";
				pnlFullContainer.Text = "pnlFullContainer";
				pnlFullContainer.Width = flp.Width - 10;
				flp.Controls.SetChildIndex(pnlFullContainer, flp.Controls.IndexOf(panel) + 1);
				// The first callback expects the full editor to be the area's first child and
				// switches both to vertical grow-and-shrink sizing at the area's width; the second
				// removes the area from the flow.
				e_.Value = new ExpressionFullContainer(
					pnlFullContainer,
					() =>
					{
						ExpressionFullUC flc = (ExpressionFullUC)pnlFullContainer.Controls[0];
						flc.Dock = DockStyle.None;
						flc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
						flc.Width = pnlFullContainer.Width;
						flc.AutoSizeY = AutoSizeMode.GrowAndShrink;
						pnlFullContainer.AutoSizeY = AutoSizeMode.GrowAndShrink;
					},
					() =>
					{
						flp.Controls.Remove(pnlFullContainer);
					}
				);
			};
			// Edit is called only after both handlers are attached, so any event raised while it
			// builds the editor is already handled.
			expressionUC.Edit(baseType, value);
		}

		/// <summary>
		/// State carried in a button's Tag so the shared Add and manage click handlers know which
		/// list, property and item flow to work on.
		/// </summary>
		private class ExpressionCollectionAddButtonTag
		{
			public ExpressionFullUC Container;
			public IExpression Expression;
			public IList Value;
			public PropertyInfo Property;
			public Type BaseType;
			public FlowLayoutPanel FlowLayoutPanel;
		}

		/// <summary>
		/// Adds a top-down, auto-sized item flow to the row's parent below the row, capped at 2000
		/// pixels high. It then puts Add and "..." buttons at the row's right edge and builds one
		/// editor per existing item, with the generic argument as the base type for each item.
		/// </summary>
		private void EditFull_One_ExpressionCollection(IExpression expression, ExpressionFullUC container, PropertyInfo property, IList value, Panel panel)
		{
			Type itemBaseType = property.PropertyType.GetGenericArguments()[0];
			FlowLayoutPanel flowLayoutPanel = ControlPool<FlowLayoutPanel>.Default.AddTo(panel.Parent);
			flowLayoutPanel.Location = new System.Drawing.Point(0, panel.Height);
			flowLayoutPanel.MaximumSize = new System.Drawing.Size(container.Width, 2000);
			flowLayoutPanel.AutoSize = true;
			flowLayoutPanel.FlowDirection = FlowDirection.TopDown;
			Button btnAdd = new Button { Text = "Add", Location = new System.Drawing.Point(panel.Width - 50, 0), Size = new System.Drawing.Size(30, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right, Tag = new ExpressionCollectionAddButtonTag { Container = container, Expression = expression, Value = value, BaseType = itemBaseType, Property = property, FlowLayoutPanel = flowLayoutPanel } };
			panel.Controls.Add(btnAdd);
			btnAdd.Click += new EventHandler(btnAdd_Click);
			Button btnManage = new Button { Text = "...", Location = new System.Drawing.Point(panel.Width - 90, 0), Size = new System.Drawing.Size(30, 20), Anchor = AnchorStyles.Top | AnchorStyles.Right, Tag = new ExpressionCollectionAddButtonTag { Container = container, Expression = expression, Value = value, BaseType = itemBaseType, Property = property, FlowLayoutPanel = flowLayoutPanel } };
			panel.Controls.Add(btnManage);
			btnManage.Click += new EventHandler(btnManage_Click);
			EditFull_One_ExpressionCollection_RecreateAllItems(expression, container, property, value, itemBaseType, flowLayoutPanel);
		}

		/// <summary>
		/// Clears the item flow and rebuilds one editor per list element in order; used on first
		/// build and after the manage dialog, so the flow matches the list again.
		/// </summary>
		private void EditFull_One_ExpressionCollection_RecreateAllItems(IExpression expression, ExpressionFullUC container, PropertyInfo property, IList value, Type itemBaseType, FlowLayoutPanel flowLayoutPanel)
		{
			flowLayoutPanel.Controls.Clear();
			for (int i = 0; i < value.Count; i++)
			{
				var oneExpression = (IExpression)value[i];
				EditFull_One_ExpressionCollection_Item(container, itemBaseType, value, flowLayoutPanel, oneExpression, i);
			}
		}

		private void EditFull_One_ExpressionCollection_Item(ExpressionFullUC container, Type itemBaseType, IList value, FlowLayoutPanel flowLayoutPanel, IExpression oneExpression, int i)
		{
			var itemPanel = new PanelEx { AutoSize = true };
			flowLayoutPanel.Controls.Add(itemPanel);
			// The setter captures index i, so an edit replaces that slot in the list.
			EditOneExpression(container, oneExpression, itemPanel, itemBaseType, 0, container.Width - 10, v => value[i] = v);
		}

		/// <summary>
		/// Appends a null placeholder and adds an editor for the new last index, e.g. a list of 3
		/// becomes 4 items and the editor writes to index 3; no ValueChanged is raised until that
		/// editor changes.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			Button btnAdd = (Button)sender;
			ExpressionCollectionAddButtonTag tag = (ExpressionCollectionAddButtonTag)btnAdd.Tag;
			tag.Value.Add(null);
			EditFull_One_ExpressionCollection_Item(tag.Container, tag.BaseType, tag.Value, tag.FlowLayoutPanel, null, tag.Value.Count - 1);
		}

		/// <summary>
		/// Opens CollectionEditProperty on the list with a no-op setter, so only changes made to
		/// the list object itself take effect, then rebuilds every item editor and notifies the
		/// container.
		/// </summary>
		private void btnManage_Click(object sender, EventArgs e)
		{
			Button btnAdd = (Button)sender;
			ExpressionCollectionAddButtonTag tag = (ExpressionCollectionAddButtonTag)btnAdd.Tag;
			EditPropertyEventArgs ea = new EditPropertyEventArgs(tag.Container.GetAscendant<IEditControl>(), null, null, tag.Expression, null, tag.Property.PropertyType, tag.Value, v => { });
			new EditProperty.CollectionEditProperty().EditCollection(ea);
			EditFull_One_ExpressionCollection_RecreateAllItems(tag.Expression, tag.Container, tag.Property, tag.Value, tag.BaseType, tag.FlowLayoutPanel);
			tag.Container.OnValueChanged(EventArgs.Empty);
		}
	}
}
