/*
 * A success flag with an error message, read together as one result.
 */
namespace Tortabex.Models
{
    public class UploadLogResult
    {
        public bool result { get; set; }

        public string errorMessage { get; set; }
    }
}
