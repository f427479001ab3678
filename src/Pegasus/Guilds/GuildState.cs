using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pegasus.Model.Guilds;
using Pegasus.UX;
using UnityEngine;
using UnityEngine.Networking;

namespace Pegasus.Guilds
{
    /// <summary>
    /// Uninitialized is zero and so the default, distinct from None, which means no guild.
    /// </summary>
    public enum GuildState
    {
        Uninitialized, // No Ged Selected
        None, // Player Not in a guild

        Loading, // Currently getting guild information
        Creating, // in process of creating a guild
        Joining, // In the process of joining a guild
        Leaving, // In the process of leaving a guild
        Normal, // Player is in a guild
    }
}
