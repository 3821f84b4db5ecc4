using System.Linq;

namespace MisaZo.Ini
{
    /// <summary>
    /// Basic implementation of IIniSerializer to serialize a given IniFile
    /// </summary>
    public class IniSerializer : IIniSerializer
    {
        /// <summary>
        /// Serialize this IniFile object
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="iniFile"></param>
        public void Serialize(IIniWriter writer, IniFile iniFile)
        {
            // Comments whose After is null come before everything else.
            Serialize_CheckComment(writer, iniFile, null);

            foreach (var sec in iniFile.Sections)
            {
                if (sec.Name.Length > 0) // the settings before the first section have none
                    writer.Section(sec.Name);

                Serialize_CheckComment(writer, iniFile, sec);

                foreach (var setting in sec.Settings)
                {
                    writer.Setting(setting.Key, setting.Value);
                    Serialize_CheckComment(writer, iniFile, setting);
                }
            }
        }

        /// <summary>
        /// After is compared by reference, and only the first comment attached to an object is
        /// written. Later comments with the same After are not written.
        /// </summary>
        private void Serialize_CheckComment(IIniWriter writer, IniFile iniFile, object current)
        {
            var comment = iniFile.Comments.FirstOrDefault(c => c.After == current);
            if (comment != null)
            {
                writer.Comment(comment.Text);
            }
        }
    }
}
