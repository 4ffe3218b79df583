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

-- ==== routine and debugger session procedures (jobs 8 and 9) ====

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

-- ==== web-service procedures (jobs 10 to 13) ====
