/*
 * Turns the token stream of an IIniReader into an IniFile by reading until the reader's state is
 * None and mapping each token to a comment, section or setting. The reader must already sit on its
 * first token, as IniReader does by reading in its constructor.
 */
using MisaZo.Ini;

namespace MisaZo.Ini
{
    /// <summary>
    /// A basic implementation of IIniDeserializer
    /// </summary>
    public class IniDeserializer : IIniDeserializer
    {
        /// <summary>
        /// Deserialize an INI file from the given reader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public IniFile Deserialize(IIniReader reader)
        {
            var iniFile = new IniFile();

            IniFile.Section section = null;
            IniFile.Setting setting = null;
            // The last section or setting created. Each comment stores it as After so the comment
            // can be placed back after that item; it stays null for comments before any item.
            object after = null;
            while (reader.CurrentState != IniState.None)
            {
                switch (reader.CurrentState)
                {
                    case IniState.Comment:
                        var comment = new IniFile.Comment() { Text = reader.Value, After = after };
                        iniFile.Comments.Add(comment);
                        break;
                    case IniState.SectionName:
                        section = new IniFile.Section() { Name = reader.Value };
                        iniFile.Sections.Add(section);
                        after = section;
                        break;
                    case IniState.SettingName:
                        setting = new IniFile.Setting() { Key = reader.Value };
                        // Settings that come before any section header go into a section with an
                        // empty name.
                        if (section == null)
                        {
                            section = new IniFile.Section() { Name = string.Empty };
                            iniFile.Sections.Add(section);
                        }
                        section.Settings.Add(setting);
                        after = setting;
                        break;
                    case IniState.SettingValue:
                        setting.Value = reader.Value;
                        break;
                }

                reader.Read();
            }

            return iniFile;
        }

    }
}
