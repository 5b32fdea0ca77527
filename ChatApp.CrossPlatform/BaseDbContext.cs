using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Utilities;
using Plugin.Connectivity.Abstractions;
using Polly;
using Polly.Retry;
using SQLite;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// Each closed type holds its own static instance, created once through the parameterless
    /// constructor.
    /// </summary>
    public class BaseDbContext<T> where T : class, new()
    {
        protected static T me = new T();
        /// <summary>
        /// Only SQLiteException is retried; any other exception, or the last failure after all
        /// retries, reaches the caller.
        /// </summary>
        protected static Task<U> AttemptAndRetry<U>(Func<Task<U>> pAction, int pNumRetries = 12)
        {
            // This is how we define a retry policy: retry an async operation up to pNumRetries
            // times and exponentially grow the delay between retries.
            AsyncRetryPolicy mPolicy =
                    Policy
                    .Handle<SQLiteException>()
                    .WaitAndRetryAsync(pNumRetries,
                        PollyRetryAttempt);

            // We can now execute any action using the retry policy. Polly will capture all handled
            // exceptions and retry the action according to our policy.
            return mPolicy.ExecuteAsync(pAction);
        }

        static TimeSpan PollyRetryAttempt(int pAttemptNumber)
        {
            // The delay doubles per attempt: 2 ms, 4 ms, 8 ms, so the twelfth retry waits 4096 ms,
            // about 8 s in total.
            return TimeSpan.FromMilliseconds(Math.Pow(2, pAttemptNumber));
        }
    }
}
