/*
 * Offers database names for the SQL Server instance chosen in a linked SqlInstanceComboBox. Each
 * change of the instance text restarts a one-shot timer. When the timer fires on a pool thread,
 * the list is first filled from names remembered in roaming user settings under "server\instance".
 * The server is then queried with the login of the bound ConnectionString, and new names are
 * merged into both the list and the settings on the UI thread. Names typed by the user are also
 * remembered when focus leaves the box.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Controls
{
    public class SqlDatabaseComboBox : ComboBoxEx
    {
        [SettingsStorage(SettingsStorageMode.RoamingUser)]
        private class DatabaseSettings
        {
            public DatabaseSettings()
            {
                DatabasesByInstance = new Dictionary<string, List<string>>();
            }

            public Dictionary<string, List<string>> DatabasesByInstance { get; set; }
        }

        private SqlInstanceComboBox _instanceComboBox;
        private string _server;
        private string _instance;
        /// <summary>
        /// One timer for the whole box, so rapid text changes keep postponing the query until 300
        /// ms pass without one.
        /// </summary>
        private readonly System.Threading.Timer _timer;

        public SqlDatabaseComboBox()
        {
            _timer = new System.Threading.Timer(_timer_Callback);
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SqlInstanceComboBox InstanceComboBox
        {
            get { return _instanceComboBox; }
            set
            {
                _instanceComboBox = value;
                // Assigning the instance box is what connects this box to instance changes;
                // without it no query runs.
                _instanceComboBox.TextChanged += InstanceComboBox_TextChanged;
            }
        }

        /// <summary>
        /// Returns the remembered list for the key server + "\" + instance, creating and storing an
        /// empty list on first use so callers can add to it in place. Server "DB1" with instance
        /// "SQLEXPRESS" uses the key "DB1\SQLEXPRESS".
        /// </summary>
        private List<string> GetDatabasesByInstance()
        {
            var settings = SettingsProvider<DatabaseSettings>.Settings;
            if (!settings.DatabasesByInstance.TryGetValue(_server + "\\" + _instance, out var value))
            {
                settings.DatabasesByInstance[_server + "\\" + _instance] = value = new List<string>();
            }

            return settings.DatabasesByInstance[_server + "\\" + _instance];
        }

        protected override void OnLeave(System.EventArgs e)
        {
            base.OnLeave(e);

            // A typed name not yet in the list is added to it, and is saved to settings only when
            // a server is known.
            if (!string.IsNullOrEmpty(Text))
            {
                if (!Items.Contains(Text))
                {
                    Items.Add(Text);
                    if (!string.IsNullOrEmpty(_server))
                    {
                        GetDatabasesByInstance().EnsureRange(new[] { Text });
                        SettingsProvider.Save();
                    }
                }
            }
        }

        private void InstanceComboBox_TextChanged(object sender, System.EventArgs e)
        {
            if (InstanceComboBox.ServerComboBox != null)
            {
                _server = InstanceComboBox.ServerComboBox.Text;
                _instance = InstanceComboBox.Text;
                // Reading Handle makes sure the window handle exists, which BeginInvoke in the
                // timer callback needs.
                var _ = Handle;
                // Fires once after 300 ms; the period of -1 turns off repetition.
                _timer.Change(300, -1);
            }
        }

        private void _timer_Callback(object state)
        {
            try
            {
                // The target is captured before the slow query and compared again on the UI
                // thread.
                var server = _server;
                var instance = _instance;
                if (!Visible) return;
                BeginInvoke(new System.Action(()=>
                {
                    Items.Clear();
                    Items.AddRange(GetDatabasesByInstance().ToArray());
                }));

                var bound = DataBindings["Text"]?.BindingManagerBase?.Current as ConnectionString; // the login of the connection string edited with this box
                var dbs = SqlServerHelper.GetDatabases(new ConnectionString
                {
                    Server = server,
                    Instance = instance,
                    AuthType = bound?.AuthType ?? DatabaseAuthType.OS,
                    Username = bound?.Username,
                    Password = bound?.Password
                });

                var databaseNames = dbs.Select(db => db.Name);
                if (!Visible) return;
                BeginInvoke(new System.Action(()=>
                {
                    // Results for a server or instance that has changed since the query started
                    // are dropped.
                    if (server != _server || instance != _instance) return;
                    Items.EnsureRange(databaseNames.ToArray());
                    GetDatabasesByInstance().EnsureRange(databaseNames);
                    SettingsProvider.Save();
                }));
            }
            catch {}
        }
    }
}
