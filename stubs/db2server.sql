-- The stand-in DB2 server's catalog and routines, loaded into the database
-- db2test by stubs/db2server.sh. The catalog views and routines are added to
-- this file over time. Plain SQL; loading it again starts the stand-in's own
-- schemas afresh.

DROP SCHEMA IF EXISTS sysibm, sysibmadm, syscat, sysproc, db2eas CASCADE;
CREATE SCHEMA sysibm;
CREATE SCHEMA sysibmadm;
CREATE SCHEMA syscat;
CREATE SCHEMA sysproc;
CREATE SCHEMA db2eas;

-- DB2's one-row dummy table: SELECT ... FROM SYSIBM.SYSDUMMY1
CREATE OR REPLACE VIEW sysibm.sysdummy1 AS
    SELECT CAST('Y' AS char(1)) AS ibmreqd;

-- the server's product and version, as the connection test reads them
CREATE VIEW sysibmadm.env_inst_info AS
    SELECT CAST('DB2 stand-in on PostgreSQL ' || current_setting('server_version') AS varchar(128)) AS service_level;

-- ==== catalog: SYSCAT and SYSIBM views over PostgreSQL's catalog ====

-- Stands in for DB2 LUW's catalog views (SYSCAT, and the SYSIBM ones CatalogQueryBuilder reads) over
-- PostgreSQL's own catalog: an object outside PostgreSQL's own schemas shows up as soon as it exists.
-- Names as DB2 holds them: an ordinary (lower-case) name upper-cased, any other as it is.
-- A routine's SPECIFICNAME is its name.
CREATE FUNCTION sysibm.db2name(text) RETURNS text LANGUAGE sql IMMUTABLE
    RETURN CASE WHEN $1 = lower($1) THEN upper($1) ELSE $1 END;

-- DB2's name of a data type: the built-in ones as SYSIBM names them, any other by its own name
CREATE FUNCTION sysibm.db2type(oid) RETURNS text LANGUAGE sql STABLE
    RETURN (SELECT CASE t.typname WHEN 'int2' THEN 'SMALLINT' WHEN 'int4' THEN 'INTEGER' WHEN 'int8' THEN 'BIGINT'
        WHEN 'float4' THEN 'REAL' WHEN 'float8' THEN 'DOUBLE' WHEN 'numeric' THEN 'DECIMAL' WHEN 'bpchar' THEN 'CHARACTER'
        WHEN 'text' THEN 'LONG VARCHAR' WHEN 'bytea' THEN 'BLOB' ELSE sysibm.db2name(t.typname) END
        FROM pg_type t WHERE t.oid = $1);

-- the schema of a type: SYSIBM for PostgreSQL's own
CREATE FUNCTION sysibm.db2typeschema(oid) RETURNS text LANGUAGE sql STABLE
    RETURN (SELECT CASE WHEN n.nspname = 'pg_catalog' THEN 'SYSIBM' ELSE sysibm.db2name(n.nspname) END
        FROM pg_type t JOIN pg_namespace n ON n.oid = t.typnamespace WHERE t.oid = $1);

CREATE VIEW syscat.schemata AS
    SELECT sysibm.db2name(n.nspname) AS schemaname, upper(pg_get_userbyid(n.nspowner)) AS owner,
        upper(pg_get_userbyid(n.nspowner)) AS definer, CAST(NULL AS timestamp) AS create_time,
        obj_description(n.oid, 'pg_namespace') AS remarks
    FROM pg_namespace n WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

CREATE VIEW syscat.tables AS
    SELECT sysibm.db2name(n.nspname) AS tabschema, sysibm.db2name(c.relname) AS tabname,
        CASE WHEN c.relkind IN ('v', 'm') THEN 'V' ELSE 'T' END AS type,
        CASE WHEN c.relkind IN ('r', 'p') THEN upper(coalesce(ts.spcname, 'pg_default')) END AS tbspace,
        (SELECT count(*) FROM pg_attribute a WHERE a.attrelid = c.oid AND a.attnum > 0 AND NOT a.attisdropped) AS colcount,
        obj_description(c.oid, 'pg_class') AS remarks
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace LEFT JOIN pg_tablespace ts ON ts.oid = c.reltablespace
    WHERE c.relkind IN ('r', 'p', 'v', 'm') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

CREATE VIEW syscat.views AS
    SELECT sysibm.db2name(n.nspname) AS viewschema, sysibm.db2name(c.relname) AS viewname, 'N' AS viewcheck,
        sysibm.db2name(n.nspname) AS qualifier, pg_get_viewdef(c.oid) AS text
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE c.relkind IN ('v', 'm') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

CREATE VIEW syscat.columns AS
    SELECT sysibm.db2name(n.nspname) AS tabschema, sysibm.db2name(c.relname) AS tabname, a.attnum - 1 AS colno,
        sysibm.db2name(a.attname) AS colname, sysibm.db2typeschema(a.atttypid) AS typeschema, sysibm.db2type(a.atttypid) AS typename,
        CASE WHEN a.attlen > 0 THEN a.attlen WHEN a.atttypmod < 4 THEN 0
            WHEN a.atttypid = 'numeric'::regtype THEN (a.atttypmod - 4) >> 16 ELSE a.atttypmod - 4 END AS length,
        CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod >= 4 THEN (a.atttypmod - 4) & 65535 ELSE 0 END AS scale,
        CASE WHEN t.typcategory = 'S' THEN 1208 ELSE 0 END AS codepage,
        CASE WHEN a.attnotnull THEN 'N' ELSE 'Y' END AS nulls,
        (SELECT k.n FROM pg_index i, unnest(i.indkey) WITH ORDINALITY AS k(attnum, n)
            WHERE i.indrelid = c.oid AND i.indisprimary AND k.attnum = a.attnum) AS keyseq,
        CASE WHEN a.attidentity <> '' THEN 'Y' ELSE 'N' END AS identity, col_description(c.oid, a.attnum) AS remarks
    FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace
        JOIN pg_type t ON t.oid = a.atttypid
    WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'p', 'v', 'm')
        AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

-- user-defined types (PostgreSQL's domains) and the type each is based on
CREATE VIEW syscat.datatypes AS
    SELECT sysibm.db2typeschema(t.oid) AS typeschema, sysibm.db2type(t.oid) AS typename, sysibm.db2type(t.typbasetype) AS sourcename
    FROM pg_type t JOIN pg_namespace n ON n.oid = t.typnamespace
    WHERE t.typtype = 'd' AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

CREATE VIEW syscat.triggers AS
    SELECT sysibm.db2name(n.nspname) AS trigschema, sysibm.db2name(g.tgname) AS trigname,
        upper(pg_get_userbyid(c.relowner)) AS definer, sysibm.db2name(n.nspname) AS tabschema, sysibm.db2name(c.relname) AS tabname,
        CASE WHEN g.tgtype & 2 <> 0 THEN 'B' WHEN g.tgtype & 64 <> 0 THEN 'I' ELSE 'A' END AS trigtime,
        CASE WHEN g.tgtype & 4 <> 0 THEN 'I' WHEN g.tgtype & 8 <> 0 THEN 'D' ELSE 'U' END AS trigevent,
        CASE WHEN g.tgtype & 1 <> 0 THEN 'R' ELSE 'S' END AS granularity,
        pg_get_triggerdef(g.oid) AS text, obj_description(g.oid, 'pg_trigger') AS remarks
    FROM pg_trigger g JOIN pg_class c ON c.oid = g.tgrelid JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE NOT g.tgisinternal AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

CREATE VIEW syscat.indexes AS
    SELECT sysibm.db2name(n.nspname) AS indschema, sysibm.db2name(x.relname) AS indname,
        sysibm.db2name(n.nspname) AS tabschema, sysibm.db2name(c.relname) AS tabname,
        (SELECT string_agg('+' || sysibm.db2name(a.attname), '' ORDER BY k.n) FROM unnest(i.indkey) WITH ORDINALITY AS k(attnum, n)
            JOIN pg_attribute a ON a.attrelid = c.oid AND a.attnum = k.attnum) AS colnames,
        CASE WHEN i.indisprimary THEN 'P' WHEN i.indisunique THEN 'U' ELSE 'D' END AS uniquerule,
        'REG' AS indextype, CAST(NULL AS varchar(128)) AS iename, obj_description(x.oid, 'pg_class') AS remarks
    FROM pg_index i JOIN pg_class x ON x.oid = i.indexrelid JOIN pg_class c ON c.oid = i.indrelid
        JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

-- procedures ('P', PostgreSQL's prokind 'p') and functions ('F', prokind 'f') with their source
CREATE VIEW syscat.routines AS
    SELECT sysibm.db2name(n.nspname) AS routineschema, sysibm.db2name(p.proname) AS routinename,
        sysibm.db2name(p.proname) AS specificname, upper(p.prokind) AS routinetype, upper(pg_get_userbyid(p.proowner)) AS definer,
        CASE WHEN l.lanname IN ('sql', 'plpgsql') THEN 'SQL' ELSE upper(l.lanname) END AS language,
        CASE WHEN l.lanname IN ('sql', 'plpgsql') THEN 'Q' ELSE 'E' END AS origin,
        CASE WHEN p.proretset THEN 'T' ELSE 'S' END AS functiontype,
        coalesce(cardinality(array_remove(p.proargmodes, 't')), p.pronargs) AS parm_count,
        coalesce(cardinality(array_positions(p.proargmodes, 't')), 1) AS result_cols,
        CASE p.provolatile WHEN 'v' THEN 'M' ELSE 'R' END AS sql_data_access,
        CASE WHEN p.proisstrict THEN 'N' ELSE 'Y' END AS nullcall, 'N' AS fenced, 'SQL' AS parameter_style,
        CAST(NULL AS varchar(384)) AS class, CAST(NULL AS varchar(128)) AS jar_id, 'S' AS program_type, 0 AS result_sets,
        pg_get_functiondef(p.oid) AS text, obj_description(p.oid, 'pg_proc') AS remarks
    FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace JOIN pg_language l ON l.oid = p.prolang
    WHERE p.prokind IN ('p', 'f') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

-- their parameters: ROWTYPE 'P' in, 'O' out, 'B' both, 'C' a column of a table function's result
CREATE VIEW syscat.routineparms AS
    SELECT sysibm.db2name(n.nspname) AS routineschema, sysibm.db2name(p.proname) AS routinename,
        sysibm.db2name(p.proname) AS specificname, upper(p.prokind) AS routinetype, sysibm.db2name(nullif(a.name, '')) AS parmname,
        CAST(a.ordinal AS smallint) AS ordinal,
        CASE a.mode WHEN 'o' THEN 'O' WHEN 'b' THEN 'B' WHEN 't' THEN 'C' ELSE 'P' END AS rowtype,
        sysibm.db2typeschema(a.type) AS typeschema, sysibm.db2type(a.type) AS typename,
        greatest(t.typlen, 0) AS length, 0 AS scale, CASE WHEN t.typcategory = 'S' THEN 1208 ELSE 0 END AS codepage
    FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace,
        unnest(coalesce(p.proallargtypes, p.proargtypes::oid[]), p.proargmodes, p.proargnames) WITH ORDINALITY AS a(type, mode, name, ordinal)
        JOIN pg_type t ON t.oid = a.type
    WHERE p.prokind IN ('p', 'f') AND n.nspname NOT LIKE 'pg\_%' AND n.nspname <> 'information_schema';

CREATE VIEW syscat.procedures AS
    SELECT routineschema AS procschema, routinename AS procname, specificname, definer, parm_count, fenced, language, class,
        jar_id, parameter_style AS parm_style, sql_data_access AS contains_sql, program_type, result_sets, remarks
    FROM syscat.routines WHERE routinetype = 'P';

-- DB2 V7's name of the same
CREATE VIEW sysibm.sysprocedures AS SELECT * FROM syscat.procedures;

CREATE VIEW syscat.procparms AS
    SELECT routineschema AS procschema, routinename AS procname, specificname, ordinal, parmname, typeschema, typename,
        length, scale, CASE rowtype WHEN 'O' THEN 'OUT' WHEN 'B' THEN 'INOUT' ELSE 'IN' END AS parm_mode,
        'N' AS as_locator, 'Y' AS nulls, codepage, 0 AS dbcs_codepage
    FROM syscat.routineparms WHERE routinetype = 'P';

CREATE VIEW syscat.functions AS
    SELECT routineschema AS funcschema, routinename AS funcname, specificname, definer, origin, functiontype AS type, fenced,
        nullcall, sql_data_access AS contains_sql, language, class, jar_id, parameter_style AS parm_style, result_cols,
        'N' AS method, remarks
    FROM syscat.routines WHERE routinetype = 'F';

CREATE VIEW syscat.funcparms AS
    SELECT routineschema AS funcschema, routinename AS funcname, specificname, ordinal, parmname, rowtype, typeschema,
        typename, length, scale, 'N' AS as_locator, codepage
    FROM syscat.routineparms WHERE routinetype = 'F';

-- what a routine depends on ('T' a table, 'V' a view: PostgreSQL records it for a routine with an SQL-standard body)
CREATE VIEW sysibm.sysdependencies AS
    SELECT sysibm.db2name(n.nspname) AS dschema, sysibm.db2name(p.proname) AS dname,
        CASE WHEN c.relkind IN ('v', 'm') THEN 'V' ELSE 'T' END AS btype,
        sysibm.db2name(cn.nspname) AS bschema, sysibm.db2name(c.relname) AS bname
    FROM pg_depend d JOIN pg_proc p ON d.classid = 'pg_proc'::regclass AND p.oid = d.objid
        JOIN pg_namespace n ON n.oid = p.pronamespace
        JOIN pg_class c ON d.refclassid = 'pg_class'::regclass AND c.oid = d.refobjid JOIN pg_namespace cn ON cn.oid = c.relnamespace;

-- PostgreSQL's tablespaces (directories: DB2's system-managed 'S') and its one buffer pool
CREATE VIEW syscat.tablespaces AS
    SELECT upper(s.spcname) AS tbspace, 'S' AS tbspacetype, 'A' AS datatype, CAST(NULL AS integer) AS extentsize,
        CAST(NULL AS integer) AS prefetchsize, CAST(NULL AS double precision) AS overhead,
        CAST(NULL AS double precision) AS transferrate, CAST(NULL AS varchar(128)) AS ngname, 1 AS bufferpoolid,
        shobj_description(s.oid, 'pg_tablespace') AS remarks, s.oid AS tbspaceid,
        CAST(current_setting('block_size') AS integer) AS pagesize
    FROM pg_tablespace s;

CREATE VIEW syscat.bufferpools AS
    SELECT 1 AS bufferpoolid, 'IBMDEFAULTBP' AS bpname, CAST(current_setting('block_size') AS integer) AS pagesize;

-- ==== script routines: assembly install, z/OS build utility ====

-- Stands in for DB2's SYSPROC.DNET_INSTALLASSEMBLY, the routine Db2Connector.InstallAssembly calls
-- to put a .NET assembly on the server: it keeps the assembly's bytes under its directory and name
-- (a second install of the same name replaces the first) and answers the external file name it
-- holds, 0, and the MD5 of the bytes it holds as the result token.
CREATE TABLE sysproc.dnet_assemblies (
    dirname      varchar(1024) NOT NULL,
    assemblyname varchar(1024) NOT NULL,
    assemblyguid varchar(1024),
    assemblybin  bytea NOT NULL,
    PRIMARY KEY (dirname, assemblyname));

CREATE PROCEDURE sysproc.dnet_installassembly(indirname varchar, inassemblyname varchar,
    inassemblyguid varchar, inassemblybin bytea, OUT outassemblyexternal varchar,
    OUT outresultcode integer, OUT outresulttoken varchar)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO sysproc.dnet_assemblies
        VALUES (coalesce(indirname, ''), inassemblyname, inassemblyguid, inassemblybin)
        ON CONFLICT (dirname, assemblyname)
        DO UPDATE SET assemblyguid = EXCLUDED.assemblyguid, assemblybin = EXCLUDED.assemblybin;
    SELECT concat_ws('/', nullif(dirname, ''), assemblyname), 0, md5(assemblybin)
        INTO outassemblyexternal, outresultcode, outresulttoken
        FROM sysproc.dnet_assemblies
        WHERE dirname = coalesce(indirname, '') AND assemblyname = inassemblyname;
END $$;

-- Stands in for DB2's InstallCLRAssembly, which a script's installAssembly option calls (unqualified,
-- so it lives on the default path) with the client's assembly path and the target directory: it
-- records the assembly's file name under the target directory, from where it was sent.
CREATE TABLE sysproc.clr_assemblies (
    targetdirectory varchar(1024) NOT NULL,
    assemblyfile    varchar(1024) NOT NULL,
    sourceassembly  varchar(1024) NOT NULL,
    PRIMARY KEY (targetdirectory, assemblyfile));

DROP PROCEDURE IF EXISTS public.installclrassembly(varchar, varchar);
CREATE PROCEDURE public.installclrassembly(insource varchar, intarget varchar)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO sysproc.clr_assemblies
        VALUES (coalesce(intarget, ''), regexp_replace(insource, '^.*[/\\]', ''), insource)
        ON CONFLICT (targetdirectory, assemblyfile) DO UPDATE SET sourceassembly = EXCLUDED.sourceassembly;
END $$;

-- Stands in for DB2 for z/OS's SQL procedure build utility SYSPROC.DSNTPSMP, which
-- Db2Connector.BuildProcedureCall calls for a script's CREATE/DROP PROCEDURE on a z/OS connection.
-- QUERYLEVEL answers the utility's level (sysproc.dsntpsmp_level). BUILD, BUILD_DEBUG, REBUILD and
-- DESTROY are logged with all they were sent in sysproc.dsntpsmp_log; they answer 8 when a BUILD
-- finds the procedure built already or a REBUILD or DESTROY finds it not built, else 0. A row in
-- sysproc.dsntpsmp_returncodes for the procedure makes the utility answer that code instead, as a
-- build with warnings or errors would (a build or drop counts as done when it answered 0 or 4).
CREATE TABLE sysproc.dsntpsmp_level (level varchar(225) NOT NULL);
INSERT INTO sysproc.dsntpsmp_level VALUES ('1.15');

CREATE TABLE sysproc.dsntpsmp_returncodes (
    procname   varchar(128) PRIMARY KEY,
    returncode varchar(225) NOT NULL);

CREATE TABLE sysproc.dsntpsmp_log (
    seq serial PRIMARY KEY, function varchar(20), procname varchar(128), source text,
    bindoptions varchar(1024), compileoptions varchar(225), precompileoptions varchar(225),
    prelinkoptions varchar(225), linkoptions varchar(225), runtimeoptions text,
    sourcedataset varchar(80), buildowner varchar(128), buildutility varchar(128),
    returncode varchar(225));

CREATE PROCEDURE sysproc.dsntpsmp(func varchar, procname varchar, source varchar,
    bindoptions varchar, compileoptions varchar, precompileoptions varchar, prelinkoptions varchar,
    linkoptions varchar, runtimeoptions varchar, sourcedataset varchar, buildowner varchar,
    buildutility varchar, OUT returncode varchar)
LANGUAGE plpgsql AS $$
DECLARE
    built boolean;
BEGIN
    IF upper(func) = 'QUERYLEVEL' THEN
        SELECT l.level INTO returncode FROM sysproc.dsntpsmp_level l;
        RETURN;
    END IF;
    IF upper(func) NOT IN ('BUILD', 'BUILD_DEBUG', 'REBUILD', 'DESTROY') THEN
        RAISE EXCEPTION 'DSNTPSMP: unknown function %', func USING ERRCODE = '22023';
    END IF;
    SELECT coalesce((SELECT g.function <> 'DESTROY' FROM sysproc.dsntpsmp_log g
                     WHERE upper(g.procname) = upper(dsntpsmp.procname) AND g.returncode IN ('0', '4')
                     ORDER BY g.seq DESC LIMIT 1), false) INTO built;
    SELECT r.returncode INTO returncode FROM sysproc.dsntpsmp_returncodes r
        WHERE upper(r.procname) = upper(dsntpsmp.procname);
    IF returncode IS NULL THEN
        returncode := CASE WHEN (upper(func) IN ('BUILD', 'BUILD_DEBUG') AND built)
                             OR (upper(func) IN ('REBUILD', 'DESTROY') AND NOT built) THEN '8' ELSE '0' END;
    END IF;
    INSERT INTO sysproc.dsntpsmp_log (function, procname, source, bindoptions, compileoptions,
        precompileoptions, prelinkoptions, linkoptions, runtimeoptions, sourcedataset, buildowner,
        buildutility, returncode)
        VALUES (upper(func), procname, source, bindoptions, compileoptions, precompileoptions,
        prelinkoptions, linkoptions, runtimeoptions, sourcedataset, buildowner, buildutility, returncode);
END $$;

-- Stands in for DB2's SYSPROC.PSMD_SET_COMPILEMODE, which a script calls around a CREATE PROCEDURE
-- when its options ask for debugging (1 before, 0 after): it keeps the session's compile mode.
CREATE TABLE sysproc.psmd_compilemode (
    backend     integer PRIMARY KEY,
    compilemode integer NOT NULL);

CREATE PROCEDURE sysproc.psmd_set_compilemode(mode integer)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO sysproc.psmd_compilemode VALUES (pg_backend_pid(), mode)
        ON CONFLICT (backend) DO UPDATE SET compilemode = EXCLUDED.compilemode;
END $$;

-- ==== routine and debugger session procedures ====

-- the debugger sessions the PSMD_* stand-ins keep: which connection (backend) joined which
-- session, with the client information it carried; cleared_at is set when the session ends
CREATE TABLE sysproc.psmd_sessions (
    sessionid          double precision NOT NULL,
    backend_pid        integer NOT NULL,
    application_name   varchar(256),
    client_workstation varchar(256),
    set_at             timestamp NOT NULL DEFAULT clock_timestamp(),
    cleared_at         timestamp
);

-- Stands in for DB2's SYSPROC.PSMD_SET_SESSION (SQL procedure debugger): joins this
-- connection to the debugger session SESSIONID; RESULT 0 when done, 1 when it had joined already.
CREATE PROCEDURE sysproc.psmd_set_session(sessionid double precision, OUT result integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM sysproc.psmd_sessions s WHERE s.sessionid = psmd_set_session.sessionid
               AND s.backend_pid = pg_backend_pid() AND s.cleared_at IS NULL) THEN
        result := 1;
        RETURN;
    END IF;
    INSERT INTO sysproc.psmd_sessions (sessionid, backend_pid, application_name, client_workstation)
    VALUES (psmd_set_session.sessionid, pg_backend_pid(), current_setting('application_name'),
            current_setting('db2.client_workstation', true));
    result := 0;
END $$;

-- Stands in for DB2's SYSPROC.PSMD_CLEAR_SESSION (SQL procedure debugger): ends this
-- connection's part in the debugger session SESSIONID; RESULT 0 when done, 1 when it was not in it.
CREATE PROCEDURE sysproc.psmd_clear_session(sessionid double precision, OUT result integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE sysproc.psmd_sessions s SET cleared_at = clock_timestamp()
     WHERE s.sessionid = psmd_clear_session.sessionid AND s.backend_pid = pg_backend_pid()
       AND s.cleared_at IS NULL;
    result := CASE WHEN FOUND THEN 0 ELSE 1 END;
END $$;

-- ==== web-service procedures ====

-- Stands in for the registry of DB2's embedded application server: the DADX groups (one a database, with
-- the server, port and database user its services run as) and the web services deployed in them.
CREATE TABLE db2eas.dadxgroups (groupname text PRIMARY KEY, server text, port integer, userid text, password text);
CREATE TABLE db2eas.dadxservices (groupname text REFERENCES db2eas.dadxgroups, filename text, content text,
    webuser text, PRIMARY KEY (groupname, filename));

-- Stands in for db2eas.createdadxwebservice: deploys the DADX file in the group of its database and answers
-- its URL; a file the group holds already is not deployed again (-601).
CREATE PROCEDURE db2eas.createdadxwebservice(p_file text, p_content text, p_db text, p_uid text, p_pwd text,
    p_server text, p_port integer, p_wuid text, p_wpwd text, OUT url text, OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM db2eas.dadxservices WHERE groupname = p_db AND filename = p_file) THEN
        outrc := -601; outmsg := format('Web service %s is deployed in group %s already', p_file, p_db);
        RETURN;
    END IF;
    INSERT INTO db2eas.dadxgroups VALUES (p_db, p_server, p_port, p_uid, p_pwd) ON CONFLICT (groupname)
        DO UPDATE SET server = p_server, port = p_port, userid = p_uid, password = p_pwd;
    INSERT INTO db2eas.dadxservices VALUES (p_db, p_file, p_content, p_wuid);
    url := 'http://' || p_server || ':' || p_port || '/' || p_db || '/' || p_file;
    outrc := 0; outmsg := format('Web service %s deployed in group %s', p_file, p_db) || coalesce(' by ' || p_wuid, '');
END $$;

-- the same call without the web user and password
CREATE PROCEDURE db2eas.createdadxwebservice(p_file text, p_content text, p_db text, p_uid text, p_pwd text,
    p_server text, p_port integer, OUT url text, OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    CALL db2eas.createdadxwebservice(p_file, p_content, p_db, p_uid, p_pwd, p_server, p_port, NULL, NULL, url, outmsg, outrc);
END $$;

-- Stands in for db2eas.replacedadxwebservice: replaces a deployed service's DADX file and answers its URL.
CREATE PROCEDURE db2eas.replacedadxwebservice(p_group text, p_file text, p_content text, p_wuid text, p_wpwd text,
    OUT url text, OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE db2eas.dadxservices SET content = p_content, webuser = p_wuid WHERE groupname = p_group AND filename = p_file;
    IF NOT FOUND THEN
        outrc := -204; outmsg := format('Web service %s is not deployed in group %s', p_file, p_group);
        RETURN;
    END IF;
    SELECT 'http://' || server || ':' || port || '/' || groupname || '/' || p_file INTO url
        FROM db2eas.dadxgroups WHERE groupname = p_group;
    outrc := 0; outmsg := format('Web service %s redeployed in group %s', p_file, p_group) || coalesce(' by ' || p_wuid, '');
END $$;

CREATE PROCEDURE db2eas.replacedadxwebservice(p_group text, p_file text, p_content text,
    OUT url text, OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    CALL db2eas.replacedadxwebservice(p_group, p_file, p_content, NULL, NULL, url, outmsg, outrc);
END $$;

-- Stands in for db2eas.removedadxwebservice: undeploys a service.
CREATE PROCEDURE db2eas.removedadxwebservice(p_group text, p_file text, p_wuid text, p_wpwd text,
    OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM db2eas.dadxservices WHERE groupname = p_group AND filename = p_file;
    IF NOT FOUND THEN
        outrc := -204; outmsg := format('Web service %s is not deployed in group %s', p_file, p_group);
        RETURN;
    END IF;
    outrc := 0; outmsg := format('Web service %s removed from group %s', p_file, p_group) || coalesce(' by ' || p_wuid, '');
END $$;

CREATE PROCEDURE db2eas.removedadxwebservice(p_group text, p_file text, OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    CALL db2eas.removedadxwebservice(p_group, p_file, NULL, NULL, outmsg, outrc);
END $$;

-- Stands in for db2eas.updatepassword: sets the database password a group's services connect with.
CREATE PROCEDURE db2eas.updatepassword(p_group text, p_password text, p_wuid text, p_wpwd text,
    OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE db2eas.dadxgroups SET password = p_password WHERE groupname = p_group;
    IF NOT FOUND THEN
        outrc := -204; outmsg := format('Group %s does not exist', p_group);
        RETURN;
    END IF;
    outrc := 0; outmsg := format('Password of group %s updated', p_group) || coalesce(' by ' || p_wuid, '');
END $$;

CREATE PROCEDURE db2eas.updatepassword(p_group text, p_password text, OUT outmsg text, OUT outrc integer)
LANGUAGE plpgsql AS $$
BEGIN
    CALL db2eas.updatepassword(p_group, p_password, NULL, NULL, outmsg, outrc);
END $$;
