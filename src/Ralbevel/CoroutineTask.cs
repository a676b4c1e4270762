using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Ralbevel
{
	/// <summary>
	/// Work that finishes later, either successfully or with an exception.
	/// </summary>
	public class CoroutineTask
	{
		internal readonly Task task;

		public CoroutineTask(Task task)
		{
			this.task = task;
		}

		public bool hasCompleted
		{
			get { return task.IsCompleted; }
		}

		public static CoroutineTask Successful()
		{
			return new CoroutineTask(Task.CompletedTask);
		}

		public static CoroutineTask FromException(Exception e)
		{
			return new CoroutineTask(Task.FromException(e));
		}

		/// <summary>
		/// Runs the action once this task has succeeded; a failure skips it and passes through.
		/// </summary>
		public CoroutineTask AndThen(Action action)
		{
			return new CoroutineTask(Then(action));
		}

		private async Task Then(Action action)
		{
			await task;
			action();
		}

		/// <summary>
		/// Logs a failure as an error naming what failed; the returned task still fails.
		/// </summary>
		public CoroutineTask LogAndRethrowException(String what)
		{
			return new CoroutineTask(LogFailure(what));
		}

		private async Task LogFailure(String what)
		{
			try
			{
				await task;
			}
			catch (Exception e)
			{
				Debug.LogError("Failed " + what + ": " + e.Message);
				throw;
			}
		}
	}
}
