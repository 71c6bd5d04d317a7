/*
 * Carries a function name and one parameter object of id, message, url and timestamp strings, any
 * of which may be absent.
 */
namespace Tortabex.Models
{
    public class JSCallNativeModel
    {
        public string funcName { get; set; }

        public ParamsModel parameter { get; set; }
    }

    public class ParamsModel
    {
        public string id { get; set; }

        public string message { get; set; }

        public string url { get; set; }

        public string timestamp { get; set; }
    }
}
