/*
 * Saves the account's client record and feature flags through a settings repository and reads the
 * record back. It also pushes culture, branding image, and date and time formats taken from the
 * client to a platform adapter. SaveClient rewrites the feature keys, stores the legacy form of
 * the client under the "client" setting and then saves the features. GetClient later reads that
 * same setting back.
 */
using DrabeRia.Common.Utilities;
using Mobile.Core.Adapters;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Data.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.Core.Services
{
    public class AccountService : IAccountService
    {
        private readonly ISettingsRepository _settingsRepository;
        private readonly IAccountAdapter _adapter;

        public AccountService(ISettingsRepository settingsRepository, IAccountAdapter adapter)
        {
            _settingsRepository = settingsRepository;
            _adapter = adapter;
        }

        public async Task SaveClient(ClientDto client)
        {
            var tempFeatures = new Dictionary<string, object>();

            foreach (var feature in client.Features)
            {
                // Keys are rewritten with ToProperCase; Dictionary.Add throws if two original keys
                // map to the same rewritten key.
                tempFeatures.Add(feature.Key.ToProperCase(), feature.Value);
            }

            client.Features = tempFeatures;

            var oldClient = await _adapter.ToLegacyClient(client);
            _adapter.SetClientInCredentialStore(oldClient);
            // Stored as legacy-client JSON with nulls omitted; GetClient reparses this string
            // through ConverterAdapter.ToClient.
            _settingsRepository.SaveStringSetting("client", oldClient.ToJsonNoNulls());

            SaveFeatures(client.Features);

            _adapter.SetCultureFromAccount();
            await _adapter.SaveBrandingImage(client.BrandingImageUrl);

            _adapter.SetDateFormat(client.DateFormat);
            _adapter.SetTimeFormat(client.TimeFormat);
        }

        public ClientDto? GetClient()
        {
            var client = _settingsRepository.GetStringSetting("client");

            if (string.IsNullOrWhiteSpace(client))
            {
                return null;
            }

            return ConverterAdapter.ToClient(client);
        }

        public void SaveFeatures(IDictionary<string, object> features)
        {
            // A null or empty feature set returns without touching the repository.
            if (null == features || !features.Any())
            {
                return;
            }

            var settings = ConverterAdapter.FormatSettings(features);
            _settingsRepository.SaveSettings(settings);
        }

        public void SaveSettings(IDictionary<string, object> settings)
        {
            foreach (var feature in settings)
            {
                // Keys match case-insensitively; any key other than the two formats is ignored.
                switch (feature.Key.ToLower())
                {
                    case "dateformat":
                        _adapter.SetDateFormat(feature.Value.ToString());
                        break;
                    case "timeformat":
                        _adapter.SetTimeFormat(feature.Value.ToString());
                        break;
                }
            }
        }
    }
}
