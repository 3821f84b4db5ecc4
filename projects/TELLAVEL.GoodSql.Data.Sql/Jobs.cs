/*
 * Builds T-SQL scripts that create, update, start, stop and drop SQL Server Agent jobs through
 * msdb stored procedures, and reads jobs, steps, schedules and run history back from msdb. The
 * script builders share a context object whose CodeWriter writes into its StringBuilder; each
 * private helper appends one segment, and the public method returns the accumulated text. A save
 * script compares an original job with an edited one. Step names that would collide first get a
 * "_Temp" suffix, then job, step and schedule changes are emitted, and the suffixes are removed at
 * the end. The Agent control methods locate the Agent Windows service from the server name the
 * connection reports.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data;
using System.Collections.Generic;

using TELLAVEL.Databases.Interfaces;
using TELLAVEL.Databases.Objects.Expression;
using TELLAVEL.Databases.Objects;
using MisaZo.Interfaces;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Types;
using MisaZo.Helpers;
using MisaZo.Types.Expression;
// alias
using Job = TELLAVEL.GoodSql.Objects.Job;
using Step = TELLAVEL.GoodSql.Objects.Job.Step;
using Schedule = TELLAVEL.GoodSql.Objects.Job.Schedule;
using Database = TELLAVEL.Databases.Objects.Database;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public class Jobs : Base, TELLAVEL.GoodSql.Data.Interfaces.IJobs
    {
        /// <summary>
        /// Hex digit class (a-f, A-F, 0-9), the building block of the GUID-shaped pattern below.
        /// </summary>
        static readonly string _guidCharacter = RegexHelper.Characters("a-f", "A-F", "0-9");
        /// <summary>
        /// Matches either an 8-4-4-4-12 group of hex digits or the text "syspolicy_purge_history".
        /// GetJobs uses it to set a job's System flag from its name.
        /// </summary>
        static readonly Regex _rgxIsSystem = new Regex(RegexHelper.OR(RegexHelper.Repeat(_guidCharacter, 8) + RegexHelper.Text("-") + RegexHelper.Repeat(_guidCharacter, 4) + RegexHelper.Text("-") + RegexHelper.Repeat(_guidCharacter, 4) + RegexHelper.Text("-") + RegexHelper.Repeat(_guidCharacter, 4) + RegexHelper.Text("-") + RegexHelper.Repeat(_guidCharacter, 12), RegexHelper.Text("syspolicy_purge_history")));

        /// <summary>
        /// Base script context. CodeWriter is constructed over sb, so output written through
        /// CodeWriter and text appended to sb directly both end up in the string the public methods
        /// return.
        /// </summary>
        private class JContext
        {
            public readonly CodeWriter CodeWriter;
            public readonly StringBuilder sb = new StringBuilder();

            public JContext()
            {
                CodeWriter = new CodeWriter(sb);
            }
        }
        /// <summary>
        /// Context for a create script: the job being scripted and the options that choose whether
        /// statements reference the job by Id or by Name.
        /// </summary>
        private class JCContext : JContext
        {
            public Job job;
            public JobCompareOptions options;
            public JCContext() { }
        }
        /// <summary>
        /// Context for a save script. DeletedSteps collects removed steps during the comparison so
        /// that their deletes can be emitted afterwards, in reverse order.
        /// </summary>
        private class JSContext : JContext
        {
            public Job original;
            public Job edited;
            public JobCompareOptions Options;
            public readonly List<Step> DeletedSteps = new List<Step>();

            public JSContext()  { }
        }

        #region GetJobCreateScript*

        private void GetJobCreateScript_Job(JCContext context)
        {
            context.CodeWriter.AppendRaw(@"EXEC msdb.dbo.sp_add_job @job_name = '" + context.job.Name.Replace("'", "''") + @"';
");

            // In Id mode every later statement refers to the job by job.Id. The UPDATE therefore
            // writes that id onto the row sp_add_job just created, so those references find it.
            if (context.options.JobReferenceMode == JobReferenceMode.Id)
            {
                context.CodeWriter.AppendRaw(@"	UPDATE msdb.dbo.sysjobs SET job_id = '" + context.job.Id.ToString() + @"' WHERE name = '" + context.job.Name.Replace("'", "''") + @"';
");
            }

            context.CodeWriter.AppendRaw(@"EXEC msdb.dbo.sp_add_jobserver ");
            GetJobScript_JobReference(context, context.job, context.options.JobReferenceMode);
            context.CodeWriter.AppendRaw(@", @server_name = @@SERVERNAME;
");
        }

        /// <summary>
        /// Each step's Job back-reference is set before scripting because GetJobScript_StepCreate
        /// takes the job reference parameter from step.Job.
        /// </summary>
        private void GetJobCreateScript_Steps(JCContext context)
        {
            foreach (var step in context.job.Steps)
            {
                step.Job = context.job;
                GetJobScript_StepCreate(context, step, context.options.JobReferenceMode);
            }
        }

        /// <summary>
        /// Same reason as for steps: GetJobScript_ScheduleCreate reads schedule.Job to build the
        /// job reference.
        /// </summary>
        private void GetJobCreateScript_Schedules(JCContext context)
        {
            foreach (var schedule in context.job.Schedules)
            {
                schedule.Job = context.job;
                GetJobScript_ScheduleCreate(context, schedule, context.options.JobReferenceMode);
            }
        }

        #endregion

        /// <summary>
        /// Resolves the Agent service controller. It asks the server for
        /// SERVERPROPERTY('servername') and uses the part after the backslash as the instance name.
        /// For example, HOST\SQL2019 gives "SQL Server Agent (SQL2019)". When that part is empty,
        /// MSSQLSERVER is used instead.
        /// </summary>
        private ServiceController GetAgentServiceController(ConnectionString connectionString)
        {
            string instanceName = default;
            ExecuteReader(connectionString, "SELECT SERVERPROPERTY('servername')", (reader) =>
            {
                reader.Read();
                instanceName = reader.GetString(0);
            });

            // A server given as "." or as this machine's name is mapped to
            // Environment.MachineName; any other value is passed to ServiceController as it
            // stands.
            var server = (connectionString.Server == "." || connectionString.Server.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase)) ? Environment.MachineName : connectionString.Server;
            var serviceName = "SQL Server Agent (" + (instanceName.SubstringAfter("\\").NullIf("") ?? "MSSQLSERVER") + ")";

            return new ServiceController(serviceName, server);
        }

        #region GetJobScript_Step*

        /// <summary>
        /// Builds one sp_add_jobstep call from the step's fields. The jump target ids are added
        /// only when the matching action is JumpToStep, because OnSuccessStep and OnFailStep are
        /// dereferenced for their Id. A separator line follows each call.
        /// </summary>
        private void GetJobScript_StepCreate(JContext context, Job.Step step, JobReferenceMode jobReferenceMode)
        {
            var parameters = new List<AliasedItem>()
            {
                GetJobScript_JobReference(step.Job, jobReferenceMode),
                new AliasedItem(new Literal<object>(step.Id), "step_id"),
                new AliasedItem(new Literal<object>(step.Name), "step_name"),
                new AliasedItem(new Literal<object>(step.SubSystem.ToString()), "subsystem"),
                new AliasedItem(new Literal<object>(step.Text), "command"),
                new AliasedItem(new Literal<object>(step.OnSuccessAction), "on_success_action"),
                new AliasedItem(new Literal<object>(step.OnFailAction), "on_fail_action"),
                new AliasedItem(new Literal<object>(step.Database.Name), "database_name"),
            };

            if (step.OnSuccessAction == Step.ActionType.JumpToStep)
            {
                parameters.Add(new AliasedItem(new Literal<object>(step.OnSuccessStep.Id), "on_success_step_id"));
            }
            if (step.OnFailAction == Step.ActionType.JumpToStep)
            {
                parameters.Add(new AliasedItem(new Literal<object>(step.OnFailStep.Id), "on_fail_step_id"));
            }


            context.CodeWriter.Execute(new StoredProc("sp_add_jobstep", new Schema("dbo", (Database)"msdb")), parameters);
            context.CodeWriter.AppendRaw("\r\n---------------------------------------------\r\n\r\n\r\n");
        }

        private void GetJobScript_JobReference(JContext context, Job job, JobReferenceMode mode)
        {
            switch (mode)
            {
                case JobReferenceMode.Id:
                    context.CodeWriter.AppendRaw(new FormattedString("@job_id = '{0}'", job.Id).ToString());
                    break;
                case JobReferenceMode.Name:
                    context.CodeWriter.AppendRaw(new FormattedString("@job_name = '{0}'", job.Name.Replace("'", "''")));
                    break;
            }
        }

        /// <summary>
        /// Same reference as GetJobScript_JobReference above, but returned as a parameter for
        /// CodeWriter.Execute. An unknown mode throws instead of being skipped.
        /// </summary>
        private AliasedItem GetJobScript_JobReference(Job job, JobReferenceMode mode)
        {
            switch (mode)
            {
                case JobReferenceMode.Id:
                    return new AliasedItem(new Literal<object>(job.Id), "job_id");
                case JobReferenceMode.Name:
                    return new AliasedItem(new Literal<object>(job.Name), "job_name");
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Renumbers steps 1..n in list order, so a step's Id always equals its position plus one.
        /// For example, ids 4, 7, 9 become 1, 2, 3. The save script pairs steps by this position.
        /// Jump targets hold step objects, so their ids follow the renumbering.
        /// </summary>
        private void GetJobScript_FixStepIds(Job job)
        {
            int i = 1;
            foreach (var step in job.Steps)
            {
                step.Id = i;
                i++;
            }
        }

        #endregion

        #region GetJobSaveScript*

        /// <summary>
        /// From here on context.edited is the Job produced by this constructor, and the renumbering
        /// and temporary renames that follow are applied to that instance.
        /// </summary>
        private void GetJobSaveScript_DuplicateAndRelinkSteps(JSContext context)
        {
            context.edited = new Job(context.edited);
        }

        /// <summary>
        /// For each position present in both lists, a renamed step whose new name is already used
        /// by some original step gets "_Temp" appended. The later sp_update_jobstep then does not
        /// ask for a name another step still holds. For example, swapping [A, B] to [B, A] yields
        /// B_Temp and A_Temp, and the last pass restores both.
        /// </summary>
        private void GetJobSaveScript_CheckEditedStepNamesConflicts(JSContext context)
        {
            for (int i = 0; i < context.edited.Steps.Count; i++)
            {
                var editedStep = context.edited.Steps[i];

                if (i < context.original.Steps.Count)
                {
                    var originalStep = context.original.Steps[i];

                    if (originalStep.Name != editedStep.Name)
                    { 
                        //same index name changed... might cause renames conflict, so the first one is renames
                        if (context.original.Steps.Any(os => os.Name == editedStep.Name))
                        {
                            //it's a rename
                            editedStep.Name += "_Temp";
                        }
                    }
                }
                else
                {
                    // Positions past the end of the original list are new steps, so they have no
                    // old name to collide with.
                    break;
                }
            }
        }

        /// <summary>
        /// Collects only the job properties that changed and emits sp_update_job only when at least
        /// one did. The reference uses original because, in Name mode, the job still has its old
        /// name when this statement runs.
        /// </summary>
        private void GetJobSaveScript_Job(JSContext context)
        {
            var sb_seg = new StringBuilder();
            if (context.original.Name != context.edited.Name)
            {
                sb_seg.AppendFormat(@", @new_name = '{0}'", context.edited.Name.Replace("'", "''"));
            }
            if (context.original.Enabled != context.edited.Enabled)
            {
                sb_seg.AppendFormat(@", @enabled = {0}", context.edited.Enabled ? 1 : 0);
            }
            if (context.original.Owner != context.edited.Owner)
            {
                // A null Owner formats as an empty string, giving @owner_login_name = ''.
                sb_seg.AppendFormat(@", @owner_login_name = '{0}'", context.edited.Owner?.Replace("'", "''"));
            }

            if (sb_seg.Length > 0)
            {

                context.sb.Append("EXEC msdb.dbo.sp_update_job ");
                GetJobScript_JobReference(context, context.original, context.Options.JobReferenceMode);
                context.sb.Append(" ");
                context.sb.Append(sb_seg);
                context.sb.Append(";\r\n---------------------------------------------\r\n\r\n\r\n");
            }
        }

        /// <summary>
        /// Pairs each edited step with the original step at the same position (Id - 1, valid after
        /// renumbering). Matched pairs get an update, unmatched edited steps are added, and
        /// originals left over are queued for deletion. For example, with 3 original and 2 edited
        /// steps, original step 3 is queued for deletion.
        /// </summary>
        private void GetJobSaveScript_Steps(JSContext context)
        {
            MisaZo.Helpers.CompareHelper.CompareCollections(context.edited.Steps, context.original.Steps,
             editedStep => (editedStep.Id - 1 < context.original.Steps.Count) ? context.original.Steps[editedStep.Id - 1] : null,
             (editedStep, originalStep) =>
             {
                 // Compares field by field and emits nothing when the pair is identical.
                 GetJobSaveScript_Steps_Compare(context, editedStep, originalStep);
             },
             (addedStep) =>
             {
                 // The added step's Job is pointed at the edited job so the create call builds its
                 // job reference from it.
                 addedStep.Job = context.edited;
                 GetJobScript_StepCreate(context, addedStep, context.Options.JobReferenceMode);
             },
             (deletedStep => GetJobSaveScript_Steps_Delete(context, deletedStep))
         );

            // delete from the bottom of the list (cause of (after)delete renumbering)
            context.DeletedSteps.Reverse();
            // Each queued delete references the job through original and the step by its id.
            // Example: queued ids [2, 3] are emitted as 3, then 2.
            foreach (var step in context.DeletedSteps)
            {
                context.CodeWriter.Execute(new StoredProc("sp_delete_jobstep", new Schema("dbo", (Database)"msdb")), new[] {
                    GetJobScript_JobReference(context.original, context.Options.JobReferenceMode),
                    new AliasedItem(new Literal<object>(step.Id), "step_id")
                    });
                context.CodeWriter.AppendRaw("\r\n---------------------------------------------\r\n\r\n\r\n");
            }
        }

        /// <summary>
        /// Builds sp_update_jobstep with only the changed fields. The job reference and the step_id
        /// are put at the front only when something changed. The step_id is the original step's Id,
        /// which after renumbering equals the edited step's position.
        /// </summary>
        private void GetJobSaveScript_Steps_Compare(JSContext context, Step editedStep, Step originalStep)
        {
            var parameters = new List<AliasedItem>();

            if (originalStep.Name != editedStep.Name)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.Name), "step_name"));
            }

            if (originalStep.Text != editedStep.Text)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.Text), "command"));
            }

            // Databases are compared with Object.Equals. A null edited Database sends a null
            // database_name.
            if (!Object.Equals(originalStep.Database, editedStep.Database))
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.Database?.Name), "database_name"));
            }

            if (originalStep.OnSuccessAction != editedStep.OnSuccessAction)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.OnSuccessAction), "on_success_action"));
            }
            // Jump targets are compared by Id rather than by reference, so pointing at a different
            // object with the same step number does not count as a change.
            if (!Object.Equals(originalStep.OnSuccessStep?.Id, editedStep.OnSuccessStep?.Id))
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.OnSuccessStep?.Id), "on_success_step_id"));
            }

            if (originalStep.OnFailAction != editedStep.OnFailAction)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.OnFailAction), "on_fail_action"));
            }
            if (!Object.Equals(originalStep.OnFailStep?.Id, editedStep.OnFailStep?.Id))
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.OnFailStep?.Id), "on_fail_step_id"));
            }

            if (originalStep.SubSystem != editedStep.SubSystem)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedStep.SubSystem.ToString()), "subsystem"));
            }

            if(parameters.Count > 0)
            {
                parameters.Insert(0, GetJobScript_JobReference(context.edited, context.Options.JobReferenceMode));
                parameters.Insert(1, new AliasedItem(new Literal<object>(originalStep.Id), "step_id"));
                context.CodeWriter.Execute(new StoredProc("sp_update_jobstep", new Schema("dbo", (Database)"msdb")), parameters);

                context.CodeWriter.AppendRaw("\r\n---------------------------------------------\r\n\r\n\r\n");
            }
        }

        /// <summary>
        /// Only records the step. The delete statements are written later in
        /// GetJobSaveScript_Steps, after all updates and adds.
        /// </summary>
        private void GetJobSaveScript_Steps_Delete(JSContext context, Step deletedStep)
        {
            context.DeletedSteps.Add(deletedStep);
        }


        /// <summary>
        /// Runs last, after all other step changes. Each step whose name ends in "_Temp" gets that
        /// text removed and is renamed by step_id to its final name, now that no other step holds
        /// it.
        /// </summary>
        private void GetJobSaveScript_RenameConflictedEditedSteps(JSContext context)
        {
            foreach(var step in context.edited.Steps)
            {
                if((step.Name ?? "").EndsWith("_Temp"))
                {
                    step.Name = step.Name.Replace("_Temp", "");

                    context.sb.Append("EXEC msdb.dbo.sp_update_jobstep ");
                    GetJobScript_JobReference(context, context.edited, context.Options.JobReferenceMode);
                    context.sb.AppendFormat(@", @step_id = {0}, @step_name = '{1}';
", step.Id, step.Name.Replace("'", "''"));
                    context.sb.Append("\r\n---------------------------------------------\r\n\r\n\r\n");
                }
            }
        }
        #endregion

        #region GetJobScript_Schedule*
        /// <summary>
        /// Emits sp_add_jobschedule with the job reference and the schedule name, followed by the
        /// frequency and time parameters from GetJobScript_Schedule_Details.
        /// </summary>
        private void GetJobScript_ScheduleCreate(JContext context, Job.Schedule schedule, JobReferenceMode jobReferenceMode)
        {
            var parameters = new List<AliasedItem>();
            parameters.Add(GetJobScript_JobReference(schedule.Job, jobReferenceMode));
            parameters.Add(new AliasedItem(new Literal<object>(schedule.Name), "name"));
                        
            GetJobScript_Schedule_Details(parameters, schedule);

            context.CodeWriter.Execute(new StoredProc("sp_add_jobschedule", new Schema("dbo", (Database)"msdb")), parameters);
        }

        private void GetJobScript_Schedule_Details(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            GetJobScript_Schedule_Details_Dates(parameters, schedule);
            GetJobScript_Schedule_Details_Times(parameters, schedule);
        }

        /// <summary>
        /// Chooses the frequency kind from which part of Schedule_ is set. Month throws
        /// NotImplementedException, Week gives weekly, and anything else is scripted as daily from
        /// Day.
        /// </summary>
        private void GetJobScript_Schedule_Details_Dates(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            if (schedule.Schedule_.Month != null)
            {
                throw new NotImplementedException();
            }
            else if(schedule.Schedule_.Week != null)
            {
                GetJobScript_Schedule_Details_Dates_Week(parameters, schedule);
            }
            else
            {
                GetJobScript_Schedule_Details_Dates_Day(parameters, schedule);
            }
        }

        /// <summary>
        /// Weekly schedules send freq_recurrence_factor as the week interval and freq_interval as a
        /// day bitmask built from 1 &lt;&lt; Range.Start. For example, Sunday (0) and Wednesday (3)
        /// give 1 | 8 = 9. Only each range's Start is used, so a range spanning days contributes
        /// only its first day.
        /// </summary>
        private void GetJobScript_Schedule_Details_Dates_Week(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            const Job.Schedule.FrequencyTypes frequencyType = Job.Schedule.FrequencyTypes.Weekly;
            parameters.Add(new AliasedItem(new Literal<object>(frequencyType), "freq_type"));
            parameters.Add(new AliasedItem(new Literal<object>(schedule.Schedule_.Week.RepeatInterval), "freq_recurrence_factor"));
            
            int v = 0;
            foreach (var dayr in schedule.Schedule_.Day.Ranges)
            {
                v |= (1 << dayr.Start);
            }
            parameters.Add(new AliasedItem(new Literal<object>(v), "freq_interval"));
        }

        /// <summary>
        /// Daily schedules send the day interval, "every N days", as freq_interval.
        /// </summary>
        private void GetJobScript_Schedule_Details_Dates_Day(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            const Job.Schedule.FrequencyTypes frequencyType = Job.Schedule.FrequencyTypes.Daily;
            parameters.Add(new AliasedItem(new Literal<object>(frequencyType), "freq_type"));
            parameters.Add(new AliasedItem(new Literal<object>(schedule.Schedule_.Day.RepeatInterval), "freq_interval"));
        }

        /// <summary>
        /// Uses the one-time form when there is no repeat interval and the first time range starts
        /// and ends at the same moment; otherwise uses the repeating form. Only Ranges[0] is read,
        /// and at least one range must exist.
        /// </summary>
        private void GetJobScript_Schedule_Details_Times(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            if (schedule.Schedule_.Time.RepeatInterval == new TimeSpan(0) && schedule.Schedule_.Time.Ranges[0].Start == schedule.Schedule_.Time.Ranges[0].End)
            {
                GetJobScript_Schedule_Details_Times_Once(parameters, schedule);
            }
            else
            {
                GetJobScript_Schedule_Details_Times_Repeat(parameters, schedule);
            }
        }

        /// <summary>
        /// freq_subday_type 1 means a single run at active_start_time, so no end time or subday
        /// interval is sent.
        /// </summary>
        private void GetJobScript_Schedule_Details_Times_Once(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            parameters.Add(new AliasedItem(new Literal<object>(1), "freq_subday_type"));
            parameters.Add(new AliasedItem(new Literal<object>(GetStringFromScheduleTime(schedule.Schedule_.Time.Ranges[0].Start)), "active_start_time"));
        }

        /// <summary>
        /// Chooses the unit from the interval's components: a nonzero seconds part gives type 2 in
        /// total seconds, a nonzero minutes part gives type 4 in total minutes, and otherwise whole
        /// hours give type 8. For example, 1h30m has Seconds 0 and Minutes 30, so it gives type 4
        /// with interval 90. An interval of 2h gives type 8 with interval 2.
        /// </summary>
        private void GetJobScript_Schedule_Details_Times_Repeat(List<AliasedItem> parameters, Job.Schedule schedule)
        {
            parameters.Add(new AliasedItem(new Literal<object>(GetStringFromScheduleTime(schedule.Schedule_.Time.Ranges[0].Start)), "active_start_time"));
            parameters.Add(new AliasedItem(new Literal<object>(GetStringFromScheduleTime(schedule.Schedule_.Time.Ranges[0].End)), "active_end_time"));

            if (schedule.Schedule_.Time.RepeatInterval.Seconds != 0)
            {
                parameters.Add(new AliasedItem(new Literal<object>(2), "freq_subday_type"));
                parameters.Add(new AliasedItem(new Literal<object>((int)schedule.Schedule_.Time.RepeatInterval.TotalSeconds), "freq_subday_interval"));
            }
            else if (schedule.Schedule_.Time.RepeatInterval.Minutes != 0)
            {
                parameters.Add(new AliasedItem(new Literal<object>(4), "freq_subday_type"));
                parameters.Add(new AliasedItem(new Literal<object>((int)schedule.Schedule_.Time.RepeatInterval.TotalMinutes), "freq_subday_interval"));
            }
            else if ((int)schedule.Schedule_.Time.RepeatInterval.TotalHours != 0)
            {
                parameters.Add(new AliasedItem(new Literal<object>(8), "freq_subday_type"));
                parameters.Add(new AliasedItem(new Literal<object>((int)schedule.Schedule_.Time.RepeatInterval.TotalHours), "freq_subday_interval"));
            }
        }

        /// <summary>
        /// Schedules are paired by Id rather than by position. An edited schedule whose Id no
        /// original has is created; an original with no edited counterpart is detached.
        /// </summary>
        private void GetJobSaveScript_Schedules(JSContext context)
        {
            MisaZo.Helpers.CompareHelper.CompareCollections(context.edited.Schedules, context.original.Schedules,
             editedSchedule => { 
                 return context.original.Schedules.FirstOrDefault(s=>s.Id == editedSchedule.Id);
             },
             (editedSchedule, originalSchedule) =>
             {
                 GetJobSaveScript_Schedules_Compare(context, editedSchedule, originalSchedule);
             },
             (addedSchedule) =>
             {
                 addedSchedule.Job = context.edited;
                 GetJobScript_ScheduleCreate(context, addedSchedule, context.Options.JobReferenceMode);
             },
             (deletedSchedule) =>
             {
                 GetJobSaveScript_Schedules_Deleted(context, deletedSchedule);
             }
         );
        }

        /// <summary>
        /// Builds sp_update_schedule from the changed name and enabled flag. When ObjectComparer
        /// reports that Schedule_ differs, the full set of frequency and time parameters is
        /// appended. The schedule_id is inserted only when there is something to send.
        /// </summary>
        private void GetJobSaveScript_Schedules_Compare(JSContext context, Schedule editedSchedule, Schedule originalSchedule)
        {
            var parameters = new List<AliasedItem>();

            if (originalSchedule.Name != editedSchedule.Name)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedSchedule.Name), "new_name"));
            }

            if (originalSchedule.Enabled != editedSchedule.Enabled)
            {
                parameters.Add(new AliasedItem(new Literal<object>(editedSchedule.Enabled), "enabled"));
            }

            if (!new MisaZo.Types.ObjectComparer<MisaZo.Types.Schedule>().Compare(originalSchedule.Schedule_, editedSchedule.Schedule_))
            {
                GetJobScript_Schedule_Details(parameters, editedSchedule);
            }

            if (parameters.Count > 0)
            {
                parameters.Insert(1, new AliasedItem(new Literal<object>(originalSchedule.Id), "schedule_id"));

                context.CodeWriter.Execute(new StoredProc("sp_update_schedule", new Schema("dbo", (Database)"msdb")), parameters);
                context.CodeWriter.AppendRaw("\r\n---------------------------------------------\r\n\r\n\r\n");
            }
        }

        private void GetJobSaveScript_Schedules_Deleted(JSContext context, Schedule deletedSchedule)
        {
            context.CodeWriter.AppendRaw(new FormattedString(@"EXEC msdb.dbo.sp_detach_schedule 
	@job_id = '{Job.Id}', 
	@schedule_id = {Id},
	@delete_unused_schedule = 1;
", deletedSchedule));
            context.CodeWriter.AppendRaw("\r\n---------------------------------------------\r\n\r\n\r\n");
        }

        /// <summary>
        /// Fixed-position parse of yyyyMMdd. A string shorter than eight characters throws from
        /// Substring.
        /// </summary>
        private DateTime GetDateFromScheduleString(string dateStr) //format: 20160317
        {
            var y = int.Parse(dateStr.Substring(0, 4));
            var m = int.Parse(dateStr.Substring(4, 2));
            var d = int.Parse(dateStr.Substring(6, 2));
            var res = new DateTime(y, m, d);
            return res;
        }

        /// <summary>
        /// Agent stores times as HHMMSS integers without leading zeros, so the text is left-padded
        /// to six digits first. For example, "93000" becomes "093000", which is 9:30:00. A null
        /// value becomes "000000", which is zero.
        /// </summary>
        private TimeSpan GetTimeFromScheduleString(string timeStr)
        {
            timeStr = (timeStr ?? "").PadLeft(6, '0');
            if (timeStr.Length >= 5)
            {
                var h = int.Parse(timeStr.Substring(0, timeStr.Length - 2 - 2));
                var i = int.Parse(timeStr.Substring(timeStr.Length - 4, 2));
                var s = int.Parse(timeStr.Substring(timeStr.Length - 2, 2));
                var res = new TimeSpan(h, i, s);
                return res;
            }
            else
                return TimeSpan.FromMilliseconds(0);
        }

        private string GetStringFromScheduleDate(DateTime dateTime)
        {
            return dateTime.ToString("yyyyMMdd");
        }

        /// <summary>
        /// The inverse of GetTimeFromScheduleString, for example 7:05:00 gives "070500". The hh
        /// specifier writes only the hours component, so any days part of the TimeSpan is not
        /// written.
        /// </summary>
        private string GetStringFromScheduleTime(TimeSpan time)
        {
            return time.ToString("hhmmss");
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Only the Running status counts as running; stopped and all pending states return false.
        /// </summary>
        public bool IsAgentRunning(ConnectionString connectionString)
        {
            using (var serviceController = GetAgentServiceController(connectionString))
            {

                switch (serviceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Starts the service only from Stopped and waits up to one minute for Running.
        /// WaitForStatus throws a TimeoutException if that is not reached. Running and pending
        /// states throw.
        /// </summary>
        public void AgentStart(ConnectionString connectionString)
        {
            using (var serviceController = GetAgentServiceController(connectionString))
            {

                switch (serviceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        throw new Exception("Agent already running.");
                    case ServiceControllerStatus.Stopped:
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Mirror of AgentStart: stops the service only from Running and waits up to one minute for
        /// Stopped.
        /// </summary>
        public void AgentStop(ConnectionString connectionString)
        {
            using (var serviceController = GetAgentServiceController(connectionString))
            {

                switch (serviceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                        break;
                    case ServiceControllerStatus.Stopped:
                        throw new Exception("Agent already stopped.");
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Reads job headers only: id, name, enabled flag, owner login via SUSER_SNAME(owner_sid),
        /// and the System flag from the name pattern. Steps and schedules stay empty here; GetJob
        /// loads them.
        /// </summary>
        public IEnumerable<Job> GetJobs(ConnectionString connectionString)
        {
            var res = new List<Job>();
            ExecuteReader(connectionString, @"SELECT *, SUSER_SNAME(owner_sid) AS OwnerUsername FROM msdb.dbo.sysjobs", (dr) =>
            {
                while (dr.Read())
                {
                    var job = new Job
                    {
                        Id = dr.G<Guid>("job_id").Value,
                        Name = dr.GC<string>("name"),
                        Enabled = dr.G<bool>("enabled").Value,
                        Owner = dr.GC<string>("OwnerUsername"),
                        System = _rgxIsSystem.IsMatch(dr.GC<string>("name"))
                    };
                    res.Add(job);
                }
            });
            return res;
        }

        /// <summary>
        /// Async version of GetJobs, with the same query and mapping.
        /// </summary>
        public async Task<IEnumerable<Job>> GetJobsAsync(ConnectionString connectionString)
        {
            var res = new List<Job>();
            await ExecuteReaderAsync(connectionString, @"SELECT *, SUSER_SNAME(owner_sid) AS OwnerUsername FROM msdb.dbo.sysjobs", async (dr) =>
            {
                while (await dr.ReadAsync())
                {
                    var job = new Job
                    {
                        Id = dr.G<Guid>("job_id").Value,
                        Name = dr.GC<string>("name"),
                        Enabled = dr.G<bool>("enabled").Value,
                        Owner = dr.GC<string>("OwnerUsername"),
                        System = _rgxIsSystem.IsMatch(dr.GC<string>("name"))
                    };
                    res.Add(job);
                }
            });
            return res;
        }

        /// <summary>
        /// Loads the job whose Id is name.Id from three result sets: the sysjobs row, its
        /// sysjobsteps rows, and sp_help_jobschedule output. It returns null when no job row
        /// exists. Jump targets are read as placeholder steps carrying only an Id and are linked to
        /// the real steps after reading.
        /// </summary>
        public Job GetJob(ConnectionString connectionString, Job name)
        {
            var res = new Job(name);
            ExecuteReader(connectionString, @"
SELECT *, SUSER_SNAME(owner_sid) AS OwnerUsername
	FROM msdb.dbo.sysjobs 
	WHERE job_id = '" + name.Id.ToString() + @"';
SELECT * 
	FROM msdb.dbo.sysjobsteps 
	WHERE job_id = '" + name.Id.ToString() + @"';

EXEC msdb.dbo.sp_help_jobschedule @job_id = '" + name.Id.ToString() + @"';
", (dr) =>
            {
                if (dr.Read())
                {
                    res.Name = dr.GC<string>("name");
                    res.Enabled = dr.G<bool>("enabled").Value;
                    res.Owner = dr.GC<string>("OwnerUsername");
                }
                else
                {
                    // db object not found
                    res = null;
                    // Returning here leaves res null and skips the step and schedule result sets;
                    // the null check after ExecuteReader then returns null.
                    return;
                }

                dr.NextResult();

                while (dr.Read())
                {
                    var step = new Job.Step
                    {
                        Job = res,
                        Id = dr.G<int>("step_id").Value,
                        Name = dr.GC<string>("step_name"),
                        Text = dr.GC<string>("command"),
                        Database = new Database { Name = dr.GC<string>("database_name") },
                        OnSuccessAction = (Job.Step.ActionType)dr.G<int>("on_success_action").Value,
                        OnSuccessStep = new Job.Step() { Id = dr.G<int>("on_success_step_id").Value },
                        OnFailAction = (Job.Step.ActionType)dr.G<int>("on_fail_action").Value,
                        OnFailStep = new Job.Step() { Id = dr.G<int>("on_fail_step_id").Value },
                        SubSystem = EnumHelper.Parse<Job.Step.SubSystems>(dr.GC<string>("subsystem").ToLower().Capitalize()),
                    };

                    res.Steps.Add(step);
                }

                dr.NextResult();

                while (dr.Read())
                {
                    var schedule = new Job.Schedule
                    {
                        Job = res,
                        Id = dr.G<int>("schedule_id").Value,
                        Name = dr.GC<string>("schedule_name"),
                        Enabled = dr.G<bool>("enabled").Value,
                        Schedule_ = new MisaZo.Types.Schedule()
                    };

                    // For weekly schedules freq_interval is a day bitmask; for daily ones it is
                    // the day interval. Each case below reads it accordingly.
                    var freq_interval = dr.G<int>("freq_interval").Value;

                    var freq_type = (Job.Schedule.FrequencyTypes)dr.G<int>("freq_type").Value;
                    switch (freq_type)
                    {
                        case Job.Schedule.FrequencyTypes.Monthly:
                            throw new NotImplementedException();
                        case Job.Schedule.FrequencyTypes.Weekly:
                            schedule.Schedule_.Week = new MisaZo.Types.Schedule.Frequency<int>()
                            {
                                RepeatInterval = dr.G<int>("freq_recurrence_factor").Value
                            };
                            schedule.Schedule_.Day = new MisaZo.Types.Schedule.Frequency<int>()
                            {
                                RepeatInterval = 0
                            };
                            // Decodes the bitmask back into single-day ranges, the reverse of
                            // GetJobScript_Schedule_Details_Dates_Week. For example, 9 = 1 | 8
                            // gives Sunday and Wednesday.
                            foreach (var dayv in EnumHelper.GetValues<DayOfWeek>())
                            {
                                if ((freq_interval & (1 << (int)dayv)) != 0)
                                    schedule.Schedule_.Day.Ranges.Add(new MisaZo.Types.Range<int>((int)dayv));
                            }
                            break;
                        case Job.Schedule.FrequencyTypes.Daily:
                            schedule.Schedule_.Day = new MisaZo.Types.Schedule.Frequency<int>()
                            {
                                RepeatInterval = freq_interval
                            };
                            break;
                    }


                    schedule.Schedule_.Time = new MisaZo.Types.Schedule.Frequency<TimeSpan>();
                    var freq_subday_interval = dr.G<int>("freq_subday_interval").Value;
                    var freq_subday_type = dr.G<int>("freq_subday_type").Value;
                    // Subday type 1 becomes a zero repeat interval with a single start time. Any
                    // other type gets a start-to-end range, and types 8, 4 and 2 set the interval
                    // in hours, minutes or seconds, matching
                    // GetJobScript_Schedule_Details_Times_Repeat.
                    switch (freq_subday_type)
                    {
                        case 0x1:
                            schedule.Schedule_.Time.RepeatInterval = new TimeSpan(0);
                            schedule.Schedule_.Time.Ranges.Add(new MisaZo.Types.Range<TimeSpan>(GetTimeFromScheduleString(dr.GC<string>("active_start_time"))));
                            break;

                        default:
                            schedule.Schedule_.Time.Ranges.Add(new MisaZo.Types.Range<TimeSpan>(
                                GetTimeFromScheduleString(dr.GC<string>("active_start_time")),
                                GetTimeFromScheduleString(dr.GC<string>("active_end_time"))
                            ));

                            switch (freq_subday_type)
                            {
                                case 0x8:
                                    schedule.Schedule_.Time.RepeatInterval = TimeSpan.FromHours(freq_subday_interval);
                                    break;
                                case 0x4:
                                    schedule.Schedule_.Time.RepeatInterval = TimeSpan.FromMinutes(freq_subday_interval);
                                    break;
                                case 0x2:
                                    schedule.Schedule_.Time.RepeatInterval = TimeSpan.FromSeconds(freq_subday_interval);
                                    break;
                            }
                            break;
                    }

                    res.Schedules.Add(schedule);
                }
            });

            if (res == null)
                return null;

            // Replaces each placeholder jump target with the loaded step of the same Id. Step ids
            // start at 1, so a stored 0 (no jump) resolves to null.
            foreach (var step in res.Steps)
            {
                step.OnSuccessStep = res.Steps.FirstOrDefault(s => s.Id == step.OnSuccessStep.Id);
                step.OnFailStep = res.Steps.FirstOrDefault(s => s.Id == step.OnFailStep.Id);
            }

            return res;
        }

        /// <summary>
        /// Missing options default to a new JobCompareOptions. Steps are renumbered on the passed
        /// job itself. Inside the transaction wrapper the job is created first, because step and
        /// schedule creation reference a job that must already exist.
        /// </summary>
        public string GetJobCreateScript(Job job, JobCompareOptions options = null)
        {
            options = options ?? new JobCompareOptions();

            var context = new JCContext() { options = options, job = job };

            GetJobScript_FixStepIds(job);
            context.CodeWriter.TransactedTryCatch(() =>
            {
                GetJobCreateScript_Job(context);
                GetJobCreateScript_Steps(context);
                GetJobCreateScript_Schedules(context);
            });

            return context.sb.ToString();
        }

        /// <summary>
        /// Order matters. The edited job is rebuilt and renumbered, and then, inside the
        /// transaction wrapper, the name-conflict pass runs before the step comparison so
        /// sp_update_jobstep receives the _Temp names. Job, steps and schedules follow, and the
        /// _Temp names are resolved last. Unlike GetJobCreateScript, options is used as given.
        /// </summary>
        public string GetJobSaveScript(Job original, Job edited, JobCompareOptions options)
        {
            var context = new JSContext() { original = original, edited = edited, Options = options };

            GetJobSaveScript_DuplicateAndRelinkSteps(context);
            GetJobScript_FixStepIds(context.edited);

            context.CodeWriter.TransactedTryCatch(() =>
            {
                GetJobSaveScript_CheckEditedStepNamesConflicts(context);
                GetJobSaveScript_Job(context);
                GetJobSaveScript_Steps(context);
                GetJobSaveScript_Schedules(context);

                GetJobSaveScript_RenameConflictedEditedSteps(context);
            });

            return context.sb.ToString();
        }

        /// <summary>
        /// Without an explicit step the job starts at its first step, so job.Steps must be
        /// non-empty then. The job is always referenced by Id, and quotes in the step name are
        /// doubled.
        /// </summary>
        public string GetJobStartScript(Job job, Step step = null)
        {
            step = step ?? job.Steps[0];
            return $"EXEC msdb.dbo.sp_start_job @job_id = '{job.Id}', @step_name = '{step.Name?.Replace("'", "''")}';";
        }

        public string GetJobStopScript(Job job)
        {
            return $"EXEC msdb.dbo.sp_stop_job @job_id = '{job.Id}';";
        }

        /// <summary>
        /// Reference mode is chosen by the caller, so the drop can target the job by Id or by Name.
        /// </summary>
        public string GetJobDropScript(Job job, JobReferenceMode referenceMode)
        {
            var context = new JContext();
            
            context.sb.Append("EXEC msdb.dbo.sp_delete_job ");
            GetJobScript_JobReference(context, job, referenceMode);
            context.sb.Append(";");

            return context.sb.ToString();
        }

        /// <summary>
        /// Reads three result sets. The first is xp_sqlagent_enum_jobs, which tells whether this
        /// job is running now. The second is the full sp_help_jobhistory output, where a step_id 0
        /// row is one finished run and other rows are its steps. The third is the latest
        /// sysjobactivity row. Step rows wait in a pending list that is attached to the latest
        /// execution when the next run row arrives, and at the end.
        /// </summary>
        public IReadList<JobExecution> GetJobExecutions(ConnectionString connectionString, Job job)
        {
            var res = new List<JobExecution>();
            var steps = new List<JobExecution.Step>();
            ExecuteReader(connectionString, @"EXECUTE master.dbo.xp_sqlagent_enum_jobs 1, 'dbo', NULL;
EXEC msdb.dbo.sp_help_jobhistory  @job_id = '" + job.Id.ToString() + @"', @mode='FULL';
SELECT TOP 1 * FROM msdb.dbo.sysjobactivity WHERE job_id = '" + job.Id.ToString() + @"' ORDER BY run_requested_date DESC;
", (dr) =>
            {
                while (dr.Read())
                {
                    // The Job ID column comes back as bytes and is turned into a Guid to compare
                    // with job.Id.
                    var currJobId = new Guid(dr.GC<byte[]>("Job ID"));
                    if (currJobId == job.Id)
                    {
                        if (dr.G<bool>("Running").Value)
                        {
                            var run_date = dr.GC<string>("Last Run Date");
                            var run_time = dr.GC<string>("Last Run Time").PadLeft(6, '0');
                            var execution = new JobExecution()
                            {
                                Job = new Job(),
                                State = JobExecution.States.Running,
                                StartDT = (run_date == null || run_date.Length < 8) ? default(DateTime) : new DateTime(int.Parse(run_date.Substring(0, 4)), int.Parse(run_date.Substring(4, 2)), int.Parse(run_date.Substring(6, 2)),
                                        int.Parse(run_time.Substring(0, 2)), int.Parse(run_time.Substring(2, 2)), int.Parse(run_time.Substring(4, 2))),
                            };
                            res.Add(execution);
                        }
                        // Stops at this job's row whether or not it is running; NextResult then
                        // skips the rest of this result set.
                        break;
                    }
                }
                dr.NextResult();

                while (dr.Read())
                {
                    var step_id = dr.G<int>("step_id").Value;

                    // run_duration is an HHMMSS integer, so 13005 pads to "013005", which is 1h
                    // 30m 5s.
                    var run_duration_str = dr.G<int>("run_duration").ToString().PadLeft(6, '0');
                    var run_duration = new TimeSpan(
                        int.Parse(run_duration_str.Substring(0, 2)),
                        int.Parse(run_duration_str.Substring(2, 2)),
                        int.Parse(run_duration_str.Substring(4, 2))
                        );

                    if (step_id == 0)//execution
                    {
                        // Pending step rows belong to the previous run row, so they are attached
                        // to it before the new execution is added.
                        if (res.Count > 0)
                        {
                            res[res.Count - 1].Steps = steps.ToList();
                            steps.Clear();
                        }

                        var run_date = dr.GC<string>("run_date");
                        var run_time = dr.GC<string>("run_time").PadLeft(6, '0');
                        var execution = new JobExecution
                        {
                            Job = new Job(),
                            State = (dr.G<int>("run_status").Value == 1) ? JobExecution.States.Success : JobExecution.States.Failed,
                            StartDT = new DateTime(int.Parse(run_date.Substring(0, 4)), int.Parse(run_date.Substring(4, 2)), int.Parse(run_date.Substring(6, 2)),
                                int.Parse(run_time.Substring(0, 2)), int.Parse(run_time.Substring(2, 2)), int.Parse(run_time.Substring(4, 2))),
                            Duration = run_duration,
                            Message = dr.GC<string>("message"),
                        };
                        res.Add(execution);
                    }
                    else//step
                    {
                        steps.Add(new JobExecution.Step()
                        {
                            Step_ = new Job.Step
                            {
                                Id = step_id,
                                Name =dr.GC<string>("step_name"),
                            },
                            Message = dr.GC<string>("message"),
                            Duration = run_duration,
                            Success = dr.G<bool>("run_status").Value
                        });

                    }
                }

                // A running execution sits at index 0, and its start time comes from the
                // sysjobactivity row's run_requested_date, replacing the Last Run Date/Time value.
                // The third result set is read only in this case.
                if (res.Count > 0 && res[0].State == JobExecution.States.Running)
                {
                    dr.NextResult();
                    dr.Read();
                    res[0].StartDT = dr.G<DateTime>("run_requested_date").Value;
                }

                // Steps read after the last run row belong to the last execution.
                if (res.Count > 0)
                {
                    res[res.Count - 1].Steps = new List<JobExecution.Step>(steps.ToArray());
                }
            });

            return new ReadList<JobExecution>(res);
        }
        #endregion
    }
}
