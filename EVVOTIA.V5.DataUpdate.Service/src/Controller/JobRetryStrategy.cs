/*
 * Keeps retry limits per job type, with constructor-supplied defaults, and decides for a failed
 * Quartz execution whether to retry, how long to wait and whether to stop the chain afterwards.
 * The retry count is stored on the failing trigger's data map, so it travels with the replacement
 * trigger built from it.
 */
using log4net;
using Quartz;
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    public class JobRetryStrategy : IJobRetryStrategy
    {
        private const string RetryCountKey = "Retry.Count";
        /// <summary>
        /// Keyed by job type class name, ignoring case; the empty-string key holds the defaults
        /// that every lookup falls back to.
        /// </summary>
        private Dictionary<string, RetrySettings> _retrySettings = new Dictionary<string, RetrySettings>(StringComparer.OrdinalIgnoreCase);
        private static readonly ILog _log = LogManager.GetLogger(typeof (JobRetryStrategy));

        public JobRetryStrategy(int defaultMaximumRetry, int defaultSecondsDelay, bool defaultStopAfterRetry)
        {            
            AddJobSettings(string.Empty, defaultMaximumRetry, defaultSecondsDelay, defaultStopAfterRetry);            
        }

        public void AddJobSettings(string jobType, int maximumRetry, int secondsDelay, bool stopAfterRetry)
        {
            // The first settings added for a type win; later calls with the same name are silently
            // ignored.
            if (!_retrySettings.ContainsKey(jobType))
            {
                _retrySettings.Add(jobType, new RetrySettings
                {                    
                    MaximumRetry = maximumRetry,
                    SecondsDelay = secondsDelay,
                    StopAfterRetry = stopAfterRetry
                });
                _log.DebugFormat("Added settings for job type: {0}. MaximumRetry={1}. SecondsDelay={2}. StopAfterRetry={3}", 
                    string.IsNullOrEmpty(jobType) ? "Default" : jobType, maximumRetry, secondsDelay, stopAfterRetry);
            }
        }

        public bool ShouldRetry(IJobExecutionContext context)
        {
            var retrySettings = GetRetrySettings(context);

            var retryCount = 0;
            object value;
            // A missing or non-int count is treated as zero.
            if (context.Trigger.JobDataMap.TryGetValue(RetryCountKey, out value))
            {
                if (value is int)
                {
                    retryCount = (int) value;
                }
            }

            _log.DebugFormat("Job with Trigger key {0} has retried {1} time(s), maximum is {2}", context.Trigger.Key, retryCount, retrySettings.MaximumRetry);
            
            // The count is incremented and stored before the comparison. With MaximumRetry 3,
            // failures one to three store 1, 2, 3 and retry; the fourth stores 4 and returns
            // false. MaximumRetry 0 never retries.
            context.Trigger.JobDataMap.Put(RetryCountKey, ++retryCount);

            if (retryCount <= retrySettings.MaximumRetry)
            {
                return true;
            }

            return false;
        }

        public ITrigger GetTrigger(IJobExecutionContext context)
        {
            // The builder copies the current trigger's key and data, so the count written by
            // ShouldRetry carries over and RescheduleJob replaces the trigger with the same key.
            var triggerBuilder = context.Trigger.GetTriggerBuilder();

            var retrySettings = GetRetrySettings(context);
            
            // A delay of zero or less starts the retry immediately.
            if (retrySettings.SecondsDelay > 0)
            {
                return triggerBuilder.StartAt(DateBuilder.FutureDate(retrySettings.SecondsDelay, IntervalUnit.Second)).Build();
            }

            return triggerBuilder.StartNow().Build();
        }

        public bool ShouldStopAfterRetry(IJobExecutionContext context)
        {
            return GetRetrySettings(context).StopAfterRetry;
        }

        /// <summary>
        /// Get <see cref="RetrySettings"/> from the configured job type key on <see cref="_retrySettings"/>, otherwise use the default key setting.
        /// </summary>
        private RetrySettings GetRetrySettings(IJobExecutionContext context)
        {
            // Only the short type name is used, without namespace, so settings must be registered
            // under that name.
            string name = context.JobDetail.JobType.Name;

            if (_retrySettings.ContainsKey(name))
            {
                return _retrySettings[name];
            }
            return _retrySettings[string.Empty];
        }
        private class RetrySettings
        {
            public int MaximumRetry { get; set; }
            public int SecondsDelay { get; set; }
            public bool StopAfterRetry { get; set; }
        }
    }
}
