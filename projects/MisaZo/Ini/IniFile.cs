/*
 * A plain mutable model of INI content: a list of named sections, each holding key/value settings,
 * plus a separate document-level list of comments.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Ini {
    public class IniFile {

        /// <summary>
        /// Both lists start empty rather than null, although the setters can still replace them.
        /// </summary>
        public IniFile() {
            Sections = new List<Section>();
            Comments = new List<Comment>();
        }

        public IList<Section> Sections { get; set; }

        public IList<Comment> Comments { get; set; }

        public class Comment {

            public Comment() { }

            /// <summary>
            /// After is untyped; nothing here limits what it refers to.
            /// </summary>
            public Object After { get; set; }

            public String Text { get; set; }

        }

        public class Section {

            public Section() {
                Settings = new List<Setting>();
            }

            public IList<Setting> Settings { get; set; }

            public String Name { get; set; }

        }

        public class Setting {

            public String Key { get; set; }

            public String Value { get; set; }

            public Setting() {
            }

        }

    }
}
