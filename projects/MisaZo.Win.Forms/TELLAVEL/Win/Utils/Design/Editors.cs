/*
 * Property-grid editors for design time. BaseFormEditor creates one modal form on first use and
 * reuses it for every later edit. PropertyEditor opens a fresh PropertyDialog on the value.
 * StringCollectionEditor copies a string list or array into the shared form, along with options
 * from a new T provider. It then shows the form, and on OK writes the result back through
 * SetValue. Both editors call OnComponentChanged only after OK, and return the incoming value
 * unchanged on cancel or when a needed service is missing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TELLAVEL.Win.Utils.Design
{
    public abstract class BaseFormEditor<T> : UITypeEditor, IDisposable where T : Form, new()
    {
        /// <summary>
        /// Cached across edits; it is created by the Form getter and freed only by Dispose.
        /// </summary>
        private T _form;

        public T Form
        {
            get
            {
                if (_form == null)
                {
                    _form = new T();
                    // Creates the form and its child controls right away, on first access, instead
                    // of waiting for it to be shown.
                    _form.CreateControl();
                }

                return _form;
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Frees only the cached form; reading Form afterwards would create and cache a new one.
        /// </summary>
        public void Dispose()
        {
            if (_form != null) _form.Dispose();
        }
    }

    public class DefaultStringOptionsProvider : IStringOptionsProvider
    {
        /// <summary>
        /// Returns the defaults: no preset options, custom values and duplicates allowed,
        /// culture-invariant comparison.
        /// </summary>
        public StringOptions GetOptions(ITypeDescriptorContext context, IServiceProvider provider)
        {
            return new StringOptions();
        }
    }

    public class PropertyEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the object in a PropertyGrid. On OK the result is the grid's SelectedObject, which
        /// is the object that was passed in.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider != null)
            {
                var edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    var dialog = new PropertyDialog();
                    dialog.Value = value;
                    var result = dialog.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // Tells the designer the component was modified, so the change is picked
                        // up.
                        context.OnComponentChanged();
                        return dialog.Value;
                    }
                }
            }

            return value;
        }
    }

    public class StringCollectionEditor<T> : BaseFormEditor<StringCollectionDialog> where T : IStringOptionsProvider, new()
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Both services are needed: context for OnComponentChanged and for the provider,
            // provider for the editor service.
            if (provider != null && context != null)
            {
                var edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                // Null when the value is not an IList<string>; the value is then returned as is.
                var list = GetStringList(context, provider, value);
                if (edSvc != null && list != null)
                {
                    // A fresh provider per edit, so the options can depend on the current context.
                    var options = new T();
                    var sop = options.GetOptions(context, provider);
                    // The form is shared between edits, so both Options and Value are reassigned
                    // every time to overwrite the previous edit's state.
                    Form.Options = sop;
                    Form.Value = list;
                    var result = Form.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        var res = SetValue(context, provider, value, Form.Value);
                        context.OnComponentChanged();
                        return res;
                    }
                }

            }
            return value;
        }

        /// <summary>
        /// Arrays get a new copy of the result, e.g. value {"a"} and p {"b","c"} return a new
        /// {"b","c"}. Any other list is cleared and refilled in place and returned as the same
        /// instance. Arrays need their own branch because Clear on a string[] through
        /// IList&lt;string&gt; throws.
        /// </summary>
        protected virtual object SetValue(ITypeDescriptorContext context, IServiceProvider provider, object value, string[] p)
        {
            if (value is string[]) return (string[])p.Clone();
            var l = (IList<string>)value;
            l.Clear();
            foreach (var s in p)
            {
                l.Add(s);
            }
            return l;
        }

        /// <summary>
        /// Returns a copy, so the dialog cannot touch the original list before OK. A string[] also
        /// passes the IList&lt;string&gt; check.
        /// </summary>
        protected virtual string[] GetStringList(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var x = value as IList<string>;
            if (x != null)
            {
                return x.ToArray();
            }

            return null;
        }
    }

    public class StringOptions
    {
        public StringOptions()
        {
            Options = new string[] { };
            CustomValueAllowed = true;
            DuplicatesAllowed = true;
            ValueComparison = StringComparison.InvariantCulture;
        }

        public string[] Options { get; set; }
        public bool CustomValueAllowed { get; set; }
        public bool DuplicatesAllowed { get; set; }
        public StringComparison ValueComparison { get; set; }
    }
}
