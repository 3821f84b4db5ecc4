/*
 * Builds an editor for one or more objects of the same type. Setting SelectedObject or
 * SelectedObjects rebuilds one row per readable property, with a label and an empty container
 * panel that an EditProperty handler or EditPropertyHelper fills with an editor. Properties are
 * found by reflection, filtered and grouped by CategoryAttribute. When every property falls in the
 * default "Misc" category the rows go straight into the main flow panel; otherwise each category
 * gets a collapsible group box. Filtered property lists are cached per type in a static
 * dictionary, and row widths follow the control's width through OnSizeChanged and per-row
 * SizeChanged handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using MisaZo.Events;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.Controls
{
    public class SingleObjectUC : UserControl, IEditControl, INestedControl
    {
        /// <summary>
        /// Pairs a property with its resolved category name so properties can be grouped by
        /// category.
        /// </summary>
        private class PropertyAndCategory
        {
            public readonly PropertyInfo Property;
            public readonly string Category;

            public PropertyAndCategory(PropertyInfo property, string category)
            {
                Property = property;
                Category = category;
            }
        }

        /// <summary>
        /// Holds the filtered properties of a type, and the same properties grouped by category, in
        /// the form cached per type in _propsByType.
        /// </summary>
        private class TypeProperties
        {
            public readonly PropertyInfo[] Properties;
            public readonly IGrouping<string, PropertyAndCategory>[] Categories;

            public TypeProperties(PropertyInfo[] properties, IGrouping<string, PropertyAndCategory>[] categories)
            {
                Properties = properties;
                Categories = categories;
            }
        }

        /// <summary>
        /// The objects being edited; the first one decides the type whose properties are shown.
        /// </summary>
        private object[] _values;
        /// <summary>
        /// True when the last rebuild used category group boxes; RowWidth then reserves extra room
        /// for the group box border.
        /// </summary>
        private bool _categorized;

        /// <summary>
        /// Static, so the cache is shared by every instance. Entries are only read or added when
        /// ReadOnly is false and ExcludedProperties is empty, because those settings change which
        /// properties pass the filter.
        /// </summary>
        private static readonly Dictionary<Type, TypeProperties> _propsByType = new Dictionary<Type, TypeProperties>();

        public SingleObjectUC()
        {
            InitializeComponent();
            ExcludedProperties = new List<string>();
            CollapsedCategories = new List<string>();
            LabelsWidth = 150;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedObject
        {
            // Returns null when more than one object is selected, rather than the first of them.
            get { return SelectedObjects != null && SelectedObjects.Length == 1 ? SelectedObjects[0] : null; }
            set { SelectedObjects = value != null ? new[] { value } : null; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object[] SelectedObjects
        {
            get { return _values; }
            set
            {
                _values = value;
                // Every assignment, even of the same array, clears and rebuilds all rows.
                RecreateFields();
            }
        }

        [Browsable(false)]
        public INestedControl OwnerNestedControl => this.GetAscendant<INestedControl>();

        [Browsable(false)]
        public object CurrentObject => SelectedObject;

        [Editor(
            "System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<string> ExcludedProperties { get; set; }
        
        [DefaultValue(100)]
        public int LabelsWidth { get; set; }

        [Editor(
            "System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<string> CollapsedCategories { get; set; }

        public bool ReadOnly { get; set; }

        #region Events

        public event EventHandler EditComplete;

        public event EventHandler ObjectModified;

        public event EventHandler<ItemTextEventArgs> CollectionListBoxItemTextNeeded;

        public event EventHandler<EditPropertyEventArgs> EditProperty;

        public event EventHandler<ParameterEventArgs<ObjectEditFormBase>> FormShown;

        public event EventHandler<NeedValueEventArgs<IDictionary<Type, IEnumerable<Type[]>>>>
            GenericArgumentsNeeded;

        public event EventHandler<NestedEventArgs> NestedEvent;

        #endregion Events

        /// <summary>
        /// Width left for a row after the scrollbar and, when categorized, the group box padding.
        /// With Width 300 and no categories this is 278, and with LabelsWidth 150
        /// ContainerPanelWidth is 128.
        /// </summary>
        protected int RowWidth => this.Width - (_categorized ? 44 : 22);
        protected int ContainerPanelWidth => RowWidth - LabelsWidth;

        /// <summary>
        /// Container panels of the current rows, kept so OnSizeChanged can resize them; cleared on
        /// each rebuild.
        /// </summary>
        private readonly List<Panel> _containerPanels = new List<Panel>();

        #region UI Construction

        private void RecreateFields()
        {
            // The flow panel stays hidden while rows are added, so it is not laid out again for
            // each new row.
            flp.Visible = false;
            flp.Controls.Clear();
            _containerPanels.Clear();
            if (SelectedObjects == null || SelectedObjects.Length == 0) return;
            // Only the first object's type is examined, so every other object must have the same
            // properties, since their values are read through the same PropertyInfo.
            var type = SelectedObjects[0].GetType();
            var typeProperties = !ReadOnly && ExcludedProperties.Count == 0
                ? _propsByType.GetByKeyOrAdd(type, () => CreatePropertiesAndPropertiesByCategory(type))
                : CreatePropertiesAndPropertiesByCategory(type);
            var props = typeProperties.Properties;
            var categories = typeProperties.Categories;
            // The layout is flat when no property has a category other than "Misc", which also
            // holds when there are no properties at all.
            if (categories.All(g => g.Key == "Misc"))
            {
                _categorized = false;
                foreach (var prop in props)
                {
                    if (RecreateFields_Field(flp, prop)) { }
                }
            }
            else
            {
                _categorized = true;
                foreach (var categoryGrouping in categories)
                {
                    RecreateFields_Category(categoryGrouping);
                }
            }
            // Calling OnSizeChanged sizes the newly added rows and group boxes to the current
            // width.
            OnSizeChanged(EventArgs.Empty);
            flp.Visible = true;
        }

        private void RecreateFields_Category(IGrouping<string, PropertyAndCategory> categoryGrouping)
        {
            var gb = ControlPool<GroupBox>.Default.AddTo(flp, null);
            gb.AutoSize = true;
            gb.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            gb.Height = 40;

            // The default key "Misc" is shown as "Miscellaneous", but CollapsedCategories is
            // matched against the raw key.
            if (categoryGrouping.Key == "Misc")
            {
                gb.Text = "Miscellaneous";
            }
            else
            {
                gb.Text = categoryGrouping.Key;
            }

            var btnToggleCategory = ControlPool<Button>.Default.AddTo(gb, null);
            btnToggleCategory.Size = new Size(20, 20);
            btnToggleCategory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The click handler uses the button's parent group box to find the flow panel it shows
            // and hides.
            btnToggleCategory.Click += btnToggleCategory_Click;

            var flpCategory = ControlPool<FlowLayoutPanel>.Default.AddTo(gb, null);
            flpCategory.AttachRemoveHandler(() => { flpCategory.Controls.Clear(); });
            flpCategory.AutoSize = true;
            flpCategory.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flpCategory.FlowDirection = FlowDirection.TopDown;
            flpCategory.Location = new Point(12, 24);
            flpCategory.WrapContents = false;

            // Categories listed in CollapsedCategories start collapsed with a "+" button; others
            // start expanded with "-".
            if (CollapsedCategories.Contains(categoryGrouping.Key))
            {
                btnToggleCategory.Text = "+";
                flpCategory.Visible = false;
            }
            else
            {
                btnToggleCategory.Text = "-";
                flpCategory.Visible = true;
            }
            
            foreach (var propAndCat in categoryGrouping)
            {
                if (RecreateFields_Field(flpCategory, propAndCat.Property)) { }
            }
        }

        private bool RecreateFields_Field(FlowLayoutPanel flowLayoutPanel, PropertyInfo propInfo)
        {
            // Indexed properties get no row and report false.
            if (propInfo.GetIndexParameters().Length != 0) return false;

            var pnlRow = ControlPool<PanelEx>.Default.AddTo(flowLayoutPanel, null);
            pnlRow.AttachRemoveHandler(() => pnlRow.Controls.Clear());
            pnlRow.AutoSize = true;
            pnlRow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            pnlRow.Margin = new Padding(0, 0, 0, 3);

            // Uses the first DisplayNameAttribute if there is one. Otherwise the name is built
            // from the property name by splitting it at capitals, joining the parts with spaces
            // and capitalizing.
            var displayName = propInfo.GetCustomAttributes(typeof(DisplayNameAttribute), true)
                                      .Cast<DisplayNameAttribute>().DefaultIfEmpty(
                                           new DisplayNameAttribute(
                                               propInfo.Name.SplitByCaps().ToDelimitedString(" ").Capitalize()))
                                      .First();

            var lblVariableName = ControlPool<Label>.Default.AddTo(pnlRow, null);
            lblVariableName.Text = displayName.DisplayName;
            lblVariableName.AutoSize = false;
            lblVariableName.TextAlign = ContentAlignment.MiddleRight;
            lblVariableName.Location = new Point(0, 0);
            lblVariableName.Size = new Size(LabelsWidth, 20);

            // Empty container to the right of the label; the editor for the property is placed
            // into it by whatever handles the EditPropertyEventArgs.
            var pnlContainer = ControlPool<PanelEx>.Default.AddTo(pnlRow, null);
            _containerPanels.Add(pnlContainer);
            pnlContainer.Location = new Point(LabelsWidth, 0);
            pnlContainer.Size = new Size(ContainerPanelWidth, 20);
            
            // Keeps this row's container width in step with the control; the handler is also
            // called once right away to set the initial width.
            void Owner_SizeChanged(object s, EventArgs e) { pnlContainer.Width = ContainerPanelWidth; }

            SizeChanged += Owner_SizeChanged;
            // Unsubscribing on removal stops the control's SizeChanged from resizing panels of
            // rows that are no longer shown.
            pnlContainer.AttachRemoveHandler(() =>
                                             {
                                                 pnlContainer.Controls.Clear();
                                                 SizeChanged -= Owner_SizeChanged;
                                             });
            Owner_SizeChanged(null, null);
            // The value shown is the first object's. If any other selected object differs by
            // Equals, null is passed on instead; for example, two objects holding 1433 and 1434
            // give null.
            var value = propInfo.GetValue(SelectedObjects[0], null);
            var valuesAreEqual = true;
            for (var i = 1; i < SelectedObjects.Length; i++)
            {
                if (!Equals(value, propInfo.GetValue(SelectedObjects[i], null)))
                {
                    valuesAreEqual = false;
                    break;
                }
            }

            // Writes the edited value to every selected object and then raises ObjectModified;
            // only writable properties are changed.
            void ValueSetter(object v)
            {
                if (propInfo.CanWrite)
                {
                    foreach (var target in SelectedObjects)
                    {
                        propInfo.SetValue(target, v, null);
                    }

                    OnObjectModified(EventArgs.Empty);
                }
            }

            // A ReadOnly control passes no setter, so the editor has no way to write back.
            var eventArgs = new EditPropertyEventArgs(this, pnlContainer, null, SelectedObjects[0], propInfo,
                                                      valuesAreEqual ? value : null,
                                                      ReadOnly ? null : (Action<object>)ValueSetter);
            // The event is first raised through the control tree, then the same arguments go to
            // EditPropertyHelper.TryEditProperty.
            this.RaiseEventUpTree(nameof(EditProperty), eventArgs);
            EditPropertyHelper.TryEditProperty(eventArgs);

            return true;
        }
        
        private TypeProperties CreatePropertiesAndPropertiesByCategory(Type type)
        {
            // Keeps properties that are readable, writable unless ReadOnly is set, not marked
            // Browsable(false), not Obsolete, not of type SecureString and not named in
            // ExcludedProperties.
            var props = type.GetPropertiesCached().Where(
                                p =>
                                    p.CanRead
                                 && (ReadOnly || p.CanWrite)
                                 && (p.GetCustomAttributes(typeof(BrowsableAttribute), true).Length == 0
                                  || ((BrowsableAttribute)p.GetCustomAttributes(typeof(BrowsableAttribute), true)[0])
                                    .Browsable)
                                 && p.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0
                                 && p.PropertyType != typeof(SecureString)
                                 && !ExcludedProperties.Contains(p.Name))
                            .ToArray();
            // Properties without a CategoryAttribute fall into "Misc".
            var propAndCat = props.Select(p =>
                                              new PropertyAndCategory(p, p.GetCustomAttributes(
                                                          typeof(CategoryAttribute), true).Cast<CategoryAttribute>()
                                                                       .DefaultIfEmpty(
                                                                           new CategoryAttribute("Misc"))
                                                                       .First().Category));
            // GroupBy keeps the order in which each category first appears, so group boxes follow
            // the property order.
            var groups = propAndCat.GroupBy(p => p.Category).ToArray();
            return new TypeProperties(props, groups);
        }

        #endregion UI Construction

        #region Event Invokers

        protected virtual void OnEditComplete(EventArgs e)
        {
            EditComplete?.Invoke(this, e);
        }

        protected virtual void OnObjectModified(EventArgs e)
        {
            ObjectModified?.Invoke(this, e);
        }

        protected virtual void OnCollectionListBoxItemTextNeeded(ItemTextEventArgs e)
        {
            CollectionListBoxItemTextNeeded?.Invoke(this, e);
        }

        protected virtual void OnEditProperty(EditPropertyEventArgs e)
        {
            EditProperty?.Invoke(this, e);
        }

        protected virtual void OnFormShown(ParameterEventArgs<ObjectEditFormBase> e)
        {
            FormShown?.Invoke(this, e);
        }

        protected virtual void OnGenericArgumentsNeeded(NeedValueEventArgs<IDictionary<Type, IEnumerable<Type[]>>> e)
        {
            GenericArgumentsNeeded?.Invoke(this, e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            flp.SuspendLayout();
            // Undocking, setting the size and docking again makes the flow panel take the
            // control's current size at once.
            flp.Dock = DockStyle.None;
            flp.Size = Size;
            flp.Dock = DockStyle.Fill;

            foreach (var containerPanel in _containerPanels)
            {
                containerPanel.Width = ContainerPanelWidth;
            }

            // Each top-level row or group box is set to the control width less 8. AutoSize is
            // switched off around the assignment so the new width takes effect, then switched back
            // on.
            foreach (var ctl in flp.Controls.Cast<Control>())
            {
                if (ctl.AutoSize)
                {
                    ctl.AutoSize = false;
                    ctl.Width = Width - 8;
                    ctl.AutoSize = true;
                }
                else
                {
                    ctl.Width = Width - 8;
                }
            }

            flp.ResumeLayout();
            flp.PerformLayout();
        }

        protected virtual void OnNestedEvent(NestedEventArgs e)
        {
            NestedEvent?.Invoke(this, e);
        }

        #endregion Event Invokers

        private void btnToggleCategory_Click(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            var gb = (GroupBox)btn.Parent;
            // Relies on the category's field panel being the first FlowLayoutPanel that
            // SelectRecursive yields under the group box.
            var flpCat = gb.SelectRecursive().OfType<FlowLayoutPanel>().FirstOrDefault();
            flpCat.Visible = !flpCat.Visible;
            if (flpCat.Visible)
            {
                btn.Text = "-";
            }
            else
            {
                btn.Text = "+";
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flp = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flp
            // 
            this.flp.AutoScroll = true;
            this.flp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flp.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flp.Location = new System.Drawing.Point(0, 0);
            this.flp.Name = "flp";
            this.flp.Size = new System.Drawing.Size(283, 549);
            this.flp.TabIndex = 0;
            this.flp.WrapContents = false;
            // 
            // SingleObjectUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flp);
            this.Name = "SingleObjectUC";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private FlowLayoutPanel flp;
    }
}
