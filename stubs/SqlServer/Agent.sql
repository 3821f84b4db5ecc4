-- Stand-in for SQL Server: SQL Server Agent's tables and procedures in msdb (schema dbo), for the job scripts GoodSql sends.
-- The procedures keep the jobs, steps and schedules; sp_start_job and sp_stop_job are the stand-in's Agent.cs, which runs the steps.
-- A login's sid is its role's oid here (SUSER_SNAME reads it back); flags and dates are ints as in SQL Server (yyyymmdd, hhmmss).
CREATE TABLE IF NOT EXISTS dbo.sysjobs (job_id uuid PRIMARY KEY DEFAULT gen_random_uuid(), name text NOT NULL UNIQUE, enabled int DEFAULT 1,
    description text, owner_sid int, date_created timestamp DEFAULT localtimestamp, date_modified timestamp DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS dbo.sysjobsteps (job_id uuid, step_id int, step_name text NOT NULL, subsystem text DEFAULT 'TSQL', command text,
    database_name text, on_success_action int DEFAULT 1, on_success_step_id int DEFAULT 0, on_fail_action int DEFAULT 2, on_fail_step_id int DEFAULT 0,
    PRIMARY KEY (job_id, step_id));
CREATE TABLE IF NOT EXISTS dbo.sysschedules (schedule_id serial PRIMARY KEY, name text, enabled int DEFAULT 1, freq_type int, freq_interval int,
    freq_subday_type int, freq_subday_interval int, freq_relative_interval int, freq_recurrence_factor int, active_start_date int, active_end_date int,
    active_start_time int, active_end_time int, date_created timestamp DEFAULT localtimestamp);
CREATE TABLE IF NOT EXISTS dbo.sysjobschedules (schedule_id int, job_id uuid, next_run_date int DEFAULT 0, next_run_time int DEFAULT 0);
CREATE TABLE IF NOT EXISTS dbo.sysjobactivity (session_id int, job_id uuid, run_requested_date timestamp, start_execution_date timestamp,
    last_executed_step_id int, last_executed_step_date timestamp, stop_execution_date timestamp);
CREATE TABLE IF NOT EXISTS dbo.sysjobhistory (instance_id serial PRIMARY KEY, job_id uuid, step_id int, step_name text, sql_message_id int DEFAULT 0,
    sql_severity int DEFAULT 0, message text, run_status int, run_date int, run_time int, run_duration int, retries_attempted int DEFAULT 0, server text);

-- the job named by its id or its name
CREATE OR REPLACE FUNCTION dbo.job_of(job_id uuid, job_name text) RETURNS uuid LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE found uuid;
BEGIN
    SELECT j.job_id INTO found FROM dbo.sysjobs j WHERE j.job_id = job_id OR lower(j.name) = lower(job_name);
    IF found IS NULL THEN
        RAISE EXCEPTION 'The specified @job_% (''%'') does not exist.', CASE WHEN job_id IS NULL THEN 'name' ELSE 'id' END, COALESCE(job_id::text, job_name);
    END IF;
    RETURN found;
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_add_job(job_name text, enabled int DEFAULT 1, description text DEFAULT NULL, owner_login_name text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF EXISTS (SELECT FROM dbo.sysjobs j WHERE lower(j.name) = lower(job_name)) THEN
        RAISE EXCEPTION 'The specified @job_name (''%'') already exists.', job_name;
    END IF;
    INSERT INTO dbo.sysjobs (name, enabled, description, owner_sid)
    VALUES (job_name, enabled, description, (SELECT oid::int FROM pg_roles WHERE rolname = COALESCE(owner_login_name, session_user)));
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_add_jobserver(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, server_name text DEFAULT NULL) RETURNS void LANGUAGE sql AS $$
SELECT dbo.job_of(job_id, job_name);
$$;

CREATE OR REPLACE FUNCTION dbo.sp_update_job(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, new_name text DEFAULT NULL, enabled int DEFAULT NULL,
    description text DEFAULT NULL, owner_login_name text DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE dbo.sysjobs j SET name = COALESCE(new_name, j.name), enabled = COALESCE(enabled, j.enabled), description = COALESCE(description, j.description),
        owner_sid = COALESCE((SELECT oid::int FROM pg_roles WHERE rolname = owner_login_name), j.owner_sid), date_modified = localtimestamp
    WHERE j.job_id = dbo.job_of(job_id, job_name);
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_delete_job(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE id uuid := dbo.job_of(job_id, job_name);
BEGIN
    DELETE FROM dbo.sysjobsteps s WHERE s.job_id = id;
    DELETE FROM dbo.sysschedules s WHERE s.schedule_id IN (SELECT js.schedule_id FROM dbo.sysjobschedules js WHERE js.job_id = id);
    DELETE FROM dbo.sysjobschedules s WHERE s.job_id = id;
    DELETE FROM dbo.sysjobhistory h WHERE h.job_id = id;
    DELETE FROM dbo.sysjobactivity a WHERE a.job_id = id;
    DELETE FROM dbo.sysjobs j WHERE j.job_id = id;
END $$;

-- a step added at a taken step_id moves that step and the ones after it down
CREATE OR REPLACE FUNCTION dbo.sp_add_jobstep(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, step_id int DEFAULT NULL, step_name text DEFAULT NULL,
    subsystem text DEFAULT 'TSQL', command text DEFAULT NULL, on_success_action int DEFAULT 1, on_fail_action int DEFAULT 2, database_name text DEFAULT NULL,
    on_success_step_id int DEFAULT 0, on_fail_step_id int DEFAULT 0) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE id uuid := dbo.job_of(job_id, job_name);
BEGIN
    step_id := COALESCE(step_id, (SELECT COALESCE(max(s.step_id), 0) + 1 FROM dbo.sysjobsteps s WHERE s.job_id = id));
    UPDATE dbo.sysjobsteps s SET step_id = -(s.step_id + 1) WHERE s.job_id = id AND s.step_id >= step_id;
    UPDATE dbo.sysjobsteps s SET step_id = -s.step_id WHERE s.job_id = id AND s.step_id < 0;
    INSERT INTO dbo.sysjobsteps VALUES (id, step_id, step_name, upper(subsystem), command, database_name, on_success_action, COALESCE(on_success_step_id, 0),
        on_fail_action, COALESCE(on_fail_step_id, 0));
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_update_jobstep(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, step_id int DEFAULT NULL, step_name text DEFAULT NULL,
    subsystem text DEFAULT NULL, command text DEFAULT NULL, on_success_action int DEFAULT NULL, on_fail_action int DEFAULT NULL, database_name text DEFAULT NULL,
    on_success_step_id int DEFAULT NULL, on_fail_step_id int DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE dbo.sysjobsteps s SET step_name = COALESCE(step_name, s.step_name), subsystem = COALESCE(upper(subsystem), s.subsystem),
        command = COALESCE(command, s.command), database_name = COALESCE(database_name, s.database_name),
        on_success_action = COALESCE(on_success_action, s.on_success_action), on_fail_action = COALESCE(on_fail_action, s.on_fail_action),
        on_success_step_id = COALESCE(on_success_step_id, s.on_success_step_id), on_fail_step_id = COALESCE(on_fail_step_id, s.on_fail_step_id)
    WHERE s.job_id = dbo.job_of(job_id, job_name) AND s.step_id = step_id;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'The specified @step_id (''%'') does not exist.', step_id;
    END IF;
END $$;

-- the steps after a deleted one move up
CREATE OR REPLACE FUNCTION dbo.sp_delete_jobstep(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, step_id int DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE id uuid := dbo.job_of(job_id, job_name);
BEGIN
    DELETE FROM dbo.sysjobsteps s WHERE s.job_id = id AND s.step_id = step_id;
    UPDATE dbo.sysjobsteps s SET step_id = -(s.step_id - 1) WHERE s.job_id = id AND s.step_id > step_id;
    UPDATE dbo.sysjobsteps s SET step_id = -s.step_id WHERE s.job_id = id AND s.step_id < 0;
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_add_jobschedule(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, name text DEFAULT NULL, enabled int DEFAULT 1,
    freq_type int DEFAULT 1, freq_interval int DEFAULT 0, freq_subday_type int DEFAULT 0, freq_subday_interval int DEFAULT 0, freq_relative_interval int DEFAULT 0,
    freq_recurrence_factor int DEFAULT 0, active_start_date int DEFAULT NULL, active_end_date int DEFAULT 99991231, active_start_time int DEFAULT 0,
    active_end_time int DEFAULT 235959) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE id uuid := dbo.job_of(job_id, job_name);
DECLARE schedule int;
BEGIN
    INSERT INTO dbo.sysschedules (name, enabled, freq_type, freq_interval, freq_subday_type, freq_subday_interval, freq_relative_interval, freq_recurrence_factor,
        active_start_date, active_end_date, active_start_time, active_end_time)
    VALUES (name, enabled, freq_type, freq_interval, freq_subday_type, freq_subday_interval, freq_relative_interval, freq_recurrence_factor,
        COALESCE(active_start_date, to_char(localtimestamp, 'YYYYMMDD')::int), active_end_date, active_start_time, active_end_time)
    RETURNING schedule_id INTO schedule;
    INSERT INTO dbo.sysjobschedules (schedule_id, job_id) VALUES (schedule, id);
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_update_schedule(schedule_id int DEFAULT NULL, name text DEFAULT NULL, new_name text DEFAULT NULL, enabled int DEFAULT NULL,
    freq_type int DEFAULT NULL, freq_interval int DEFAULT NULL, freq_subday_type int DEFAULT NULL, freq_subday_interval int DEFAULT NULL,
    freq_relative_interval int DEFAULT NULL, freq_recurrence_factor int DEFAULT NULL, active_start_date int DEFAULT NULL, active_end_date int DEFAULT NULL,
    active_start_time int DEFAULT NULL, active_end_time int DEFAULT NULL) RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE dbo.sysschedules s SET name = COALESCE(new_name, s.name), enabled = COALESCE(enabled, s.enabled), freq_type = COALESCE(freq_type, s.freq_type),
        freq_interval = COALESCE(freq_interval, s.freq_interval), freq_subday_type = COALESCE(freq_subday_type, s.freq_subday_type),
        freq_subday_interval = COALESCE(freq_subday_interval, s.freq_subday_interval), freq_relative_interval = COALESCE(freq_relative_interval, s.freq_relative_interval),
        freq_recurrence_factor = COALESCE(freq_recurrence_factor, s.freq_recurrence_factor), active_start_date = COALESCE(active_start_date, s.active_start_date),
        active_end_date = COALESCE(active_end_date, s.active_end_date), active_start_time = COALESCE(active_start_time, s.active_start_time),
        active_end_time = COALESCE(active_end_time, s.active_end_time)
    WHERE s.schedule_id = schedule_id OR (schedule_id IS NULL AND s.name = name);
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_detach_schedule(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, schedule_id int DEFAULT NULL, delete_unused_schedule int DEFAULT 0)
RETURNS void LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM dbo.sysjobschedules s WHERE s.job_id = dbo.job_of(job_id, job_name) AND s.schedule_id = schedule_id;
    IF delete_unused_schedule = 1 AND NOT EXISTS (SELECT FROM dbo.sysjobschedules s WHERE s.schedule_id = schedule_id) THEN
        DELETE FROM dbo.sysschedules s WHERE s.schedule_id = schedule_id;
    END IF;
END $$;

CREATE OR REPLACE FUNCTION dbo.sp_help_jobschedule(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL) RETURNS TABLE (schedule_id int, schedule_name text,
    enabled int, freq_type int, freq_interval int, freq_subday_type int, freq_subday_interval int, freq_relative_interval int, freq_recurrence_factor int,
    active_start_date int, active_end_date int, active_start_time int, active_end_time int, date_created timestamp, next_run_date int, next_run_time int)
LANGUAGE sql AS $$
SELECT s.schedule_id, s.name, s.enabled, s.freq_type, s.freq_interval, s.freq_subday_type, s.freq_subday_interval, s.freq_relative_interval, s.freq_recurrence_factor,
    s.active_start_date, s.active_end_date, s.active_start_time, s.active_end_time, s.date_created, js.next_run_date, js.next_run_time
FROM dbo.sysjobschedules js JOIN dbo.sysschedules s ON s.schedule_id = js.schedule_id
WHERE js.job_id = dbo.job_of($1, $2) ORDER BY s.schedule_id;
$$;

CREATE OR REPLACE FUNCTION dbo.sp_help_jobhistory(job_id uuid DEFAULT NULL, job_name text DEFAULT NULL, mode text DEFAULT 'SUMMARY') RETURNS TABLE (instance_id int,
    job_name text, step_id int, step_name text, sql_message_id int, sql_severity int, message text, run_status int, run_date int, run_time int,
    run_duration int, retries_attempted int, server text)
LANGUAGE sql AS $$
SELECT h.instance_id, j.name, h.step_id, h.step_name, h.sql_message_id, h.sql_severity, h.message, h.run_status, h.run_date, h.run_time,
    h.run_duration, h.retries_attempted, h.server
FROM dbo.sysjobhistory h JOIN dbo.sysjobs j ON j.job_id = h.job_id
WHERE ($1 IS NULL AND $2 IS NULL) OR h.job_id = dbo.job_of($1, $2) ORDER BY h.instance_id DESC;
$$;

GRANT SELECT, INSERT, UPDATE, DELETE ON ALL TABLES IN SCHEMA dbo TO PUBLIC;
GRANT USAGE ON ALL SEQUENCES IN SCHEMA dbo TO PUBLIC;
