/*
 * Builds SAS query strings signed with an account shared key, at account, container or blob scope.
 * Each scope has an overload that takes a raw connection string. That overload pulls the account
 * name and key out with the parsers here and forwards them to the overload that takes them
 * directly. Each signing overload fills an SDK builder, applies the permission flags, signs with a
 * StorageSharedKeyCredential and returns the query parameters as text.
 */
using System;
using System.Linq;
using Azure.Storage;
using Azure.Storage.Sas;

namespace DrabeRia.Azure.Storage.Blob
{
    public static class BlobHelper
    {
        public static string GetAccountKey(string connectionString)
        {
            // Splits on ';' and compares the lowercased part, so the prefix matches in any casing,
            // but the value keeps its original casing. The first match wins. A missing key throws
            // InvalidOperationException.
            var key = connectionString.Split(';').FirstOrDefault(x => x.ToLower().StartsWith("accountkey="));
            if (key == null)
                throw new InvalidOperationException("Cannot get account key from connection string");

            return key.Substring("accountkey=".Length);
        }

        public static string GetAccountName(string connectionString)
        {
            // Parses the same way as GetAccountKey: 'AccountName=acct;AccountKey=...' yields
            // 'acct'.
            var name = connectionString.Split(';').FirstOrDefault(x => x.ToLower().StartsWith("accountname="));
            if (name == null)
                throw new InvalidOperationException("Cannot get account name from connection string");

            return name.Substring("accountname=".Length);
        }

        public static string GetAccountSas(string connectionString, DateTimeOffset startsOn, DateTimeOffset expiry, AccountSasPermissions permissions)
        {
            return GetAccountSas(GetAccountName(connectionString), GetAccountKey(connectionString), startsOn, expiry, permissions);
        }

        public static string GetAccountSas(string accountName, string accountKey, DateTimeOffset startsOn, DateTimeOffset expiresOn, AccountSasPermissions permissions)
        {
            // Account-level SAS limited to the Blob service but covering every resource type
            // (service, container and object).
            var sasBuilder = new AccountSasBuilder
            {
                Services = AccountSasServices.Blobs,
                ResourceTypes = AccountSasResourceTypes.All,
                StartsOn = startsOn,
                ExpiresOn = expiresOn
            };
            sasBuilder.SetPermissions(permissions);

            var sharedKey = new StorageSharedKeyCredential(accountName, accountKey);
            var sasValue = sasBuilder.ToSasQueryParameters(sharedKey);

            return sasValue.ToString();
        }

        public static string GetContainerSas(string connectionString, string containerName, DateTimeOffset startsOn, DateTimeOffset expiry, BlobContainerSasPermissions permissions)
        {
            // The forwarded call puts the container name before the account name and key.
            return GetContainerSas(containerName, GetAccountName(connectionString), GetAccountKey(connectionString), startsOn, expiry, permissions);
        }

        public static string GetContainerSas(string containerName, string accountName, string accountKey, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobContainerSasPermissions permissions)
        {
            // Resource 'c' scopes the signature to the whole container, so no blob name is set.
            var sasBuilder = new BlobSasBuilder
            {
                BlobContainerName = containerName,
                Resource = "c",
                StartsOn = startsOn,
                ExpiresOn = expiresOn
            };
            sasBuilder.SetPermissions(permissions);

            var sharedKey = new StorageSharedKeyCredential(accountName, accountKey);
            var sasValue = sasBuilder.ToSasQueryParameters(sharedKey);

            return sasValue.ToString();
        }

        public static string GetBlobSas(string connectionString, string containerName, string blobPath, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobSasPermissions permissions)
        {
            return GetBlobSas(containerName, GetAccountName(connectionString), GetAccountKey(connectionString), blobPath, startsOn, expiresOn, permissions);
        }

        public static string GetBlobSas(string containerName, string accountName, string accountKey, string blobPath, DateTimeOffset startsOn, DateTimeOffset expiresOn, BlobSasPermissions permissions)
        {
            // Resource 'b' scopes the signature to the single blob named by blobPath in the
            // container.
            var sasBuilder = new BlobSasBuilder
            {
                BlobContainerName = containerName,
                BlobName = blobPath,
                Resource = "b",
                StartsOn = startsOn,
                ExpiresOn = expiresOn
            };
            sasBuilder.SetPermissions(permissions);

            var sharedKey = new StorageSharedKeyCredential(accountName, accountKey);
            var sasValue = sasBuilder.ToSasQueryParameters(sharedKey);

            return sasValue.ToString();
        }
    }
}
