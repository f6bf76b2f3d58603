using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Client.Core.ServiceAccessLayer
{
	/// <summary>
	/// Delayed action and repeating task manager.
	/// </summary>
	public class TimedTaskManager : IDisposable
	{
		Dictionary<uint, CancellationTokenSource> taskDictionary;
		uint taskId;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimedTaskManager"/> class.
		/// </summary>
		public TimedTaskManager()
		{
			taskDictionary = new Dictionary<uint, CancellationTokenSource>();

		}

		/// <summary>
		/// Starts a new timed task.
		/// </summary>
		/// <param name="action">Action to run.</param>
		/// <param name="delay">Delay in seconds.</param>
		/// <param name="isRepeating">isRepeating = true will invoke the action every (delay) seconds.</param>
		public uint StartTask(Action action, float delay = 0, bool isRepeating = false)
		{
			if (action == null)
			{
				Logger.Log(LogLevel.Error, "Missing action for timed task");
				return 0;
			}

			// Ids wrap on overflow and skip 0, which StartTask returns to signal a missing action.
			taskId++;
			while (taskId == 0 || taskDictionary.ContainsKey(taskId))
			{
				taskId++;
			}

			var source = new CancellationTokenSource();
			// Ids still in use are skipped above, as can happen after StopAllTasks resets the
			// counter while cancelled tasks have not yet removed themselves.
			taskDictionary.Add(taskId, source);

			RunRepeatingTask(action: action, taskId: taskId, delay: delay, isRepeating: isRepeating);

			return taskId;
		}

		/// <summary>
		/// Stops the task from repeating
		/// </summary>
		/// <param name="taskId">Task identifier.</param>
		public void StopTask(uint taskId)
		{
			if (!taskDictionary.ContainsKey(taskId)) return;
			taskDictionary[taskId].Cancel();
		}

		/// <summary>
		/// Fire-and-forget loop: waits delay seconds (fractions truncated to whole milliseconds),
		/// then starts the action on a new task; it stops once the id is cancelled or removed and
		/// then removes its own entry.
		/// </summary>
		async void RunRepeatingTask(Action action, uint taskId, float delay = 0, bool isRepeating = false)
		{
			do
			{
				if ((int)(delay * 1000) == 0) await Task.Yield();
				await Task.Delay((int)(delay * 1000));
				if (taskDictionary.ContainsKey(taskId))
				{
					if (taskDictionary[taskId].Token.IsCancellationRequested) break;
				}
				else break;
				// The token only prevents a start that has not begun; an action already running is
				// not interrupted by cancellation.
				var t = new Task(action, taskDictionary[taskId].Token);
				t.Start();
			} while (isRepeating && taskDictionary.ContainsKey(taskId) && !taskDictionary[taskId].Token.IsCancellationRequested);
			if (taskDictionary.ContainsKey(taskId))
				taskDictionary.Remove(taskId);
		}

		public void StopAllTasks()
		{
			foreach (var item in taskDictionary)
			{
				StopTask(item.Key);
			}
			// Entries stay in the dictionary until each loop wakes from its delay and removes
			// them.
			taskId = 0;
		}

		void IDisposable.Dispose()
		{
			StopAllTasks();
		}
	}
}
