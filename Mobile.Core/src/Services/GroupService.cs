/*
 * Forwards group saves and id-based deletes to the group repository, and skips the repository call
 * entirely when the input is empty.
 */
using Mobile.Common.Dbos;
using Mobile.Core.Data.Repositories;

namespace Mobile.Core.Services;

public class GroupService : IGroupService
{
    private readonly IGroupRepository _groupRepository;

    public GroupService(IGroupRepository groupRepository)
    {
        _groupRepository = groupRepository;
    }

    public void Save(IEnumerable<GroupDbo> groups)
    {
        if (groups.Any() == false) return;

        _groupRepository.Save(groups);
    }

    public void Delete(IEnumerable<Guid> groupIds)
    {
        // Same empty-input guard as Save, applied to the ids.
        if (groupIds.Any() == false) return;

        _groupRepository.Delete(groupIds);
    }
}
