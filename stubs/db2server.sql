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

-- ==== web-service procedures (jobs 10 to 13) ====
