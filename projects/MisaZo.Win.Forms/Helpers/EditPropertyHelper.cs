/*
 * Routes a property edit request to the first editor able to take it, and supplies the building
 * blocks those editors share. TryEditProperty offers the event args first to the registered
 * IPropertyEditor objects, then to the delegate list, and stops as soon as one sets Handled.
 * TryEditProperty_Common picks the type and marks the request handled. TryEditProperty_Control
 * places a pooled control and ties its save step to removal. The ComboBox, TextBox, Form and
 * ByButton variants build on it to sync the value, show a modal dialog, or show a read-only text
 * box with a "..." button. Edited values flow back by assigning e.Value from control events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Objects;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.Helpers
{
    public static class EditPropertyHelper
    {
        /// <summary>
        /// The list is exposed mutably through TryEditPropertyDelegates, so other code can add
        /// handlers. Because the first match wins, position in the list decides priority.
        /// </summary>
        private static readonly IList<Action<EditPropertyEventArgs>> _tryEditPropertyDelegates = new List<Action<EditPropertyEventArgs>>();

        public static IList<Action<EditPropertyEventArgs>> TryEditPropertyDelegates => _tryEditPropertyDelegates;

        private static readonly IList<IPropertyEditor> _propertyEditors = new List<IPropertyEditor>();

        static EditPropertyHelper()
        {
            _propertyEditors.Add(new MisaZo.Win.Forms.EditProperty.SchedulePropertyEditor());
            _propertyEditors.Add(new MisaZo.Win.Forms.EditProperty.CallExpressionParameterNamePropertyEditor());
            _propertyEditors.Add(new MisaZo.Win.Forms.EditProperty.TimeSpanPropertyEditor());
            _propertyEditors.Add(new MisaZo.Win.Forms.EditProperty.DirectoryInfoPropertyEditor());

            // Order matters: dictionary, collection and object handlers come before the nullable,
            // scalar and builtin ones, so a type several handlers accept goes to the earlier one.
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.DictionaryEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.CollectionEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.SingleObjectEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.ExpressionLiteralValueEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.NullableEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.BooleanEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.EnumEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new CharEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.DateTimeEditProperty().TryEditProperty);
            _tryEditPropertyDelegates.Add(new MisaZo.Win.Forms.EditProperty.BuiltinEditProperty().TryEditProperty);
        }

        public static void TryEditProperty(EditPropertyEventArgs e)
        {
            foreach (var propertyEditor in _propertyEditors)
            {
                // Handled is checked before each call, so once any editor claims the request no
                // later editor or delegate runs.
                if (e.Handled) return;
                propertyEditor.TryEditProperty(e);
            }

            foreach (var @delegate in TryEditPropertyDelegates)
            {
                if (e.Handled) return;
                @delegate(e);
            }
        }

        /// <summary>
        /// The declared PropertyType is tried first. If it is null or rejected, the runtime type of
        /// a non-null Value is tried instead; for example, an object-typed property holding "abc"
        /// is tested as String. If neither passes, the method returns without setting Handled and
        /// the dispatcher moves on.
        /// </summary>
        public static void TryEditProperty_Common(this EditPropertyEventArgs e, Func<Type, bool> canBeEdited, Action<Type> edit)
        {
            var type = e.PropertyType;
            if (type == null || !canBeEdited(type))
            {
                if (e.Value != null)
                {
                    type = e.Value.GetType();
                    if (!canBeEdited(type))
                        return;
                }
                else return;
            }

            // Handled is set before edit runs, and edit receives whichever type passed the test.
            e.Handled = true;
            edit(type);
        }

        public static void TryEditProperty_Control<TControl>(
            EditPropertyEventArgs e,
            ControlPool<TControl> pool,
            Action<TControl> init,
            Action<TControl> load,
            Action save)
            where TControl : Control, new()
        {
            // The ContainerControl is used when present; otherwise the editor goes into the
            // FieldControl.
            var container = e.ContainerControl ?? e.FieldControl;
            var editor = pool.AddTo(container, init);
            // save is wired as the editor's remove handler, so unhooking and saving happen when
            // the pooled control is taken away.
            editor.AttachRemoveHandler(() =>
            {
                save?.Invoke();
            });
            
            // load runs last, after the control is placed in its container, so it can size itself
            // from Parent.
            load(editor);
        }

        /// <summary>
        /// Tries to select by value first, then by item. If neither matches, a string value in an
        /// editable DropDown is shown as free text. A null value leaves the selection as it is.
        /// </summary>
        private static void ComboBox_Load(ComboBoxEx comboBox, object value)
        {
            if (value != null)
            {
                comboBox.SetSelectedValue(value);
                if (comboBox.GetSelectedItem() == null)
                {
                    comboBox.SetSelectedItem(value);
                    if (comboBox.GetSelectedItem() == null && value is string str && comboBox.DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        comboBox.Text = str;
                    }
                }
            }
        }

        /// <summary>
        /// A selected item's value is preferred over the item itself. Without a selection, the
        /// typed text is saved only for an editable DropDown whose current value is a string or
        /// whose items are all strings; an empty item list counts as all strings.
        /// </summary>
        private static void ComboBox_Save(ComboBoxEx comboBox, object value, Action<object> setValue)
        {
            if (comboBox.SelectedItem != null)
            {
                if (comboBox.GetSelectedValue() != null) setValue(comboBox.GetSelectedValue());
                else setValue(comboBox.GetSelectedItem());
            }
            else
            {
                if ((value is string || comboBox.Items.Cast<object>().All(o => o is string)) && comboBox.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    setValue(comboBox.Text);
                }
            }
        }

        public static void TryEditProperty_Control_ComboBox(
            EditPropertyEventArgs e,
            ControlPool<ComboBoxEx> pool,
            Action<ComboBoxEx> init,
            Action<ComboBoxEx> load,
            Action save)
        {
            ComboBoxEx comboBox = null;
            // The handler uses the comboBox variable captured here and assigned in the load step.
            EventHandler comboBox_SelectedIndexChanged = (s_, e_) => ComboBox_Save(comboBox, e.Value, v => e.Value = v);
            
            TryEditProperty_Control(
                e,
                pool,
                cb =>
                {
                    init?.Invoke(cb);
                },
                cb =>
                {
                    comboBox = cb;
                    comboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    comboBox.Width = comboBox.Parent.Width;
                    
                    // The caller's load fills the items before ComboBox_Load selects the current
                    // value; in the reverse order there would be nothing to select.
                    load?.Invoke(comboBox);
                    ComboBox_Load(comboBox, e.Value);

                    comboBox.SelectedIndexChanged += comboBox_SelectedIndexChanged;
                    
                    // A null value is replaced right away by whatever the combo box now shows, if
                    // ComboBox_Save finds something to store.
                    if (e.Value == null)
                    {
                        comboBox_SelectedIndexChanged(null, null);
                    }
                },
                () =>
                {
                    // The handler is unhooked before the caller's save, so nothing more is written
                    // into e.Value during or after saving.
                    comboBox.SelectedIndexChanged -= comboBox_SelectedIndexChanged;
                    save?.Invoke();
                });
        }

        public static void TryEditProperty_Control_TextBox<TTextBox>(
            EditPropertyEventArgs e,
            ControlPool<TTextBox> pool,
            Action<TTextBox> init,
            Action<TTextBox> load,
            Action save)
            where TTextBox : TextBoxBase, new()
        {
            TTextBox textBox = null;
            // Stores the raw text with no conversion.
            EventHandler textBox_TextChanged = (s_, e_) => e.Value = textBox.Text;
            
            TryEditProperty_Control(
                e,
                pool,
                tb =>
                {
                    init?.Invoke(tb);
                },
                tb =>
                {
                    textBox = tb;
                    textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                    textBox.Width = textBox.Parent.Width;
                    
                    load?.Invoke(textBox);
                    // Line endings are normalized: "a\nb" and "a\r\nb" both become "a\r\nb",
                    // because CRLF is first collapsed to LF so it is not expanded into "\r\r\n".
                    // Value must be a string or null for this cast.
                    textBox.Text = ((string) e.Value ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");

                    textBox.TextChanged += textBox_TextChanged;
                    
                    // A null value becomes "" immediately, since the handler copies the now-empty
                    // text.
                    if (e.Value == null)
                    {
                        textBox_TextChanged(null, null);
                    }
                },
                () =>
                {
                    textBox.TextChanged -= textBox_TextChanged;
                    save?.Invoke();
                });
        }

        public static void TryEditProperty_Form(EditPropertyEventArgs e,
            Action<Form, Control> editValue,
            Action saveValue)
        {
            // A pooled dialog is reused when available. A new one gets a panel filling the client
            // area except its bottom 40 pixels.
            var form = _editPropertyFormPool.PopOrCreate(f =>
            {
                var containerControls = f.Controls;
                var container = new PanelEx
                {
                    Location = new Point(0, 0),
                    Size = new Size(f.ClientSize.Width, f.ClientSize.Height - 40),
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
                };
                containerControls.Add(container);
            });
            form.OwnerNestedControl = e.Owner;
            if (e.PropertyName != null)
            {
                form.Text = e.PropertyName;
            }
            else
            {
                // Falls back to the type name when no property name is given.
                form.Text = e.PropertyType.Name;
            }
            // The first Panel found by walking the form's controls is passed to editValue as the
            // container.
            editValue(form, form.SelectRecursive().OfType<Panel>().FirstOrDefault());
            // Only an OK result saves, empties the panel for the next use, and pushes the form
            // back onto the pool.
            if (form.ShowDialog() == DialogResult.OK)
            {
                saveValue();
                form.SelectRecursive().OfType<Panel>().FirstOrDefault().Controls.Clear();
                _editPropertyFormPool.Push(form);
            }
        }

        public static void TryEditProperty_Form_Control<TControl>(
            EditPropertyEventArgs e,
            Action<Form> loadForm,
            Stack<TControl> pool,
            Action<TControl> initControl,
            Action<TControl> loadControl,
            Action<TControl> save)
            where TControl : Control, new()
        {
            TControl control = null;

            EditPropertyHelper.TryEditProperty_Form(
                e,
                (form, container) =>
                {
                    // Builds a fixed 230 by 110 dialog with a "Value:" label at the left and the
                    // editing control at x=100.
                    form.Size = new Size(230, 110);

                    container.Controls.Add(new Label
                    {
                        Text = "Value:",
                        Location = new Point(10, 12),
                        Size = new Size(90, 20)
                    });

                    loadForm?.Invoke(form);

                    control = pool.PopOrCreate(initControl);
                    control.Location = new Point(100, 10);
                    control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    loadControl(control);
                    container.Controls.Add(control);

                    EventHandler form_VisibleChanged = null;
                    // The handler removes itself on its first run, so it fires once per dialog.
                    // Focus is requested from a timer tick, so it happens after the form has
                    // finished becoming visible rather than inside the visibility event.
                    form.VisibleChanged += form_VisibleChanged = (s, e_) =>
                    {
                        form.VisibleChanged -= form_VisibleChanged;
                        if (form.Visible)
                        {
                            var timer = _formControlFocusTimerPool.PopOrCreate();
                            EventHandler timer_Tick = null;
                            timer.Tick += timer_Tick = (s_, e__) =>
                            {
                                timer.Stop();
                                timer.Tick -= timer_Tick;
                                control.Focus();
                            };
                            timer.Start();
                        }
                    };
                },
                () => save(control));
        }

        public static void TryEditProperty_Form_Control_ComboBox(
            EditPropertyEventArgs e,
            Action<Form> loadForm,
            Stack<ComboBoxEx> pool,
            Action<ComboBoxEx> initialize,
            Action<ComboBoxEx> load,
            Action save)
        {
            ComboBoxEx comboBox = null;
            EventHandler comboBox_SelectedIndexChanged = (s_, e_) => ComboBox_Save(comboBox, e.Value, v => e.Value = v);
            TryEditProperty_Form_Control(
                e,
                loadForm,
                pool,
                initialize,
                cb =>
                {
                    comboBox = cb;
                    // Items are cleared before each load because a combo box taken from the pool
                    // still holds the previous editor's items.
                    comboBox.Items.Clear();
                    load(comboBox);
                    ComboBox_Load(comboBox, e.Value);
                    // Selection changes update e.Value live while the dialog is open; the handler
                    // is removed in the save step.
                    comboBox.SelectedIndexChanged += comboBox_SelectedIndexChanged;
                },
                cb =>
                {
                    comboBox.SelectedIndexChanged -= comboBox_SelectedIndexChanged;
                    save?.Invoke();
                });
        }

        /// <summary>
        /// Shared pool for the text-box-plus-button composite. Dock is excluded from reset and
        /// child controls are kept, and the ByButton code relies on the text box at Controls[0] and
        /// the button at Controls[1].
        /// </summary>
        private static readonly ControlPool<Control> _textBoxAndButtonPool = new ControlPool<Control>
        {
            ExcludeResetProperties = new[]
            {
                nameof(Control.Dock)
            },
            ResetChildControls = false
        };

        private static readonly Stack<EditPropertyForm> _editPropertyFormPool = new Stack<EditPropertyForm>();
        private static readonly Stack<Timer> _formControlFocusTimerPool = new Stack<Timer>();

        public static void TryEditProperty_ByButton(EditPropertyEventArgs e, Action editValue)
        {
            // The default formatting shows null as an empty string.
            TryEditProperty_ByButton(e, v => (v ?? "").ToString(), editValue);
        }

        public static void TryEditProperty_ByButton(
            EditPropertyEventArgs e,
            Func<object, string> valueToString,
            Action editValue)
        {
            Control control = null;
            // The click handler reads the control variable captured here, which the load step
            // assigns.
            EventHandler button_Click = (s, e_) => TryEditProperty_ByButton_button_Click(e, valueToString, editValue, control);
            TryEditProperty_Control(
                e,
                _textBoxAndButtonPool,
                c =>
                {
                    TryEditProperty_ByButton_Init(c);
                },
                c =>
                {
                    control = c;
                    TryEditProperty_ByButton_Load(e, valueToString, control, button_Click);
                },
                () =>
                {
                    // Click is unhooked so a reused composite does not run an earlier editor's
                    // editValue.
                    var button = (Button)control.Controls[1];
                    button.Click -= button_Click;
                });
        }

        private static void TryEditProperty_ByButton_button_Click(EditPropertyEventArgs e, Func<object, string> valueToString,
            Action editValue, Control control)
        {
            // editValue is expected to update e.Value, for example through a dialog, before the
            // text is refreshed.
            editValue();
            // This gets the updated Value from the property value editor
            var textBox = (TextBox)control.Controls[0];
            textBox.Text = valueToString(e.Value);
        }

        private static void TryEditProperty_ByButton_Init(Control c)
        {
            // The child controls are added in a fixed order: the text box becomes Controls[0] and
            // the button becomes Controls[1].
            c.Dock = DockStyle.Fill;
            var textBox = new TextBox
            {
                ReadOnly = true,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Location = new Point(0, 0)
            };
            c.Controls.Add(textBox);
            var toolTip = new ToolTip
            {
                ShowAlways = true
            };
            // The tooltip mirrors the text, split by SplitByLines and joined with newlines, and is
            // refreshed on every text change.
            textBox.TextChanged += (s_, e_) =>
            {
                toolTip.SetToolTip(textBox, textBox.Text.SplitByLines(70, 100)
                    .ToDelimitedString(Environment.NewLine, (sb, s) => sb.Append(s)));
            };
            toolTip.SetToolTip(textBox,
                textBox.Text.SplitByLines(70, 100).ToDelimitedString(Environment.NewLine, (sb, s) => sb.Append(s)));
            var button = new Button
            {
                Text = "...",
                Size = new Size(30, 20),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            c.Controls.Add(button);
        }

        private static void TryEditProperty_ByButton_Load(EditPropertyEventArgs e, Func<object, string> valueToString,
            Control control, EventHandler button_Click)
        {
            var textBox = (TextBox)control.Controls[0];
            var button = (Button)control.Controls[1];
            // The text box fills the width left of the button with a 3-pixel gap. A 200-wide
            // control with a 30-wide button gives a 167-wide text box and a button at x=170.
            textBox.Size = new Size(control.Width - button.Width - 3, control.Height);
            textBox.Text = valueToString(e.Value);
            button.Location = new Point(control.Width - button.Width, 0);
            // Click is subscribed after the text is filled in.
            button.Click += button_Click;
        }

        public static void TryEditProperty_InContainerOrInFormByButton(
            this EditPropertyEventArgs e, Action<Form> loadForm, Action<Control> editValue, Action saveValue)
        {
            // Shows null as an empty string when the value is displayed in the button's text box.
            TryEditProperty_InContainerOrInFormByButton(
                e,
                x => (x ?? "").ToString(),
                loadForm,
                editValue,
                saveValue);
        }

        public static void TryEditProperty_InContainerOrInFormByButton(
            EditPropertyEventArgs e, Func<object, string> valueToString, Action<Form> loadForm, Action<Control> editValue, Action saveValue)
        {
            // With a container the editor is placed inline. Otherwise a text box and button are
            // shown, and the button opens a dialog whose panel receives the editor; saveValue runs
            // only on OK.
            if (e.ContainerControl != null)
            {
                editValue(e.ContainerControl);
            }
            else
            {
                TryEditProperty_ByButton(
                    e,
                    valueToString,
                    () =>
                    {
                        TryEditProperty_Form(e, (form, container) =>
                        {
                            loadForm(form);
                            editValue(container);
                        }, saveValue);
                    });
            }
        }
    }
}
