using System.Collections.Generic;

namespace RalbeVex.Public
{
    public class FBFriend
    {
        public string fbId;
        public string name;
        public string picUrl;
        // values from the game's server by key, e.g. "Level"
        public Dictionary<string, string> property = new Dictionary<string, string>();
    }
}
