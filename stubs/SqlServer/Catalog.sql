-- Stand-in for SQL Server: SQL Server's catalog views (schema sys) over PostgreSQL's catalog, and what the stand-in keeps that
-- PostgreSQL has no place for (schema standin): declared T-SQL types, constraint names and definitions as written, modules.
-- Ids are PostgreSQL oids as int; flags are 0/1 ints (reported to clients as bit through standin.columns).
CREATE SCHEMA IF NOT EXISTS standin;
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE IF NOT EXISTS standin.version (v int);
CREATE SEQUENCE IF NOT EXISTS standin.ids START 1900000000;
CREATE TABLE IF NOT EXISTS standin.columns (object_id bigint, column_id int, type_name text, max_length int, precision int, scale int, definition text, PRIMARY KEY (object_id, column_id));
CREATE TABLE IF NOT EXISTS standin.defaults (object_id bigint, column_id int, name text, definition text, PRIMARY KEY (object_id, column_id));
CREATE TABLE IF NOT EXISTS standin.constraints (oid bigint PRIMARY KEY, definition text, is_disabled int DEFAULT 0);
CREATE TABLE IF NOT EXISTS standin.indexes (oid bigint PRIMARY KEY, filter text);
CREATE TABLE IF NOT EXISTS standin.objects (object_id bigint PRIMARY KEY, create_date timestamp, modify_date timestamp);
CREATE TABLE IF NOT EXISTS standin.modules (object_id int PRIMARY KEY DEFAULT nextval('standin.ids'), schema_name text, name text, type char(2), definition text,
    parent_object_id int DEFAULT 0, pg_oid oid, base_object_name text, create_date timestamp DEFAULT localtimestamp, modify_date timestamp DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS standin.servers (server_id int PRIMARY KEY DEFAULT nextval('standin.ids'), name text UNIQUE, product text, provider text, data_source text,
    catalog text, rpc int DEFAULT 0, rpc_out int DEFAULT 0, modify_date timestamp DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS standin.linked_logins (server_id int, remote_name text, uses_self_credential int DEFAULT 0);
GRANT USAGE ON SCHEMA standin, dbo TO PUBLIC;
GRANT SELECT, INSERT, UPDATE, DELETE ON ALL TABLES IN SCHEMA standin TO PUBLIC;
GRANT USAGE ON ALL SEQUENCES IN SCHEMA standin TO PUBLIC;

DROP SCHEMA IF EXISTS sys CASCADE;
CREATE SCHEMA sys;
GRANT USAGE ON SCHEMA sys TO PUBLIC;

CREATE VIEW sys.types AS
SELECT name, system_type_id, user_type_id, (SELECT oid::int FROM pg_namespace WHERE nspname = 'sys') AS schema_id, NULL::int AS principal_id,
    max_length, precision, scale, CASE WHEN system_type_id IN (35, 99, 167, 175, 231, 239) THEN 'SQL_Latin1_General_CP1_CI_AS' END AS collation_name,
    1 AS is_nullable, 0 AS is_user_defined, 0 AS is_assembly_type, 0 AS default_object_id, 0 AS rule_object_id, 0 AS is_table_type
FROM (VALUES ('bit', 104, 104, 1, 1, 0), ('tinyint', 48, 48, 1, 3, 0), ('smallint', 52, 52, 2, 5, 0), ('int', 56, 56, 4, 10, 0), ('bigint', 127, 127, 8, 19, 0),
    ('decimal', 106, 106, 17, 38, 38), ('numeric', 108, 108, 17, 38, 38), ('money', 60, 60, 8, 19, 4), ('smallmoney', 122, 122, 4, 10, 4),
    ('float', 62, 62, 8, 53, 0), ('real', 59, 59, 4, 24, 0), ('date', 40, 40, 3, 10, 0), ('time', 41, 41, 5, 16, 7), ('datetime2', 42, 42, 8, 27, 7),
    ('datetimeoffset', 43, 43, 10, 34, 7), ('smalldatetime', 58, 58, 4, 16, 0), ('datetime', 61, 61, 8, 23, 3), ('char', 175, 175, 8000, 0, 0),
    ('varchar', 167, 167, 8000, 0, 0), ('text', 35, 35, 16, 0, 0), ('nchar', 239, 239, 8000, 0, 0), ('nvarchar', 231, 231, 8000, 0, 0),
    ('ntext', 99, 99, 16, 0, 0), ('binary', 173, 173, 8000, 0, 0), ('varbinary', 165, 165, 8000, 0, 0), ('image', 34, 34, 16, 0, 0),
    ('uniqueidentifier', 36, 36, 16, 0, 0), ('xml', 241, 241, -1, 0, 0), ('sql_variant', 98, 98, 8016, 0, 0), ('sysname', 231, 256, 256, 0, 0))
    AS t(name, system_type_id, user_type_id, max_length, precision, scale);

-- the T-SQL type of a column that the stand-in did not create, and its length, precision and scale as sys.columns gives them
CREATE FUNCTION sys.column_type(typid oid, typmod int, OUT type_name text, OUT max_length int, OUT "precision" int, OUT scale int) LANGUAGE sql IMMUTABLE AS $$
SELECT CASE typid WHEN 21 THEN 'smallint' WHEN 23 THEN 'int' WHEN 26 THEN 'int' WHEN 20 THEN 'bigint' WHEN 16 THEN 'bit' WHEN 1700 THEN 'decimal'
        WHEN 701 THEN 'float' WHEN 700 THEN 'real' WHEN 17 THEN 'varbinary' WHEN 2950 THEN 'uniqueidentifier' WHEN 1114 THEN 'datetime'
        WHEN 1184 THEN 'datetimeoffset' WHEN 1082 THEN 'date' WHEN 1083 THEN 'time' WHEN 142 THEN 'xml' ELSE 'nvarchar' END,
    CASE typid WHEN 21 THEN 2 WHEN 23 THEN 4 WHEN 26 THEN 4 WHEN 20 THEN 8 WHEN 16 THEN 1 WHEN 1700 THEN 17 WHEN 701 THEN 8 WHEN 700 THEN 4
        WHEN 2950 THEN 16 WHEN 1114 THEN 8 WHEN 1184 THEN 10 WHEN 1082 THEN 3 WHEN 1083 THEN 5 WHEN 17 THEN -1 WHEN 142 THEN -1
        ELSE CASE WHEN typmod > 4 THEN (typmod - 4) * 2 ELSE -1 END END,
    CASE typid WHEN 21 THEN 5 WHEN 23 THEN 10 WHEN 26 THEN 10 WHEN 20 THEN 19 WHEN 16 THEN 1 WHEN 701 THEN 53 WHEN 700 THEN 24 WHEN 1114 THEN 23
        WHEN 1700 THEN CASE WHEN typmod > 4 THEN ((typmod - 4) >> 16) & 65535 ELSE 38 END ELSE 0 END,
    CASE typid WHEN 1700 THEN CASE WHEN typmod > 4 THEN (typmod - 4) & 65535 ELSE 10 END WHEN 1114 THEN 3 ELSE 0 END
$$;

-- user relations: not PostgreSQL's own, nor the stand-in's
CREATE VIEW sys.user_relations AS
SELECT c.oid, c.relname, c.relkind, c.relnamespace, n.nspname
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'standin', 'sys', 'public') AND n.nspname NOT LIKE 'pg\_temp%' AND n.nspname NOT LIKE 'pg\_toast%';

CREATE VIEW sys.schemas AS
SELECT n.oid::int AS schema_id, n.nspname::text AS name, n.nspowner::int AS principal_id
FROM pg_namespace n
WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'standin', 'public') AND n.nspname NOT LIKE 'pg\_%';

CREATE VIEW sys.tables AS
SELECT r.oid::int AS object_id, r.relname::text AS name, r.relnamespace::int AS schema_id, NULL::int AS principal_id, 0 AS parent_object_id,
    'U '::char(2) AS type, 'USER_TABLE' AS type_desc,
    COALESCE(o.create_date, pg_postmaster_start_time()::timestamp) AS create_date, COALESCE(o.modify_date, o.create_date, pg_postmaster_start_time()::timestamp) AS modify_date,
    0 AS is_ms_shipped, 0 AS is_published, 0 AS is_schema_published
FROM sys.user_relations r LEFT JOIN standin.objects o ON o.object_id = r.oid
WHERE r.relkind IN ('r', 'p');

CREATE VIEW sys.modules AS
SELECT m.object_id, m.name, COALESCE(n.oid::int, 0) AS schema_id, m.type, m.definition, m.parent_object_id, m.pg_oid, m.base_object_name, m.create_date, m.modify_date
FROM standin.modules m LEFT JOIN pg_namespace n ON n.nspname = m.schema_name;

CREATE VIEW sys.default_constraints_base AS
SELECT COALESCE(m.name, 'DF__' || t.name || '__' || a.attname) AS name, ad.oid::int AS object_id, t.schema_id, t.object_id AS parent_object_id,
    ad.adnum::int AS parent_column_id, COALESCE(m.definition, '(' || pg_get_expr(ad.adbin, ad.adrelid) || ')') AS definition, t.create_date, t.modify_date
FROM pg_attrdef ad JOIN sys.tables t ON t.object_id = ad.adrelid::int
    JOIN pg_attribute a ON a.attrelid = ad.adrelid AND a.attnum = ad.adnum AND a.attgenerated = ''
    LEFT JOIN standin.defaults m ON m.object_id = ad.adrelid AND m.column_id = ad.adnum;

CREATE VIEW sys.objects AS
SELECT name, object_id, NULL::int AS principal_id, schema_id, parent_object_id, type::char(2) AS type,
    CASE rtrim(type) WHEN 'U' THEN 'USER_TABLE' WHEN 'V' THEN 'VIEW' WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'FN' THEN 'SQL_SCALAR_FUNCTION'
        WHEN 'IF' THEN 'SQL_INLINE_TABLE_VALUED_FUNCTION' WHEN 'TF' THEN 'SQL_TABLE_VALUED_FUNCTION' WHEN 'TR' THEN 'SQL_TRIGGER' WHEN 'SN' THEN 'SYNONYM'
        WHEN 'PK' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'UQ' THEN 'UNIQUE_CONSTRAINT' WHEN 'F' THEN 'FOREIGN_KEY_CONSTRAINT' WHEN 'C' THEN 'CHECK_CONSTRAINT'
        WHEN 'D' THEN 'DEFAULT_CONSTRAINT' END AS type_desc,
    create_date, modify_date, 0 AS is_ms_shipped, 0 AS is_published, 0 AS is_schema_published
FROM (
    SELECT name, object_id, schema_id, parent_object_id, type, create_date, modify_date FROM sys.tables
    UNION ALL SELECT name, object_id, schema_id, parent_object_id, type, create_date, modify_date FROM sys.modules
    UNION ALL SELECT c.conname::text, c.oid::int, c.connamespace::int, c.conrelid::int,
        CASE c.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END,
        t.create_date, t.modify_date
    FROM pg_constraint c JOIN sys.tables t ON t.object_id = c.conrelid::int WHERE c.contype IN ('p', 'u', 'f', 'c')
    UNION ALL SELECT d.name, d.object_id, d.schema_id, d.parent_object_id, 'D', d.create_date, d.modify_date FROM sys.default_constraints_base d
) o;

CREATE VIEW sys.views AS SELECT object_id, name, schema_id, parent_object_id, 'V '::char(2) AS type, create_date, modify_date, 0 AS is_ms_shipped FROM sys.modules WHERE rtrim(type) = 'V';
CREATE VIEW sys.procedures AS SELECT object_id, name, schema_id, parent_object_id, 'P '::char(2) AS type, create_date, modify_date, 0 AS is_ms_shipped FROM sys.modules WHERE rtrim(type) = 'P';
CREATE VIEW sys.sql_modules AS SELECT object_id, definition, 1 AS uses_ansi_nulls, 1 AS uses_quoted_identifier, 0 AS is_schema_bound FROM sys.modules WHERE rtrim(type) <> 'SN';
CREATE VIEW sys.assembly_modules AS SELECT NULL::int AS object_id, NULL::int AS assembly_id, NULL::text AS assembly_class, NULL::text AS assembly_method WHERE false;
CREATE VIEW sys.assemblies AS SELECT NULL::int AS assembly_id, NULL::text AS name WHERE false;
-- procedures and functions are kept as text, not compiled: their parameters are not known
CREATE VIEW sys.parameters AS SELECT NULL::int AS object_id, NULL::text AS name, NULL::int AS parameter_id, NULL::int AS system_type_id, NULL::int AS user_type_id,
    NULL::int AS max_length, NULL::int AS precision, NULL::int AS scale, NULL::int AS is_output WHERE false;
CREATE VIEW sys.synonyms AS SELECT object_id, name, schema_id, 'SN'::char(2) AS type, base_object_name, create_date, modify_date FROM sys.modules WHERE rtrim(type) = 'SN';
CREATE VIEW sys.triggers AS SELECT object_id, name, parent_object_id AS parent_id, CASE WHEN parent_object_id = 0 THEN 0 ELSE 1 END AS parent_class,
    'TR'::char(2) AS type, create_date, modify_date, 0 AS is_ms_shipped, 0 AS is_disabled, 0 AS is_instead_of_trigger FROM sys.modules WHERE rtrim(type) = 'TR';

CREATE VIEW sys.columns AS
SELECT COALESCE(m.object_id, r.oid::int) AS object_id, a.attname::text AS name, a.attnum::int AS column_id,
    t.system_type_id, t.user_type_id,
    COALESCE(d.max_length, ct.max_length) AS max_length, COALESCE(d.precision, ct.precision) AS precision, COALESCE(d.scale, ct.scale) AS scale,
    CASE WHEN a.attnotnull THEN 0 ELSE 1 END AS is_nullable, CASE WHEN a.attidentity <> '' THEN 1 ELSE 0 END AS is_identity,
    CASE WHEN a.attgenerated <> '' THEN 1 ELSE 0 END AS is_computed, 0 AS is_rowguidcol, 0 AS is_filestream, 0 AS is_sparse,
    CASE WHEN t.collation_name IS NOT NULL THEN 'SQL_Latin1_General_CP1_CI_AS' END AS collation_name, 0 AS default_object_id, 0 AS rule_object_id
FROM sys.user_relations r
    JOIN pg_attribute a ON a.attrelid = r.oid AND a.attnum > 0 AND NOT a.attisdropped
    LEFT JOIN standin.modules m ON m.pg_oid = r.oid
    LEFT JOIN standin.columns d ON d.object_id = r.oid AND d.column_id = a.attnum
    CROSS JOIN LATERAL sys.column_type(a.atttypid, a.atttypmod) ct
    JOIN sys.types t ON t.name = COALESCE(d.type_name, ct.type_name)
WHERE r.relkind IN ('r', 'p', 'v');

CREATE VIEW sys.computed_columns AS
SELECT a.attrelid::int AS object_id, a.attname::text AS name, a.attnum::int AS column_id,
    COALESCE(d.definition, '(' || pg_get_expr(ad.adbin, ad.adrelid) || ')') AS definition, 1 AS is_persisted, 1 AS is_computed
FROM pg_attribute a JOIN sys.tables t ON t.object_id = a.attrelid::int
    JOIN pg_attrdef ad ON ad.adrelid = a.attrelid AND ad.adnum = a.attnum
    LEFT JOIN standin.columns d ON d.object_id = a.attrelid AND d.column_id = a.attnum
WHERE a.attgenerated <> '' AND NOT a.attisdropped;

CREATE VIEW sys.identity_columns AS
SELECT a.attrelid::int AS object_id, a.attname::text AS name, a.attnum::int AS column_id, s.seqstart AS seed_value, s.seqincrement AS increment_value,
    (SELECT last_value FROM pg_sequences ps WHERE format('%I.%I', ps.schemaname, ps.sequencename)::regclass = s.seqrelid) AS last_value
FROM pg_attribute a JOIN sys.user_relations r ON r.oid = a.attrelid
    JOIN pg_sequence s ON s.seqrelid = pg_get_serial_sequence(format('%I.%I', r.nspname, r.relname), a.attname)::regclass
WHERE a.attidentity <> '' AND NOT a.attisdropped;

CREATE VIEW sys.default_constraints AS
SELECT name, object_id, NULL::int AS principal_id, schema_id, parent_object_id, 'D '::char(2) AS type, 'DEFAULT_CONSTRAINT' AS type_desc,
    create_date, modify_date, 0 AS is_ms_shipped, parent_column_id, definition, 0 AS is_system_named
FROM sys.default_constraints_base;

CREATE VIEW sys.check_constraints AS
SELECT c.conname::text AS name, c.oid::int AS object_id, NULL::int AS principal_id, c.connamespace::int AS schema_id, c.conrelid::int AS parent_object_id,
    'C '::char(2) AS type, 'CHECK_CONSTRAINT' AS type_desc, t.create_date, t.modify_date, 0 AS is_ms_shipped,
    COALESCE(m.is_disabled, 0) AS is_disabled, CASE WHEN c.convalidated AND COALESCE(m.is_disabled, 0) = 0 THEN 0 ELSE 1 END AS is_not_trusted,
    CASE WHEN array_length(c.conkey, 1) = 1 THEN c.conkey[1]::int ELSE 0 END AS parent_column_id,
    COALESCE(m.definition, pg_get_constraintdef(c.oid)) AS definition, 0 AS is_system_named
FROM pg_constraint c JOIN sys.tables t ON t.object_id = c.conrelid::int LEFT JOIN standin.constraints m ON m.oid = c.oid
WHERE c.contype = 'c';

CREATE VIEW sys.key_constraints AS
SELECT c.conname::text AS name, c.oid::int AS object_id, c.connamespace::int AS schema_id, c.conrelid::int AS parent_object_id,
    CASE c.contype WHEN 'p' THEN 'PK' ELSE 'UQ' END::char(2) AS type, c.conindid::int AS unique_index_id, 0 AS is_system_named
FROM pg_constraint c JOIN sys.tables t ON t.object_id = c.conrelid::int WHERE c.contype IN ('p', 'u');

CREATE VIEW sys.foreign_keys AS
SELECT c.conname::text AS name, c.oid::int AS object_id, NULL::int AS principal_id, c.connamespace::int AS schema_id, c.conrelid::int AS parent_object_id,
    'F '::char(2) AS type, 'FOREIGN_KEY_CONSTRAINT' AS type_desc, t.create_date, t.modify_date, 0 AS is_ms_shipped,
    c.confrelid::int AS referenced_object_id, c.conindid::int AS key_index_id, COALESCE(m.is_disabled, 0) AS is_disabled,
    CASE WHEN c.convalidated AND COALESCE(m.is_disabled, 0) = 0 THEN 0 ELSE 1 END AS is_not_trusted, 0 AS is_not_for_replication,
    CASE c.confdeltype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 0 END AS delete_referential_action,
    CASE c.confupdtype WHEN 'c' THEN 1 WHEN 'n' THEN 2 WHEN 'd' THEN 3 ELSE 0 END AS update_referential_action, 0 AS is_system_named
FROM pg_constraint c JOIN sys.tables t ON t.object_id = c.conrelid::int LEFT JOIN standin.constraints m ON m.oid = c.oid
WHERE c.contype = 'f';

CREATE VIEW sys.foreign_key_columns AS
SELECT c.oid::int AS constraint_object_id, k.n::int AS constraint_column_id, c.conrelid::int AS parent_object_id, k.parent::int AS parent_column_id,
    c.confrelid::int AS referenced_object_id, k.referenced::int AS referenced_column_id
FROM pg_constraint c CROSS JOIN LATERAL unnest(c.conkey, c.confkey) WITH ORDINALITY AS k(parent, referenced, n)
WHERE c.contype = 'f';

CREATE VIEW sys.indexes AS
SELECT x.indrelid::int AS object_id, i.relname::text AS name, x.indexrelid::int AS index_id, CASE WHEN x.indisclustered THEN 1 ELSE 2 END AS type,
    CASE WHEN x.indisclustered THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END AS type_desc, CASE WHEN x.indisunique THEN 1 ELSE 0 END AS is_unique,
    1 AS data_space_id, 0 AS ignore_dup_key, CASE WHEN x.indisprimary THEN 1 ELSE 0 END AS is_primary_key,
    CASE WHEN EXISTS (SELECT FROM pg_constraint c WHERE c.contype = 'u' AND c.conindid = x.indexrelid) THEN 1 ELSE 0 END AS is_unique_constraint,
    0 AS fill_factor, 0 AS is_padded, 0 AS is_disabled, 0 AS is_hypothetical, 1 AS allow_row_locks, 1 AS allow_page_locks,
    CASE WHEN x.indpred IS NOT NULL THEN 1 ELSE 0 END AS has_filter,
    CASE WHEN x.indpred IS NOT NULL THEN COALESCE(m.filter, '(' || pg_get_expr(x.indpred, x.indrelid) || ')') END AS filter_definition
FROM pg_index x JOIN pg_class i ON i.oid = x.indexrelid JOIN sys.tables t ON t.object_id = x.indrelid::int LEFT JOIN standin.indexes m ON m.oid = x.indexrelid;

CREATE VIEW sys.index_columns AS
SELECT x.indrelid::int AS object_id, x.indexrelid::int AS index_id, k.n::int AS index_column_id, k.attnum::int AS column_id,
    CASE WHEN k.n <= x.indnkeyatts THEN k.n::int ELSE 0 END AS key_ordinal, 0 AS partition_ordinal,
    CASE WHEN k.n <= x.indnkeyatts AND (x.indoption[k.n - 1] & 1) = 1 THEN 1 ELSE 0 END AS is_descending_key,
    CASE WHEN k.n > x.indnkeyatts THEN 1 ELSE 0 END AS is_included_column
FROM pg_index x JOIN sys.tables t ON t.object_id = x.indrelid::int CROSS JOIN LATERAL unnest(x.indkey::int2[]) WITH ORDINALITY AS k(attnum, n);

CREATE VIEW sys.databases AS
SELECT d.datname::text AS name, d.oid::int AS database_id, NULL::int AS source_database_id, pg_postmaster_start_time()::timestamp AS create_date,
    150 AS compatibility_level, 'SQL_Latin1_General_CP1_CI_AS' AS collation_name, 0 AS user_access, 0 AS is_read_only, 0 AS state, 'ONLINE' AS state_desc
FROM pg_database d WHERE NOT d.datistemplate AND d.datname <> 'postgres';

CREATE VIEW sys.servers AS
SELECT server_id, name, product, provider, data_source, NULL::text AS location, NULL::text AS provider_string, catalog, 1 AS is_linked,
    rpc AS is_remote_login_enabled, rpc_out AS is_rpc_out_enabled, 1 AS is_data_access_enabled, modify_date
FROM standin.servers;

CREATE VIEW sys.linked_logins AS SELECT server_id, 0 AS local_principal_id, uses_self_credential, remote_name, localtimestamp AS modify_date FROM standin.linked_logins;

-- server roles are the NOLOGIN roles of these names; a login is Windows (U) when its comment says so
CREATE VIEW sys.server_principals AS
SELECT r.rolname::text AS name, r.oid::int AS principal_id,
    CASE WHEN NOT r.rolcanlogin THEN 'R' WHEN shobj_description(r.oid, 'pg_authid') LIKE '%type=U%' THEN 'U' ELSE 'S' END::char(1) AS type,
    CASE WHEN NOT r.rolcanlogin THEN 'SERVER_ROLE' WHEN shobj_description(r.oid, 'pg_authid') LIKE '%type=U%' THEN 'WINDOWS_LOGIN' ELSE 'SQL_LOGIN' END AS type_desc,
    0 AS is_disabled, substring(shobj_description(r.oid, 'pg_authid') FROM 'default_database=([^;]*)') AS default_database_name
FROM pg_roles r
WHERE r.rolname NOT LIKE 'pg\_%' AND (r.rolcanlogin OR r.rolname IN ('sysadmin', 'serveradmin', 'securityadmin', 'processadmin', 'setupadmin', 'bulkadmin', 'diskadmin', 'dbcreator'));

CREATE VIEW sys.server_role_members AS
SELECT m.roleid::int AS role_principal_id, m.member::int AS member_principal_id
FROM pg_auth_members m JOIN sys.server_principals p ON p.principal_id = m.roleid::int AND p.type = 'R';

-- OBJECT_ID: an object of the database by its (schema-qualified, bracketed or not) name; the schema defaults to dbo
CREATE FUNCTION sys.object_id(object_name text, object_type text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
WITH parts AS (SELECT regexp_split_to_array(regexp_replace(object_name, '[\[\]"]', '', 'g'), '\.') AS p)
SELECT o.object_id FROM parts, sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id
WHERE lower(o.name) = lower(p[array_upper(p, 1)]) AND lower(s.name) = lower(COALESCE(NULLIF(p[array_upper(p, 1) - 1], ''), 'dbo'))
    AND (object_type IS NULL OR rtrim(o.type) = rtrim(object_type))
LIMIT 1
$$;

CREATE FUNCTION sys.schema_name(id int DEFAULT NULL) RETURNS text LANGUAGE sql STABLE AS $$
SELECT CASE WHEN id IS NULL THEN 'dbo' ELSE (SELECT name FROM sys.schemas WHERE schema_id = id) END
$$;

CREATE FUNCTION sys.schema_id(name text DEFAULT 'dbo') RETURNS int LANGUAGE sql STABLE AS $$
SELECT schema_id FROM sys.schemas s WHERE lower(s.name) = lower(name)
$$;

GRANT SELECT ON ALL TABLES IN SCHEMA sys TO PUBLIC;

-- flag columns are bit to clients
INSERT INTO standin.columns (object_id, column_id, type_name)
SELECT c.oid, a.attnum, 'bit'
FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum > 0
WHERE n.nspname = 'sys' AND c.relkind = 'v' AND (a.attname LIKE 'is\_%' OR a.attname LIKE 'has\_%' OR a.attname LIKE 'uses\_%' OR a.attname LIKE 'allow\_%')
ON CONFLICT DO NOTHING;
