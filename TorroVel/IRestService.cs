/*
 * Sends a named API action with optional string fields and awaits a JSON reply.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorroVel
{
    public interface IRestService
    {
        Task<JObject> Call(string action, Dictionary<string, string> data = null);
    }
}
