/*
 * Describes a configured import as a tree. An EntityImport owns column-to-property mappings, fixed
 * values, per-type settings and hidden columns, and each type setting owns search options made of
 * property paths. Every node carries its own Guid and AuditInfoDeleted record and points back to
 * its parent through an IdValue. The tree can therefore be walked downward through the lists and
 * upward through the back references.
 */
using System;
using System.Collections.Generic;
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {

    public class EntityImport : NamedItem<int>, IPortableEntity, IGuidObject {

        public Guid Guid { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Each child list holds nodes whose EntityImport back reference should point at this
        /// import.
        /// </summary>
        public IList<Mapping> Mappings { get; set; }
        public IList<StaticValue> StaticValues { get; set; }
        public IList<TypeConfig> TypeConfigs { get; set; }
        public IList<HiddenColumn> HiddenColumns { get; set; }

        public AuditInfoDeleted<IUserBase> Audit { get; set; }

        public class Mapping : ItemWithId<int>, IPortableEntity, IGuidObject {
            public IdValue<int, EntityImport> EntityImport { get; set; }
            public Guid Guid { get; set; }
            public string ColumnName { get; set; }
            public string PropertyName { get; set; }
            /// <summary>
            /// Mappings default this flag to true, while static values default the same flag to
            /// false.
            /// </summary>
            public bool CreateEntities { get; set; } = true;
            public AuditInfoDeleted<IUserBase> Audit { get; set; }
        }

        public class StaticValue : ItemWithId<int>, IPortableEntity, IGuidObject {
            public IdValue<int, EntityImport> EntityImport { get; set; }
            public Guid Guid { get; set; }
            public string PropertyName { get; set; }
            public string Value { get; set; }
            public bool CreateEntities { get; set; } = false;
            public AuditInfoDeleted<IUserBase> Audit { get; set; }
        }

        /// <summary>
        /// Settings for one type name within the import: a Mode and a list of search options.
        /// </summary>
        public class TypeConfig : ItemWithId<int>, IPortableEntity, IGuidObject {
            public IdValue<int, EntityImport> EntityImport { get; set; }
            public Guid Guid { get; set; }
            public string TypeName { get; set; }
            public Modes Mode { get; set; }
            public IList<SearchOption> SearchOptions { get; set; }

            public AuditInfoDeleted<IUserBase> Audit { get; set; }

            /// <summary>
            /// A search option groups property paths and links back to its TypeConfig.
            /// </summary>
            public class SearchOption : ItemWithId<int>, IPortableEntity, IGuidObject {
                public IdValue<int, TypeConfig> TypeConfig { get; set; }
                public Guid Guid { get; set; }
                public IList<PropertyPath> PropertyPaths { get; set; }
                public AuditInfoDeleted<IUserBase> Audit { get; set; }
                public class PropertyPath : ItemWithId<int>, IPortableEntity, IGuidObject {
                    public IdValue<int, SearchOption> SearchOption { get; set; }
                    public Guid Guid { get; set; }
                    /// <summary>
                    /// The path is stored as a list of strings rather than as one joined string.
                    /// </summary>
                    public IList<string> Path { get; set; }
                    /// <summary>
                    /// Each path carries its own Required flag, so paths within one option can
                    /// differ.
                    /// </summary>
                    public bool Required { get; set; }
                    public AuditInfoDeleted<IUserBase> Audit { get; set; }
                }
            }

            /// <summary>
            /// Values are grouped in bands of ten: lookup modes start at 1, insert-only at 11,
            /// update at 21 and insert-or-update at 31, which leaves room for related modes inside
            /// each band.
            /// </summary>
            public enum Modes {
                Lookup = 1,
                LookupOptional = 2,
                LookupUseFirstOfManyFound = 3,
                InsertOnly = 11,
                InsertOnlyUseFirstOfManyFound = 12,
                UpdateOptional = 21,
                Update = 22,
                InsertUpdate = 31
            }
        }

        /// <summary>
        /// Names a source column for the import and, like the other children, links back to its
        /// EntityImport.
        /// </summary>
        public class HiddenColumn : ItemWithId<int>, IPortableEntity, IGuidObject {
            public IdValue<int, EntityImport> EntityImport { get; set; }
            public Guid Guid { get; set; }
            public string ColumnName { get; set; }
            public AuditInfoDeleted<IUserBase> Audit { get; set; }
        }

    }

}
