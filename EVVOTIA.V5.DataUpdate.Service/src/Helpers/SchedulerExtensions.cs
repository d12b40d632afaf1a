/*
 * Quartz scheduler helpers for firing a job once at a given priority and for telling whether a
 * trigger is waiting behind another running instance of the same job.
 */
using Quartz;
using Quartz.Impl.Matchers;
using System;
using System.Linq;

namespace EVVOTIA.V5.DataUpdate.Service.Helpers
{
    public static class SchedulerExtensions
    {
        public static ITrigger CreatePriorityTrigger(this IScheduler scheduler, TriggerKey triggerKey, JobKey jobKey, int priority)
        {
            var triggersOfJob = scheduler.GetTriggersOfJob(jobKey).GetAwaiter().GetResult();

            // The new trigger starts at the start time of the job's last listed trigger, or now
            // when the job has none; with no repeat schedule it fires once.
            var afterTrigger = triggersOfJob.Any() ? triggersOfJob.LastOrDefault().StartTimeUtc : SystemTime.UtcNow();
            var key = triggerKey;

            var trigger = TriggerBuilder.Create().
                WithIdentity(key).
                WithPriority(priority).
                ForJob(jobKey).
                StartAt(afterTrigger).
                Build();

            return trigger;
        }

        public static void TriggerJobWithPriority(this IScheduler scheduler, JobKey jobKey, int priority)
        {
            // With no key given, the trigger builder generates a unique one, so repeated calls add
            // separate triggers.
            var trigger = CreatePriorityTrigger(scheduler, null, jobKey, priority);
            scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
        }

        public static bool IsTriggerQueued(this IScheduler scheduler, ITrigger trigger)
        {
            // Blocked means the trigger's job is already running and does not allow concurrent
            // runs; the trigger counts as queued only when that running instance was fired by a
            // different trigger.
            if(trigger != null && scheduler.GetTriggerState(trigger.Key).GetAwaiter().GetResult() == TriggerState.Blocked)
            {
                var currentJobs = scheduler.GetCurrentlyExecutingJobs().GetAwaiter().GetResult();
                var currentJob = currentJobs.FirstOrDefault(c => c.JobDetail.Key.Equals(trigger.JobKey));
                if(currentJob != null && !currentJob.Trigger.Key.Equals(trigger.Key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
