// Stand-in for SQL Server Agent: msdb's sp_start_job and sp_stop_job (the other job procedures are Agent.sql's).
// A started job runs at once in the background, as the login that started it: its T-SQL steps, each in its database, from the step given,
// on through each step's on-success or on-fail action; each step's outcome and the job's go into msdb's sysjobhistory. Schedules are kept, not run.
using System.Collections.Concurrent;
using Npgsql;

namespace SqlServerStandIn;

partial class Executor
{
    /// <summary> The running jobs by their id: stopping one cancels its step. </summary>
    private static readonly ConcurrentDictionary<Guid, CancellationTokenSource> RunningJobs = new();

    private record JobStep(int Id, string Name, string Command, string Database, int OnSuccessAction, int OnSuccessStep, int OnFailAction, int OnFailStep);

    private async Task<(Guid Id, string Name)> JobAsync(Dictionary<string, object> args)
    {
        var id = (Guid)await ScalarAsync($"SELECT dbo.job_of({L(Given(args, "job_id", 1))}, {L(Given(args, "job_name", 0))})");
        return (id, (string)await ScalarAsync($"SELECT name FROM dbo.sysjobs WHERE job_id = '{id}'"));
    }

    /// <summary> The argument, or null where it is not given. </summary>
    private static string Given(Dictionary<string, object> args, string name, int position) => Arg(args, name, position) is { Length: > 0 } value ? value : null;

    private async Task StartJobAsync(Dictionary<string, object> args)
    {
        var (id, name) = await JobAsync(args);
        var steps = new List<JobStep>();
        // Each step's command is run as T-SQL here whatever the step's subsystem, whereas SQL
        // Server Agent also runs other step types such as CmdExec and PowerShell.
        await using (var command = Command($"SELECT step_id, step_name, command, database_name, on_success_action, on_success_step_id, on_fail_action, on_fail_step_id FROM dbo.sysjobsteps WHERE job_id = '{id}' ORDER BY step_id"))
        await using (var reader = await command.ExecuteReaderAsync(_cancel))
            while (await reader.ReadAsync(_cancel))
                steps.Add(new JobStep(reader.GetInt32(0), reader.GetString(1), reader.IsDBNull(2) ? "" : reader.GetString(2), reader.IsDBNull(3) ? null : reader.GetString(3),
                    reader.GetInt32(4), reader.GetInt32(5), reader.GetInt32(6), reader.GetInt32(7)));
        var stepName = Given(args, "step_name", 4);
        var first = stepName == null ? steps.FirstOrDefault() : steps.FirstOrDefault(s => string.Equals(s.Name, stepName, StringComparison.OrdinalIgnoreCase))
            ?? throw new SqlError(14262, $"The specified @step_name ('{stepName}') does not exist.");
        if (first == null)
            throw new SqlError(14424, $"The job '{name}' has no steps.");
        var stop = new CancellationTokenSource();
        if (!RunningJobs.TryAdd(id, stop))
            throw new SqlError(22022, $"SQLServerAgent Error: Request to run job {name} (from User {session.User}) refused because the job is already running.");
        await ExecuteAsync($"INSERT INTO dbo.sysjobactivity (session_id, job_id, run_requested_date, start_execution_date) VALUES ({Spid}, '{id}', localtimestamp, localtimestamp)");
        _reply.Message(false, 0, 1, 0, $"Job '{name}' started successfully.", Session.ServerName, 1);
        var (user, password, spid) = (session.User, session.Password, Spid);
        _ = Task.Run(async () =>
        {
            try
            {
                await RunJobAsync(id, steps, first, user, password, spid, stop.Token);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"job {name}: {e.Message}");
            }
            finally
            {
                RunningJobs.TryRemove(id, out _);
            }
        });
    }

    private async Task StopJobAsync(Dictionary<string, object> args)
    {
        var (id, name) = await JobAsync(args);
        if (!RunningJobs.TryGetValue(id, out var stop))
            throw new SqlError(22022, $"SQLServerAgent Error: Request to stop job {name} (from User {session.User}) refused because the job is not currently running.");
        stop.Cancel();
        _reply.Message(false, 0, 1, 0, $"Job '{name}' stopped successfully.", Session.ServerName, 1);
    }

    /// <summary> Runs the steps from the first given, then records the job's outcome (run_status 1 succeeded, 0 failed, 3 cancelled). </summary>
    private static async Task RunJobAsync(Guid id, List<JobStep> steps, JobStep step, string user, string password, int spid, CancellationToken stop)
    {
        using var agent = new Session(user, password, spid);
        agent.Connection = await agent.OpenAsync("msdb");
        var started = DateTime.Now;
        var status = 1;
        JobStep last = null;
        while (step != null)
        {
            last = step;
            var stepStarted = DateTime.Now;
            string message;
            using (var run = new Session(user, password, spid))
            {
                try
                {
                    run.Connection = await run.OpenAsync(step.Database ?? "master");
                    var executor = new Executor(run);
                    await executor.ExecuteBatchAsync(step.Command, new TokenWriter(), stop);
                    status = executor.Failure == null ? 1 : 0;
                    message = $"Executed as user: {user}. " + (executor.Failure == null ? "The step succeeded."
                        : $"{executor.Failure.Message} [SQLSTATE 42000] (Error {executor.Failure.Number}).  The step failed.");
                }
                catch (Exception e) when (stop.IsCancellationRequested || e is PostgresException)
                {
                    status = stop.IsCancellationRequested ? 3 : 0;
                    message = stop.IsCancellationRequested ? "The step was cancelled (stopped) as the result of a stop job request." : e.Message + "  The step failed.";
                }
            }
            await HistoryAsync(agent.Connection, id, step.Id, step.Name, status, message, stepStarted);
            if (status == 3)
                break;
            // The next step is chosen at once after a failure: retry attempts set for a step,
            // which SQL Server Agent makes before taking the on-fail action, are not made here.
            var (action, next) = status == 1 ? (step.OnSuccessAction, step.OnSuccessStep) : (step.OnFailAction, step.OnFailStep);
            step = action switch
            {
                3 => steps.FirstOrDefault(s => s.Id > step.Id),
                4 => steps.FirstOrDefault(s => s.Id == next),
                _ => null,
            };
            if (action == 1 || action == 2)
                status = action == 1 ? 1 : 0;
        }
        var outcome = status switch { 1 => "succeeded", 3 => "was stopped prior to completion", _ => "failed" };
        await HistoryAsync(agent.Connection, id, 0, "(Job outcome)", status,
            $"The job {outcome}.  The Job was invoked by User {user}.  The last step to run was step {last.Id} ({last.Name}).", started);
        await using var done = new NpgsqlCommand($"UPDATE dbo.sysjobactivity SET stop_execution_date = localtimestamp, last_executed_step_id = {last.Id} WHERE job_id = '{id}' AND stop_execution_date IS NULL", agent.Connection);
        await done.ExecuteNonQueryAsync();
    }

    private static async Task HistoryAsync(NpgsqlConnection msdb, Guid id, int stepId, string stepName, int status, string message, DateTime started)
    {
        var duration = DateTime.Now - started;
        await using var command = new NpgsqlCommand("INSERT INTO dbo.sysjobhistory (job_id, step_id, step_name, message, run_status, run_date, run_time, run_duration, server) "
            + $"VALUES ('{id}', {stepId}, {L(stepName)}, {L(message)}, {status}, {started:yyyyMMdd}, {started:HHmmss}, {(int)duration.TotalHours * 10000 + duration.Minutes * 100 + duration.Seconds}, {L(Session.ServerName)})", msdb);
        await command.ExecuteNonQueryAsync();
    }
}
