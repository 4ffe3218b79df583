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
