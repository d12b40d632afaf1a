namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    using Quartz;

    /// <summary>
    /// Retry strategy that are applied to all jobs in case they should fail.
    /// </summary>
    /// <remarks>
    /// Currently supports retrying a job.
    /// </remarks>
    public interface IJobRetryStrategy
    {
        /// <summary>
        /// Determines whether job should be retried based on the specified context.
        /// </summary>
        /// <param name="context">The context to check for retry.</param>
        /// <returns><c>true</c> if it should be retried, otherwise <c>false</c>.</returns>
        /// <remarks>If the method returns false, it will stop the job execution.</remarks>
        bool ShouldRetry(IJobExecutionContext context);

        /// <summary>
        /// Gets the trigger used for retrying job.
        /// </summary>
        /// <param name="context">The job context that is being retried.</param>
        /// <returns>The trigger describing when the job should be retried.</returns>
        ITrigger GetTrigger(IJobExecutionContext context);

        /// <summary>
        /// Determines whether the scheduled job should be stopped, after retry.
        /// </summary>
        /// <param name="context">The job context to check whether it should be stopped.</param>
        /// <returns><c>true</c> if the scheduled job should be stopped, otherwise <c>false</c> if the schedule should be
        /// resumed.</returns>
        bool ShouldStopAfterRetry(IJobExecutionContext context);
    }
}
