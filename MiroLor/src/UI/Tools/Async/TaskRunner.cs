/*
 * Runs an IAsyncTask one run at a time and reports its lifecycle, tagged with the task name, to a
 * weakly held callback. Execute raises pre-execute, forwards progress while the task runs, stores
 * the awaited result, then raises post-execute and finished with that result.
 */
using System.Threading.Tasks;
using System;

namespace MiroLor.UI.Tools.Async
{
    public class TaskRunner<TArgs, TResult, TProgress>
    {
        private Task<TResult> _runningTask;

        private string _taskName;
        private IAsyncTask<TArgs, TResult, TProgress> _task;
        private WeakReference<ITaskCallbacks> _callback;
        private TResult _cachedResult;

        public ITaskCallbacks Callback
        {
            get
            {
                ITaskCallbacks result = null;
                _callback.TryGetTarget(out result);
                return result;
            }
            set
            {
                _callback = new WeakReference<ITaskCallbacks>(value);
            }
        }

        public bool IsRunning()
        {
            return _runningTask != null && !_runningTask.IsCompleted;
        }

        public TaskRunner(string taskName, IAsyncTask<TArgs, TResult, TProgress> task)
        {
            _taskName = taskName;
            _task = task;
        }

        public virtual async Task  Execute(TArgs arguments)
        {
            // A call made while a run is still pending returns at once, without starting a run or
            // raising callbacks.
            if(IsRunning())
            {
                return;
            }
			
			OnTaskPreExecute();

            _task.Progress = OnProgress;
            _runningTask = _task.Execute(arguments);
            _cachedResult = await _runningTask;
            // Progress is detached once the run completes, so later reports from the task do not
            // reach the callback.
            _task.Progress = null;

            OnTaskPostExecute();

            OnTaskFinished();
        }

		protected void OnTaskPreExecute()
		{
			if(Callback != null)
			{
                Callback.OnTaskPreExecute(_taskName);
			}
		}

		protected void OnTaskPostExecute()
		{
			if(Callback != null)
			{
                Callback.OnTaskPostExecute(_taskName);
			}
		} 		
		protected void OnTaskFinished()
		{
            // Finished is reported only when no run is pending; when called from Execute, the
            // awaited task has already completed.
            if(IsRunning())
            {
                return;
            }

			if(Callback != null)
			{
                Callback.OnTaskFinished(_taskName, _cachedResult);
			}
		}

		private void OnProgress(TProgress value)
		{
			if(Callback != null)
			{
				Callback.OnTaskProgress(_taskName, value);
			}
		}
    }
}
