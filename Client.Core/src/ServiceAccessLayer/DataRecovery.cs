/*
 * Uploads a compressed copy of a local directory to blob storage so the data can be recovered. A
 * write-capable container URL with a shared access signature is first requested from the API's
 * unauthenticated endpoint and cached on the instance. The directory is then zipped into the temp
 * directory under a random Guid name. The bytes are sent as 2 MiB blocks and committed with a
 * block list in the same order. Any failure is logged and reported as false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Client.Core.Extensions;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.WebServices;
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer
{
    public class DataRecovery
    {
        /// <summary>
        /// Container URL including its signature query; null until the first successful request,
        /// and reused for later uploads by the same instance.
        /// </summary>
        private string blobContainerSasUri;

        private Uri dataRecoveryUrl
        {
            get
            {
                var builder = new UriBuilder(Services.Get<Uris>().ApiUrl);
                builder.AppendPathAndQuery("/NoAuth.svc/DataRecoveryEndpoint");
                return builder.Uri;
            }
        }

        private FileManager fileManager => Services.Get<FileManager>();

        private HttpClientManager httpClientManager => Services.Get<HttpClientManager>();

        public DataRecovery()
        {
        }

        public async Task<bool> RecoverData(GfDirectory dir)
        {
            try
            {
                await GetBlobContainerUrl();
                string fileName = Guid.NewGuid() + ".zip";
                string blobName = fileName;
                // The zip is written to the Temp directory under fileName, which is where the next
                // line reads it back from.
                var compress = await fileManager.CompressDirectory(fileName, dir);

                if (compress)
                {
                    byte[] zipContent = await fileManager.GetFileBytes(fileName, GfDirectory.Temp);
                    await UploadBlob(blobName, zipContent);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException($"Data recovery error", ex);
                return false;
            }
        }

        private async Task GetBlobContainerUrl()
        {
            if (blobContainerSasUri == null)
            {
                var services = Services.Get<CredentialStore>();
                // Identifies the device's client and employee, sending "none" for either one that
                // is not known yet.
                var data = new { clientId = services.Client != null ? services.Client.Id.ToString() : "none", employeeId = services.CurrentUser != null ? services.CurrentUser.Id.ToString() : "none" };
                var request = new HttpRequestMessage
                {
                    RequestUri = dataRecoveryUrl
                };
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                request.Method = HttpMethod.Post;

                string body = JsonConvert.SerializeObject(data);

                request.Content = new StringContent(body, Encoding.UTF8, "application/json");

                var response = await httpClientManager.SendRequestExpectingStringContent(request, HttpCompletionOption.ResponseContentRead);
                // The body is expected to be a JSON string; any other JSON value gives null, so
                // the URL is requested again next time.
                blobContainerSasUri = JsonConvert.DeserializeObject(response.Content) as string;
            }
        }

        private async Task UploadBlob(string blobName, byte[] data)
        {
            string SharedAccessSignature = new Uri(blobContainerSasUri).Query;
            var baseBlobSasUri = blobContainerSasUri.Substring(0, blobContainerSasUri.Length - SharedAccessSignature.Length);

            // Keep track of the Block IDs as you will need to commit the block list.
            var blockIds = new System.Collections.Generic.List<string>();

            // 2 MiB per block: 5 MiB of data becomes blocks "0000", "0001" and "0002", the last
            // holding 1 MiB. Empty data sends no blocks and commits an empty list.
            var blockSize = 1024 * 1024 * 2;
            int blockIterator = 0;
            int pos = 0;

            while (pos < data.Length)
            {
                // Set block ID as a Base64 string.
                var blockId = blockIterator.ToString("d4");             // 0,1,2..  converted to strings ("0000","0001","0002"..)
                blockIds.Add(blockId);

                var putBlockUri = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}{2}&comp=block&blockid={3}", baseBlobSasUri, blobName, SharedAccessSignature, Convert.ToBase64String(Encoding.UTF8.GetBytes(blockId)));

                var request = (HttpWebRequest)WebRequest.Create(putBlockUri);
                request.Method = "PUT";

                using (var stream = await request.GetRequestStreamAsyncWorking())
                {
                    // Writes the smaller of one block and the bytes remaining from pos.
                    stream.Write(data, pos, (pos + blockSize > data.Length) ? data.Length - pos : blockSize);
                }

                // The response body is unused; an error status surfaces as an exception from the
                // request and ends RecoverData with false.
                using (var resp = await request.GetResponseAsyncWorking())
                {
                   
                }

                blockIterator++;
                pos += blockSize;
            }

            // Put Block List request is authenticated with the SAS too.
            var requestPayLoadTemplate = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><BlockList>{0}</BlockList>";
            var blockIdXmlTemplate = "<Latest>{0}</Latest>";

            StringBuilder stringBuilder = new StringBuilder();

            foreach (var item in blockIds)
            {
                // Each id is listed as Latest in upload order, which fixes the order of the blocks
                // in the committed blob.
                stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, blockIdXmlTemplate, Convert.ToBase64String(Encoding.UTF8.GetBytes(item)));
            }

            var requestPayLoad = string.Format(System.Globalization.CultureInfo.InvariantCulture, requestPayLoadTemplate, stringBuilder.ToString());
            int contentLengthForCommitBlockList = Encoding.UTF8.GetByteCount(requestPayLoad);

            var putBlockListUri = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}{2}&comp=blockList", baseBlobSasUri, blobName, SharedAccessSignature);

            var req = (HttpWebRequest)WebRequest.Create(putBlockListUri);
            req.Method = "PUT";

            using (var stream = await req.GetRequestStreamAsyncWorking())
            {
                stream.Write(Encoding.UTF8.GetBytes(requestPayLoad), 0, contentLengthForCommitBlockList);
            }

            using (var result = await req.GetResponseAsyncWorking())
            {
            }
        }
    }
}
