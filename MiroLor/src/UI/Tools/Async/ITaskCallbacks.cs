/*
 * Callbacks a task host receives for each stage of a named task, with untyped progress and result
 * values.
 */
using System;

namespace MiroLor.UI.Tools.Async
{
	public interface ITaskCallbacks
	{
		void OnTaskPreExecute(string taskName);
		void OnTaskProgress(string taskName, Object value);
		void OnTaskPostExecute(string taskName);
		void OnTaskFinished(string taskName, Object result);
	}
}
