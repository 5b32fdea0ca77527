using System;
using System.Threading;
using System.Threading.Tasks;

//NOTE: this is an accessory class used by the ChatApiService to allow faster multi-threaded SQL updates 
namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Limits how many queued tasks run at once to the count given to the constructor.
	/// </summary>
	public class TaskQueue
	{
		private readonly SemaphoreSlim semaphore;

		public TaskQueue(int pMaxConcurrentTasks)
		{
			semaphore = new SemaphoreSlim(pMaxConcurrentTasks);
		}

		/// <summary>
		/// Awaitable: an exception from the task passes on to the caller. The semaphore is still
		/// released in finally.
		/// </summary>
		public async Task Enqueue(Func<Task> taskGenerator)
		{
			await semaphore.WaitAsync();
			try
			{
				await taskGenerator();
			}
			finally
			{
				semaphore.Release();
			}
		}

		/// <summary>
		/// Awaitable form. It releases the slot even on failure and passes the exception on to the
		/// caller.
		/// </summary>
		public async Task<T> Enqueue_Async<T>(Func<Task<T>> taskGenerator)
		{
			await semaphore.WaitAsync();
			T mResult;
			try
			{
				mResult = await taskGenerator();
			}
			finally
			{
				semaphore.Release();
			}

			return mResult;
		}
	}
}
