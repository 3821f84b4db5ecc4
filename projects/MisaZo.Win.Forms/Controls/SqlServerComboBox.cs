/*
 * Lists machines that may host SQL Server. With UseSqlBrowser on, which is the default, the names
 * come from SqlServerHelper.Seek with duplicates removed. Otherwise every machine from the base
 * class, apart from names with certain prefixes, is probed in parallel on TCP port 1433, and the
 * machines that accept a connection are returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using MisaZo.Helpers;

namespace MisaZo.Win.Forms.Controls
{
    public class SqlServerComboBox : MachineComboBox
    {
        public SqlServerComboBox()
        {
            UseSqlBrowser = true;
        }

        [DefaultValue(true)]
        public bool UseSqlBrowser { get; set; }

        public override IEnumerable<string> GetMachines()
        {
            if (UseSqlBrowser)
            {
                var sqlServers = SqlServerHelper.Seek();
                return sqlServers.Select(s => s.ServerName).Distinct();
            }
            else
            {
                var result = new HashSet<string>();
                var threads = new List<AutoResetEvent>();
                // Machines whose names start with "CS-", "FIELD-", "IT-" or "ACCT-" are not
                // probed.
                var servers = base.GetMachines().Where(m => !m.StartsWith("CS-") && !m.StartsWith("FIELD-") && !m.StartsWith("IT-") && !m.StartsWith("ACCT-")).ToArray();
                foreach (var machine in servers)
                {
                    var evt = new AutoResetEvent(false);
                    threads.Add(evt);
                    // Every probe is queued before any waiting starts, so all probes run on the
                    // thread pool at once and share one result set.
                    ThreadPool.QueueUserWorkItem(TestPort, Tuple.Create(result, machine, 1433, evt));
                }

                // Waits on three handles at a time, because WaitHandle.WaitAll accepts at most 64
                // handles and one call for every machine could fail on a large network.
                for (var i = 0; i < threads.Count; i += 3)
                {
                    var evts = threads.Skip(i).Take(3).ToArray();
                    WaitHandle.WaitAll(evts);
                }

                return result;
            }
        }

        /// <summary>
        /// Adds the machine name to the shared set, under its lock, when a connection to the port
        /// succeeds; any error leaves the name out. The finally block always signals the event, so
        /// the waiting loop can finish.
        /// </summary>
        private void TestPort(object state)
        {
            var tuple = (Tuple<HashSet<string>, string, int, AutoResetEvent>)state;
            try
            {
                using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
                {
                    try
                    {
                        s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 2000);
                        s.Connect(tuple.Item2, tuple.Item3);
                        lock (tuple.Item1)
                        {
                            tuple.Item1.Add(tuple.Item2);
                        }
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                tuple.Item4.Set();
            }
        }
    }
}
