/*
 * Puts at most one item into a BindingSource and walks the bindings of its CurrencyManager. The
 * walk either forces inactive bindings to attach or writes every bound control's value back to the
 * data source.
 */
using System.Windows.Forms;

public static class _BindingSource_Extensions
{
    public static void SetSingleItem(this BindingSource This, object item)
    {
        // Binding is suspended while the list is cleared and refilled, so bound controls are not
        // pushed the empty state in between. A null item leaves the source empty.
        This.SuspendBinding();
        This.Clear();
        if (item != null)
            This.Add(item);
        This.ResumeBinding();
    }

    public static void FixAllBindings(this BindingSource This)
    {
        for (int i = 0; i < This.CurrencyManager.Bindings.Count; i++)
        {
            Binding binding = This.CurrencyManager.Bindings[i];
            // Only inactive bindings on controls inside a TabPage are handled. The page is
            // selected and DoEvents pumps messages so the control can attach, then the earlier tab
            // is selected again.
            if (!binding.IsBinding)
            {
                TabPage tabPage = binding.Control.GetAscendant<TabPage>();
                if (tabPage != null)
                {
                    // The cast assumes the page sits directly in a TabControl; any other parent
                    // throws.
                    TabControl tabControl = (TabControl)tabPage.Parent;
                    int previousIndex = tabControl.SelectedIndex;
                    tabControl.SelectedTab = tabPage;
                    Application.DoEvents();
                    tabControl.SelectedIndex = previousIndex;
                }
            }
        }
    }

    public static void WriteAllValues(this BindingSource This)
    {
        for (int i = 0; i < This.CurrencyManager.Bindings.Count; i++)
        {
            Binding binding = This.CurrencyManager.Bindings[i];
            binding.WriteValue();
        }
    }
}
