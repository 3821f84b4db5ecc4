/*
 * Settings for the code editor: a tab size of 2 and a default list of commit characters covering
 * space, tab, punctuation, operators and brackets. The constructor values agree with the
 * DefaultValue attribute.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Settings
{
    [SettingsStorage]
    public class CodeEditorSettings
    {
        public CodeEditorSettings()
        {
            TabSize = 2;
            AutoCompleteCommitChars = new List<char> { ' ', '\t', ',', '.', '+', '-', '*', '/', '{', '}', '[', ']', '(', ')', ';', ':', '%', '&', '=', '>', '<' };
        }

        [DefaultValue(2)]
        public int TabSize { get; set; }
        public IList<char> AutoCompleteCommitChars { get; set; }
    }
}
