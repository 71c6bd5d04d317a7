/*
 * A file path with its creation time, both starting as empty strings.
 */
namespace Tortabex.Models
{
    public class NsipsUploadModel
    {
        public string creationTime { get; set; } = "";

        public string filePath { get; set; } = "";
    }
}
