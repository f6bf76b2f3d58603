/*
 * Shared helpers: logging errors wrapped in WrapperException, emitting sync-status text events,
 * turning cancellation into StoppingException, and case-insensitive typed lookups in feature
 * dictionaries.
 */
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common.Events;
using Mobile.Core.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;

namespace Mobile.Core
{
	public static class UtilityExtensions
	{
		public static void LogWrappedError(this ILogger logger, string genericMessage, string detailMessage)
		{
			logger.LogError(new WrapperException(genericMessage, detailMessage), genericMessage, Array.Empty<object>());
		}

		public static void LogWrappedError(this ILogger logger, string genericMessage, Exception ex)
		{
			logger.LogError(new WrapperException(genericMessage, ex), genericMessage, Array.Empty<object>());
		}

		public static void LogWrappedError(this ILogger logger, string genericMessage, string detailMessage, Exception ex)
		{
			// The resulting chain is WrapperException, then an Exception carrying the detail text,
			// then the original exception as its inner one.
			logger.LogError(new WrapperException(genericMessage, new Exception(detailMessage, ex)), genericMessage, Array.Empty<object>());
		}

		public static void UpdateSyncText(this IEventBroker broker, string i18nKey, int runningTally = 0, int totalCount = 0)
		{
			broker.Emit(new SyncStatusTextUpdatedEvent
			{
				InternationalKey = i18nKey,
				RunningTally = runningTally,
				TotalCount = totalCount
			});
		}

		public static void ThrowIfStopping(this CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
				throw new StoppingException();
		}

		public static string ToProperCase(this string value)
		{
			// Only the first character changes, e.g. "sync" becomes "Sync"; an empty string makes
			// Substring throw ArgumentOutOfRangeException.
			return value.Substring(0, 1).ToUpper() + value.Substring(1);
		}

		public static bool TryGetFeature<T>(this IDictionary<string, object> features, string feature, out T value)
		{
			value = default!;

			if (features == null)
				return false;

			// Keys are compared in lower case, so "Beta" matches "beta"; if two keys differ only
			// by case, the first one enumerated wins. No match yields a default pair whose key is
			// null, which the check below turns into false.
			var items = features.FirstOrDefault(x => x.Key.ToLower() == feature.ToLower());

			if (string.IsNullOrWhiteSpace(items.Key))
				return false;

			try
			{
				// Converts the stored value, e.g. "5" to int 5 or "true" to bool true; a failed
				// conversion, such as "abc" to int, returns false with value reset to default.
				value = (T)Convert.ChangeType(items.Value, typeof(T));
				return true;
			}
			catch
			{
				value = default;
				return false;
			}
		}
	}
}
