/*
 * Each edit of the URL box is parsed as a Uri, and the scheme, host and path fill the read-only
 * boxes. The query and the fragment are split into name/value rows through SetValues, using one
 * shared static regex. When the Uri constructor throws, the whole text is treated as a bare query
 * string instead. Ctrl+C in either list copies the selected row's value.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MisaZo.Helpers;

namespace TELLAVEL.UrlAnalyzer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// SetValues reads the groups by the names Name and Value, so renaming either here breaks
        /// that lookup.
        /// </summary>
        private static readonly Regex _rgxQuery = new Regex(RegexHelper.Group(RegexHelper.OneOrMore(RegexHelper.NotCharacters("=", "&", "?")), "Name") + 
                                                            RegexHelper.Text("=") + 
                                                            RegexHelper.Group(RegexHelper.ZeroOrMore(RegexHelper.NotCharacters("=", "&", "?")), "Value"));
        
        #region Constructors (1) 

        public MainForm()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Methods (5) 

        // Private Methods (5) 

        private void SetValues(ListView listView, string str)
        {
            var matches = _rgxQuery.Matches(str);

            // Clearing first means a string with no matches leaves an empty list rather than the
            // previous rows.
            listView.Items.Clear();

            // '+' becomes a space before unescaping, so a value "a+b%21" shows as "a b!".
            foreach (Match match in matches)
                listView.Items.Add(new ListViewItem(
                    new[] {match.Groups["Name"].Value, Uri.UnescapeDataString(match.Groups["Value"].Value.Replace('+', ' '))}));
        }

        private void txtUrl_TextChanged(object sender, EventArgs e)
        {
            try
            {
                var uri = new Uri(tbUrl.Text);

                txtScheme.Text = uri.Scheme;
                txtDomain.Text = uri.Host;
                txtPath.Text = uri.AbsolutePath;

                var queryString = uri.Query;
                // Fragment includes its leading '#', which is trimmed before splitting.
                var hashString = uri.Fragment.TrimStart('#');

                SetValues(lvQueryString, queryString);
                SetValues(lvHashString, hashString);
            }
            catch
            {
                try
                {
                    // Any failure here is swallowed, so the text boxes and hash list keep their
                    // earlier values.
                    SetValues(lvQueryString, tbUrl.Text);
                }
                catch
                {
                }
            }
        }

        private void btnPaste_Click(object sender, EventArgs e)
        {
            // Emptying the box first keeps the pasted text from being inserted into the existing
            // URL.
            tbUrl.Text = "";
            tbUrl.Paste();
        }

        private void lvQueryString_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                // SubItems[1] is the Value column; nothing is copied unless exactly one row is
                // selected.
                if (lvQueryString.SelectedItems.Count == 1)
                    Clipboard.SetData(DataFormats.UnicodeText, lvQueryString.SelectedItems[0].SubItems[1].Text);
            }
        }

        private void lvHashString_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                if (lvHashString.SelectedItems.Count == 1)
                    Clipboard.SetData(DataFormats.UnicodeText, lvHashString.SelectedItems[0].SubItems[1].Text);
            }
        } 

        #endregion Methods 
    }
}
