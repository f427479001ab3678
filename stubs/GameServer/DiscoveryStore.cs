// Stands in for the game's server: the discoverables players saved (player info, characters, and
// the guilds, leaderboards and underfire missions the shared models describe), by sink, type name
// and id, and the named queries the game runs over them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brivatec.Sdk;
using Brivatec.Sdk.Serializers;
using Newtonsoft.Json;

namespace GameServer
{
  internal sealed class DiscoveryStore
  {
    /// <summary>Most results one query gives when the game names no limit.</summary>
    private const int DEFAULT_LIMIT = 50;

    private readonly ISerializer _serializer;
    private readonly Dictionary<string, Dictionary<string, Entry>> _tables = new Dictionary<string, Dictionary<string, Entry>>();
    private readonly Random _random = new Random();

    public DiscoveryStore(ISerializer serializer)
    {
      _serializer = serializer;
    }

    /// <summary>
    /// Keeps the discoverable as it is now, serialized as the client reads it; later changes to the
    /// object do not show until it is saved again.
    /// </summary>
    public void Save(DiscoverySink sink, string id, IDiscoverable discoverable)
    {
      var data = _serializer.Serialize(discoverable);
      var copy = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data), discoverable.GetType());
      Table(sink, discoverable.GetType().Name)[id] = new Entry { Data = data, Value = copy };
    }

    public bool TryCreate(DiscoverySink sink, string id, IDiscoverable discoverable)
    {
      if (Table(sink, discoverable.GetType().Name).ContainsKey(id))
      {
        return false;
      }

      Save(sink, id, discoverable);
      return true;
    }

    /// <summary>The ids saved for a type in a sink.</summary>
    public List<string> Ids(DiscoverySink sink, string typeName)
    {
      return Table(sink, typeName).Keys.ToList();
    }

    /// <summary>The saved data of each id that has an entry, in the order asked.</summary>
    public List<byte[]> Get(DiscoverySink sink, string typeName, IEnumerable<string> ids)
    {
      var table = Table(sink, typeName);
      var results = new List<byte[]>();

      foreach (var id in ids)
      {
        Entry entry;
        if (id != null && table.TryGetValue(id, out entry))
        {
          results.Add(entry.Data);
        }
      }

      return results;
    }

    /// <summary>
    /// The queries the game names, with its parameters:
    /// GetByPlayerId(id, bucket); GetRandomPlayersActiveSince(unix ms); GetAll(bucket);
    /// GetByName(name) for a leaderboard; for guilds GetDefaultBucket(limit, min members,
    /// max members[, 'join type', 'purpose']) and GetByName / GetByNameType / GetByNameAmbition /
    /// GetByName2Param(limit, simplified name, level[, join type][, purpose]).
    /// An unknown query gives everything of the type.
    /// </summary>
    public List<byte[]> Query(DiscoverySink sink, string typeName, string queryName, string[] parameters)
    {
      var entries = Table(sink, typeName).Values.ToList();
      IEnumerable<Entry> results;

      switch (queryName)
      {
        case "GetByPlayerId":
          return Get(sink, typeName, parameters.Take(1));

        case "GetRandomPlayersActiveSince":
          {
            var since = Long(parameters, 0, 0);
            results = Shuffle(entries.Where(e => Field<long>(e, "LastOnlineTime") >= since)).Take(DEFAULT_LIMIT);
            break;
          }

        case "GetAll":
          {
            var bucket = parameters.Length > 0 ? parameters[0] : null;
            results = entries.Where(e => bucket == null || !HasField(e, "BucketId") || Field<string>(e, "BucketId") == bucket);
            break;
          }

        case "GetDefaultBucket":
          {
            var min = Long(parameters, 1, 0);
            var max = Long(parameters, 2, long.MaxValue);
            results = Shuffle(entries.Where(e =>
                Field<int>(e, "MemberCount") >= min && Field<int>(e, "MemberCount") <= max &&
                MatchesEnum(e, "JoinType", parameters, 3) && MatchesEnum(e, "Purpose", parameters, 4)))
              .Take((int)Long(parameters, 0, DEFAULT_LIMIT));
            break;
          }

        case "GetByName":
          if (parameters.Length == 1)
          {
            var nameField = entries.Count > 0 && HasField(entries[0], "LeaderboardName") ? "LeaderboardName" : "Name";
            results = entries.Where(e => Field<string>(e, nameField) == parameters[0]);
          }
          else
          {
            results = GuildsByName(entries, parameters, -1, -1);
          }
          break;

        case "GetByNameType":
          results = GuildsByName(entries, parameters, 3, -1);
          break;

        case "GetByNameAmbition":
          results = GuildsByName(entries, parameters, -1, 3);
          break;

        case "GetByName2Param":
          results = GuildsByName(entries, parameters, 3, 4);
          break;

        default:
          ServerLog.Warn(string.Format("Unknown discovery query {0} on {1}: everything given", queryName, typeName));
          results = entries;
          break;
      }

      return results.Select(e => e.Data).ToList();
    }

    /// <summary>
    /// The name is matched within the simplified name; a level of 0 or less sets no limit on the
    /// level requirement.
    /// </summary>
    private IEnumerable<Entry> GuildsByName(List<Entry> entries, string[] parameters, int joinTypeIndex, int purposeIndex)
    {
      var name = parameters.Length > 1 ? parameters[1] : string.Empty;
      var level = Long(parameters, 2, 0);

      return entries.Where(e =>
          (Field<string>(e, "SearchSimplifiedName") ?? string.Empty).Contains(name) &&
          (level <= 0 || Field<int>(e, "LevelRequirement") <= level) &&
          (joinTypeIndex < 0 || MatchesEnum(e, "JoinType", parameters, joinTypeIndex)) &&
          (purposeIndex < 0 || MatchesEnum(e, "Purpose", parameters, purposeIndex)))
        .Take((int)Long(parameters, 0, DEFAULT_LIMIT));
    }

    /// <summary>
    /// The parameter names the enum value by number or by name, quoted or not; a missing parameter
    /// or the value 0 (None) matches everything.
    /// </summary>
    private static bool MatchesEnum(Entry entry, string field, string[] parameters, int index)
    {
      if (parameters.Length <= index || !HasField(entry, field))
      {
        return true;
      }

      var value = entry.Value.GetType().GetField(field).GetValue(entry.Value);
      var text = parameters[index].Trim('\'', ' ');
      int number;
      object wanted;

      if (int.TryParse(text, out number))
      {
        wanted = number;
      }
      else if (Enum.TryParse(value.GetType(), text, true, out wanted))
      {
        wanted = Convert.ToInt32(wanted);
      }
      else
      {
        return true;
      }

      return (int)wanted == 0 || (int)wanted == Convert.ToInt32(value);
    }

    private static bool HasField(Entry entry, string field)
    {
      return entry.Value.GetType().GetField(field) != null;
    }

    private static T Field<T>(Entry entry, string field)
    {
      var info = entry.Value.GetType().GetField(field);
      return info != null ? (T)info.GetValue(entry.Value) : default(T);
    }

    private static long Long(string[] parameters, int index, long fallback)
    {
      long value;
      return parameters.Length > index && long.TryParse(parameters[index].Trim('\'', ' '), out value) ? value : fallback;
    }

    private List<Entry> Shuffle(IEnumerable<Entry> entries)
    {
      return entries.OrderBy(e => _random.Next()).ToList();
    }

    private Dictionary<string, Entry> Table(DiscoverySink sink, string typeName)
    {
      var key = sink + "/" + typeName;
      Dictionary<string, Entry> table;
      if (!_tables.TryGetValue(key, out table))
      {
        table = new Dictionary<string, Entry>();
        _tables[key] = table;
      }

      return table;
    }

    private sealed class Entry
    {
      public byte[] Data;
      public object Value;
    }
  }
}
