/*
 * Declares the parts of INI handling: a reader that steps through comments, section names, setting
 * names and values one at a time, and a writer that emits sections, settings and comments.
 * Serializers convert between these and an IniFile.
 */
using System;
using System.IO;

namespace MisaZo.Ini
{
    /// <summary>
    /// What an <see cref="IIniReader"/> has just read; <see cref="None"/> at the end of the input.
    /// </summary>
    public enum IniState
    {
        None,
        Comment,
        SectionName,
        SettingName,
        SettingValue,
    }

    public interface IIniReader
    {
        IniState CurrentState { get; }
        string Value { get; }
        void Read();
    }

    public interface IIniWriter
    {
        void Section(Action<TextWriter> writeName);
        void Section(string name);
        void Setting(string name, Action<TextWriter> writeValue);
        void Setting(string name, string value);
        void Comment(string comment);
    }

    public interface IIniSerializer
    {
        void Serialize(IIniWriter writer, IniFile iniFile);
    }

    public interface IIniDeserializer
    {
        IniFile Deserialize(IIniReader reader);
    }
}
