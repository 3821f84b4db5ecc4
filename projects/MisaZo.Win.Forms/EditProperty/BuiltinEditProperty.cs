/*
 * Edits built-in, non-enum, non-Boolean types through a pooled multiline text box. Every text
 * change is converted to the property's type and stored in e.Value. Text that cannot be converted
 * leaves the last good value in place. The load step sizes the box and fills it before hooking
 * TextChanged, and the remove step unhooks it so reused text boxes stay detached.
 */
using System;
using System.Windows.Forms;
using MisaZo.Win.Attributes;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
    public class BuiltinEditProperty
    {
        public void TryEditProperty(EditPropertyEventArgs e)
        {
            EditPropertyHelper.TryEditProperty_Common(
                e,
                type => type.IsBuiltin() && !type.IsEnum && type != typeof(Boolean),
                type =>
                {
                    TextBox textBox = null;
                    var textBox_TextChanged = new EventHandler((s_, e_) =>
                    {
                        // Strings take the text exactly as typed, including an empty string.
                        if (type == typeof(String))
                        {
                            e.Value = textBox.Text;
                        }
                        else
                        {
                            // Blank text gives null for nullable types, 0 for Int32, the default
                            // instance for other value types, and null for reference types.
                            if (String.IsNullOrWhiteSpace(textBox.Text))
                            {
                                if (type.IsNullable())
                                    e.Value = null;
                                else if (type == typeof(Int32))
                                    e.Value = 0;
                                else
                                    e.Value = type.IsValueType ? Activator.CreateInstance(type) : null;
                            }
                            else
                            {
                                try
                                {
                                    // Nullable types convert to their underlying type, so "42" for
                                    // an int? becomes a boxed 42. Format and overflow errors are
                                    // swallowed, so partial input like "-" or "99999999999" for
                                    // Int32 keeps the previous value while the user types.
                                    e.Value = Convert.ChangeType(textBox.Text, Nullable.GetUnderlyingType(type) ?? type);
                                }
                                catch (FormatException)
                                {
                                }
                                catch (OverflowException)
                                {
                                }
                            }
                        }
                    });
                    EditPropertyHelper.TryEditProperty_Control(
                        e,
                        ControlPool<TextBox>.Default,
                        tb =>
                        {
                            // This setup is passed to the pool as init; per-use sizing and text
                            // are done in the load step below.
                            tb.Location = new System.Drawing.Point(0, 0);
                            tb.Multiline = true;
                            tb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                        },
                        tb =>
                        {
                            textBox = tb;
                            // The parent is 80 pixels high when the property carries
                            // MultiLineTextAttribute, otherwise 20, and the text box is then sized
                            // to fill it.
                            if (e.PropertyInfo != null && e.PropertyInfo.GetCustomAttributesCached(typeof(MultiLineTextAttribute), true).Length > 0)
                                textBox.Parent.Height = 80;
                            else
                                textBox.Parent.Height = 20;
                            textBox.Size = textBox.Parent.Size;
                            // The text is set before subscribing, so showing the initial value
                            // does not write back into e.Value.
                            textBox.Text = (e.Value ?? "").ToString();
                            textBox.TextChanged += textBox_TextChanged;
                        },
                        () =>
                        {
                            textBox.TextChanged -= textBox_TextChanged;
                        });
                });
        }
    }
}
