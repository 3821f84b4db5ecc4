/*
 * Models a SQL Server Agent job as a small object graph. A Job owns its Steps and Schedules, each
 * pointing back at its Job, and steps point at other steps of the same job through OnSuccessStep
 * and OnFailStep. Copying a job therefore rebuilds these links, which the copy constructor does by
 * position. JobExecution holds one run read from history and pairs each step result with a
 * Job.Step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Objects;

/// <summary> A SQL Server Agent job. </summary>
public class Job : ObjectBase<Guid>
{
    public Job()
    {
    }

    /// <summary> A copy with copies of the steps (linked to each other as the source's are) and schedules. </summary>
    public Job(Job source) : base(source)
    {
        Enabled = source.Enabled;
        Owner = source.Owner;
        // At first, new Step(s) still points at the source's job and the source's steps. The
        // initializer sets Job to the copy, and the loop below repoints the step links.
        Steps = source.Steps.Select(s => new Step(s) { Job = this }).ToList();
        foreach (var step in Steps)
        {
            // Links are mapped by position, so this runs only after Steps is complete. If the
            // source's first step goes to source.Steps[2] on success, the copy's first step goes
            // to this.Steps[2].
            step.OnSuccessStep = Relink(source, step.OnSuccessStep);
            step.OnFailStep = Relink(source, step.OnFailStep);
        }
        Schedules = source.Schedules.Select(s => new Schedule(s) { Job = this }).ToList();
    }

    public bool Enabled { get; set; } = true;

    public string Owner { get; set; }

    public IList<Step> Steps { get; set; } = new List<Step>();

    public IList<Schedule> Schedules { get; set; } = new List<Schedule>();

    private Step Relink(Job source, Step step)
    {
        // A null link stays null, since index -1 returns it unchanged. A step not found in
        // source.Steps is kept as the same object.
        var index = step != null ? source.Steps.IndexOf(step) : -1;
        return index >= 0 ? Steps[index] : step;
    }

    public class Step : ObjectBase
    {
        public Step()
        {
        }

        public Step(Step source) : base(source)
        {
            Job = source.Job;
            Text = source.Text;
            Database = source.Database;
            SubSystem = source.SubSystem;
            OnSuccessAction = source.OnSuccessAction;
            OnSuccessStep = source.OnSuccessStep;
            OnFailAction = source.OnFailAction;
            OnFailStep = source.OnFailStep;
        }

        public Job Job { get; set; }

        public string Text { get; set; }

        public Database Database { get; set; }

        public SubSystems SubSystem { get; set; }

        /// <summary>
        /// The defaults, codes 1 and 2, end the job after the step with success or with failure.
        /// OnSuccessStep and OnFailStep stay null until they are set.
        /// </summary>
        public ActionType OnSuccessAction { get; set; } = ActionType.QuitWithSuccess;

        public Step OnSuccessStep { get; set; }

        public ActionType OnFailAction { get; set; } = ActionType.QuitWithFailure;

        public Step OnFailStep { get; set; }

        /// <summary> What the Agent does after a step (its on_success_action / on_fail_action codes). </summary>
        public enum ActionType
        {
            QuitWithSuccess = 1,
            QuitWithFailure = 2,
            GoToNextStep = 3,
            JumpToStep = 4,
        }

        /// <summary> The Agent's subsystem names, as read back capitalized. </summary>
        public enum SubSystems
        {
            Tsql,
            Cmdexec,
            Powershell,
            Ssis,
            Analysisquery,
            Analysiscommand,
            Activescripting,
            Snapshot,
            Logreader,
            Distribution,
            Merge,
            Queuereader,
        }
    }

    public class Schedule : ObjectBase
    {
        public Schedule()
        {
        }

        public Schedule(Schedule source) : base(source)
        {
            // Like Step's copy constructor, this keeps the source's Job, and Job's copy
            // constructor replaces it with the copy through its initializer.
            Job = source.Job;
            Enabled = source.Enabled;
            // A null timing stays null; otherwise the copy gets a new Schedule built from the
            // source's, not the same instance.
            Schedule_ = source.Schedule_ != null ? new MisaZo.Types.Schedule(source.Schedule_) : null;
        }

        public Job Job { get; set; }

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Starts as an empty Schedule, so a new job schedule has a non-null timing.
        /// </summary>
        public MisaZo.Types.Schedule Schedule_ { get; set; } = new MisaZo.Types.Schedule();

        /// <summary> The Agent's freq_type codes. </summary>
        public enum FrequencyTypes
        {
            Once = 1,
            Daily = 4,
            Weekly = 8,
            Monthly = 16,
        }
    }
}

/// <summary> One run of a job, read from the Agent's history. </summary>
public class JobExecution
{
    public Job Job { get; set; }

    public States State { get; set; }

    public DateTime StartDT { get; set; }

    public TimeSpan Duration { get; set; }

    public string Message { get; set; }

    public IList<Step> Steps { get; set; } = new List<Step>();

    public class Step
    {
        public Job.Step Step_ { get; set; }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; }

        public bool Success { get; set; }
    }

    public enum States
    {
        Running,
        Success,
        Failed,
    }
}
