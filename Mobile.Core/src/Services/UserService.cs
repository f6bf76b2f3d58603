/*
 * Keeps users, group ids and permissions in local repositories and pushes the current session's
 * user profile to the "AccountService" API. Batch save and delete return early on empty input
 * before reaching the user repository. A single-user save goes through the batch path. Saving
 * permissions ends by requesting auth credentials from the CredentialStore. The upload step
 * resolves the session's user id to a stored user, posts that user's DTO, and marks the user as
 * uploaded only after the post returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Logging;
using Mobile.Common.Dbos;
using Mobile.Common.Events;
using Mobile.Core.Adapters;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;

namespace Mobile.Core.Services
{
    public class UserService : IUserService
    {
        private readonly ILogger _logger;
        private readonly IUserRepository _userRepository;
        private readonly IPermissionRepository _permissionRepository;
        private readonly ISettingsRepository _settingRepository;
        private readonly ISessionManager _sessionManager;
        private readonly IApimClient _apimClient;
        private readonly IEventBroker _eventBroker;
        private readonly IAuthAdapter _authAdapter;

        public UserService(ILogger<UserService> logger,
            IUserRepository userRepository,
            IPermissionRepository permissionRepository,
            ISettingsRepository settingRepository,
            ISessionManager sessionManager,
            IApimClient apimClient,
            IEventBroker eventBroker,
            IAuthAdapter authAdapter)
        {
            _logger = logger;
            _userRepository = userRepository;
            _permissionRepository = permissionRepository;
            _settingRepository = settingRepository;
            _sessionManager = sessionManager;
            _apimClient = apimClient;
            _eventBroker = eventBroker;
            _authAdapter = authAdapter;
        }

        /// <summary>
        /// An empty sequence returns without calling the repository.
        /// </summary>
        public void Save(IEnumerable<UserDbo> users)
        {
            if (!users.Any())
                return;

            _userRepository.Save(users);
        }

        /// <summary>
        /// Wraps the user in a one-element array so it takes the same path as a batch save.
        /// </summary>
        public void Save(UserDbo user)
        {
            Save(new[] {user});
        }

        /// <summary>
        /// An empty id sequence returns without calling the repository, as in Save.
        /// </summary>
        public void Delete(IEnumerable<Guid> userIds)
        {
            if (!userIds.Any())
                return;
            _userRepository.Delete(userIds);
        }

        /// <summary>
        /// Stores the ids as JSON under "CurrentUserGroupIds" and passes the same ids to the auth
        /// adapter. There is no empty check, so an empty sequence is written to both.
        /// </summary>
        public void SaveUserGroupIds(IEnumerable<Guid> groupIds)
        {
            _settingRepository.SaveJsonSetting("CurrentUserGroupIds", groupIds);
            _authAdapter.SetClientCredentialsCurrentUserGroupIds(groupIds);
        }

        /// <summary>
        /// Saves each entry one at a time, then awaits RequestValidAuthCredentials(true) on the
        /// CredentialStore from the service locator. The credential request runs even when the
        /// dictionary is empty.
        /// </summary>
        public async Task SavePermissions(IDictionary<string, bool> permissions)
        {
            foreach (var kvp in permissions)
			    _permissionRepository.SavePermission(kvp.Key, kvp.Value);

            await Client.Core.Helpers.Services.Get<CredentialStore>().RequestValidAuthCredentials(true);
        }

        public UserDbo GetByUserName(string userName)
        {
            return _userRepository.GetByUserName(userName);
        }

        /// <summary>
        /// The session's user id leads to the stored user, whose DTO is posted to
        /// /users/{id}/profile, and the user is then marked uploaded.
        /// </summary>
        public async Task UploadCurrentUser(CancellationToken cancellationToken)
        {
            var sessionInfo = await _sessionManager.GetSessionInfo();

            var user = _userRepository.Get(sessionInfo.UserId);

            // A user id with no matching local user is logged with that id, and the method returns
            // without throwing.
            if (user == null)
            {
                _logger.LogWrappedError("Current user not found in DB", $"User ID = {sessionInfo.UserId}");
                return;
            }

            // A user with a blank or whitespace RevisionId is skipped silently, with no sync text
            // and no post.
            if (string.IsNullOrWhiteSpace(user.RevisionId))
                return;

            _eventBroker.UpdateSyncText(JargonManager.SYNC_SAVINGEMPLOYEE);

            var userDto = user.ToDto();

            try
            {
                await _apimClient.Post("AccountService", $"/users/{user.Id}/profile", userDto,
                    cancellationToken);
            }
            catch (HttpException httpException)
            {
                // The HttpException is logged with the user id and rethrown, so SetAsUploaded is
                // not reached. Other exception types propagate without this log.
                _logger.LogWrappedError("Error uploading user", $"User ID = {user.Id}", httpException);
                throw;
            }

            // Runs only after the post completes without an exception.
            _userRepository.SetAsUploaded(user);
        }
    }
}
