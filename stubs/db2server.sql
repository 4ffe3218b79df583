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

-- ==== catalog: SYSCAT and SYSIBM views over PostgreSQL's catalog (jobs 2 to 6) ====

-- ==== script routines: assembly install, z/OS build utility (jobs 1, 20 to 22) ====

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

-- ==== routine and debugger session procedures (jobs 8 and 9) ====

-- ==== web-service procedures (jobs 10 to 13) ====
