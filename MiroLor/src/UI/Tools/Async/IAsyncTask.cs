/*
 * Runs work on typed arguments asynchronously and reports typed progress through a settable
 * callback.
 */
using System.Threading.Tasks;
using System;

namespace MiroLor.UI.Tools.Async
{
	public interface IAsyncTask<TArgs, TData, TProgress>
	{
		Task<TData> Execute(TArgs arguments);

		Action<TProgress> Progress { set; }
	}
}
