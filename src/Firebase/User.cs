using System;
using System.Collections.Generic;

namespace Firebase
{
    /// <summary>
    /// A user's level and age, written whole under users/name by UIHandler.
    /// </summary>
    [Serializable]
    public class User
    {
        public int level;
        public string age;

        public User(int level, string age)
        {
            this.level = level;
            this.age = age;
        }
    }

    /// <summary>
    /// One score, written under scores and user-scores in one update by UIHandler.
    /// </summary>
    public class LeaderBoardEntry
    {
        public string uid;
        public int score;

        public LeaderBoardEntry(string uid, int score)
        {
            this.uid = uid;
            this.score = score;
        }

        public Dictionary<string, Object> ToDictionary()
        {
            Dictionary<string, Object> result = new Dictionary<string, Object>();
            result["uid"] = uid;
            result["score"] = score;
            return result;
        }
    }
}
