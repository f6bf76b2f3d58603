/*
 * Keeps local tags in the tag repository: login data replaces all stored tags, later syncs save
 * tags or delete them by id, and each call does nothing for an empty sequence.
 */
using Mobile.Common.Dbos;
using Mobile.Core.Data.Repositories;

namespace Mobile.Core.Services;

public class TagService : ITagService
{
    private readonly ITagRepository _tagRepository;

    public TagService(ITagRepository tagRepository)
    {
        _tagRepository = tagRepository;
    }

    public void AddAfterLogin(IEnumerable<TagDbo> tags)
    {
        if (tags.Any() == false) return;

        // Because of the empty check, empty login data keeps the old tags.
        _tagRepository.DeleteAll();
        _tagRepository.BulkInsert(tags);
    }

    public void Save(IEnumerable<TagDbo> tags)
    {
        if (tags.Any() == false) return;

        _tagRepository.Save(tags);
    }

    public void DeleteTags(IEnumerable<Guid> tagIds)
    {
        if (tagIds.Any() == false) return;

        _tagRepository.Delete(tagIds);
    }
}
