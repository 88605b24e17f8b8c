/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using Newtonsoft.Json;
using System.Runtime.Caching;
using System.Net.Http;
using TelvoZo.V4;
using System.Timers;

namespace TelvoZo
{
    public class CacheBase
    {
        public CacheBase()
        {
        }
    }
}
