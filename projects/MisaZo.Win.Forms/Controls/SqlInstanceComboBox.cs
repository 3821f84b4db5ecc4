/*
 * Offers SQL Server instance names for the server chosen in a linked SqlServerComboBox,
 * remembering the instances per server in roaming user settings. A change of the server text
 * restarts a one-shot timer. Its pool-thread callback shows the remembered instances, asks
 * SqlServerHelper for the server's instances and merges them into the list and settings on the UI
 * thread. If the lookup fails, TextChanged is raised again on this box, so listeners such as a
 * SqlDatabaseComboBox refresh from the current text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MisaZo.Helpers;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Controls
{
    public class SqlInstanceComboBox : ComboBoxEx
    {
        [SettingsStorage(SettingsStorageMode.RoamingUser)]
        private class InstanceSettings
        {
            public InstanceSettings()
            {
                InstancesByServer = new Dictionary<string, List<string>>();
            }

            public Dictionary<string, List<string>> InstancesByServer { get; set; }
        }
        private SqlServerComboBox _serverComboBox;
        private readonly System.Threading.Timer _timer;
        private string _server;

        public SqlInstanceComboBox()
        {
            _timer = new System.Threading.Timer(_timer_Callback);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SqlServerComboBox ServerComboBox
        {
            get { return _serverComboBox; }
            set
            {
                _serverComboBox = value;
                _serverComboBox.TextChanged += ServerComboBox_TextChanged;
            }
        }

        /// <summary>
        /// The server name alone is the key; a server seen for the first time gets an empty list,
        /// which is stored so callers can add to it in place.
        /// </summary>
        private List<string> GetInstancesByServer()
        {
            var settings = SettingsProvider<InstanceSettings>.Settings;
            if (!settings.InstancesByServer.TryGetValue(_server, out var value))
            {
                settings.InstancesByServer[_server] = value = new List<string>();
            }

            return settings.InstancesByServer[_server];
        }

        protected override void OnLeave(System.EventArgs e)
        {
            base.OnLeave(e);

            if (!string.IsNullOrEmpty(Text))
            {
                if (!Items.Contains(Text))
                {
                    Items.Add(Text);
                    if (!string.IsNullOrEmpty(_server))
                    {
                        GetInstancesByServer().EnsureRange(new[] { Text });
                        SettingsProvider.Save();
                    }
                }
            }
        }

        private void ServerComboBox_TextChanged(object sender, System.EventArgs e)
        {
            _server = ServerComboBox.Text;
            // Reading Handle makes sure the window handle exists before the timer callback calls
            // BeginInvoke.
            var _ = Handle;
            // One-shot after 300 ms, so a burst of server text changes leads to a single lookup.
            _timer.Change(300, -1);
        }

        private void _timer_Callback(object state)
        {
            try
            {
                if (!Visible) return;
                BeginInvoke(new System.Action(()=>
                {
                    Items.Clear();
                    Items.AddRange(GetInstancesByServer().ToArray());
                }));

                // Captured so the UI-thread update can discard results once the server text has
                // moved on.
                var server = _server;
                var instances = SqlServerHelper.GetInstances(server);

                if (!Visible) return;
                BeginInvoke(new System.Action(()=>
                {
                    if (server != _server) return;
                    Items.EnsureRange(instances.ToArray());
                    GetInstancesByServer().EnsureRange(instances);
                    SettingsProvider.Save();
                }));
            }
            catch
            {
                // On failure TextChanged is raised again on the UI thread; errors from BeginInvoke
                // itself are swallowed.
                if (!Visible) return;
                try
                {
                    BeginInvoke(new System.Action(()=>
                    {
                        OnTextChanged(System.EventArgs.Empty);
                    }));
                }
                catch {}
            }
        }
    }
}
