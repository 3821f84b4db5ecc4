/*
 * Defines a delegate with ProcessCmdKey's shape (ref Message, Keys, returning bool) and binds it
 * to BaseBaseCaller, plus a non-generic variant fixed to Control.
 */
using System.Windows.Forms;
using MisaZo.Helpers;

namespace MisaZo.Win.Forms.Helpers
{
    public class ProcessCmdKeyBaseBaseCaller : ProcessCmdKeyBaseBaseCaller<Control>
    {
    }
    
    public class ProcessCmdKeyBaseBaseCaller<TControl> : BaseBaseCaller<
            ProcessCmdKeyBaseBaseCaller<TControl>.ProcessCmdKeyDelegate,
            TControl>
        where TControl : Control, new()
    {
        public delegate bool ProcessCmdKeyDelegate(ref Message m, Keys keyData);
    }
}
