/*
 * Converts a list of group Guids to a single comma-separated header string and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.Utilities
{
    public static class GroupIdsHeader
    {
        const char SEPERATOR = ',';
        public static IEnumerable<Guid> GetGroupsFromHeaderValue(string headerValue)
        {
            // Entries that fail Guid.TryParse are dropped, so "<valid guid>,abc" yields one Guid
            // and an empty string yields none. A null header falls through to the empty result
            // below.
            var returnValue = headerValue?
                .Split(SEPERATOR)
                .Select(str => Guid.TryParse(str, out Guid o) ? o : default(Guid?))
                .Where(groupdId => groupdId != null && groupdId.HasValue)
                .Select(groupId => groupId.Value)
                .ToList();

            return returnValue ?? Enumerable.Empty<Guid>();
        }

        public static string GetGroupsHeaderValue(IEnumerable<Guid> groups)
        {
            // An empty sequence gives an empty string; null gives null.
            return groups == null 
                ? null 
                : string.Join(SEPERATOR.ToString(), groups);
        }
    }

}
