/*
 * Pairs an in-memory stream with a name string, both set by the constructor and settable
 * afterwards.
 */
using System.IO;

namespace Tortabex.Service
{
    class MsNameModel
    {
        public MemoryStream Ms { get;set; }
        public string Name { get; set; }
        public MsNameModel(MemoryStream fromMs, string fromName)
        {
            Ms = fromMs;
            Name = fromName;
        }
    }
}
