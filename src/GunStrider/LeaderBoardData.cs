using System.Collections.Generic;
using ProtoBuf;

namespace GunStrider
{
    /// <summary>
    /// One page of a ranking board; both boards are keyed by account id.
    /// </summary>
    [ProtoContract]
    public class LeaderBoardData
    {
        [ProtoContract]
        public class Item
        {
            [ProtoMember(1)] public UserInfo User;
            [ProtoMember(2)] public StageRecord Record;
        }

        [ProtoContract]
        public class Entry
        {
            [ProtoMember(1)] public int Rank;
            [ProtoMember(2)] public Item Item;
        }

        [ProtoMember(1)] public StageDifficulty Difficulty;
        [ProtoMember(2)] public Dictionary<string, Entry> Globals = new Dictionary<string, Entry>();
        [ProtoMember(3)] public Dictionary<string, Entry> Friends = new Dictionary<string, Entry>();
        // The player's own global rank; 0 when unranked.
        [ProtoMember(4)] public int MyRank2;
    }
}
