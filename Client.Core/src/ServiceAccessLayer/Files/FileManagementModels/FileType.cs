/*
 * File kinds; Embedded is explicitly zero, so Original is one and Attachment two.
 */
using Newtonsoft.Json;

namespace Client.Core.ServiceAccessLayer.Files.FileManagementModels
{
    public enum FileType
    {
        Embedded = 0,
        Original,
        Attachment
    };
}
