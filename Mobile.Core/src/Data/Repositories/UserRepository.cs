using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Repositories.Sql;

namespace Mobile.Core.Data.Repositories;

public class UserRepository : RepositoryBase, IUserRepository
{
    public UserRepository(ILogger<UserRepository> logger, IDatabaseAdapter dbAdapter) : base(logger, dbAdapter)
    {
    }

    public void Save(IEnumerable<UserDbo> users)
    {
        foreach (var user in users)
        {
            // Insert the id first so UpdateUser always has a row to write.
            Execute(UserSql.UpsertId, user);
            Execute(UserSql.UpdateUser, user);
        }
    }

    public void Delete(IEnumerable<Guid> userIds)
    {
        foreach (var id in userIds)
        {
            Execute(UserSql.Delete, new { Id = id });
        }
    }

    public UserDbo Get(Guid id) => GetOne<UserDbo>(UserSql.GetById, new { Id = id });

    public UserDbo GetByUserName(string userName) => GetOne<UserDbo>(UserSql.GetByUserName, new { UserName = userName });

    public void SetAsUploaded(UserDbo user) => Execute(UserSql.SetAsUploaded, user);
}
