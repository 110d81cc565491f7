/*
 * A level parsed from JSON: the letter string queue, whose length is mapSize; the answer words as
 * given (wordsOrig) and with punctuation removed (words); the position of each kept letter in its
 * original word; and an optional trace string. ToJson writes back only queue and the cleaned
 * words.
 */
using System;

[Serializable]
public class LevelInfo
{
    public static char NULL_CHAR = '-';
    public static char SPACE_CHAR = ' ';
    public static string PUNCTUATION_SET = ".,!?;:/-\'\"";
    /// <summary>
    /// FromJson returns false if any cleaned word is longer than this.
    /// </summary>
    const int WORD_MAXI_LEN = 10;

    public string queue = string.Empty;
    public int level;
    public string[] wordsOrig;
    public string[] words;
    public int[][] charIndicesInOrig;
    public int mapSize;
    public string trace;   

    public LevelInfo()
    { }

    /// <summary>
    /// The result of FromJson is discarded; isExist stays false unless a non-empty queue was read.
    /// </summary>
    public LevelInfo(SimpleJSON.JSONNode leveljsn, int level = 0)
    {
        FromJson(leveljsn);
        this.level = level;
    }

    public LevelInfo(string leveljsn, int level = 0)
    {
        FromJson(leveljsn);
        this.level = level;
    }

    public bool isExist
    {
        get
        {
            return mapSize != 0;
        }
    }

    public bool FromJson(string leveljsn)
    {
        return FromJson(SimpleJSON.JSONNode.Parse(leveljsn));
    }

    public bool FromJson(SimpleJSON.JSONNode leveljsn)
    {
        if (leveljsn["queue"] == null) return false;
        // ToString on a string node returns it wrapped in JSON quotes, which Trim removes.
        queue = leveljsn["queue"].ToString().Trim('\"');
        mapSize = queue.Length;

        
        // words_seq takes precedence over words; if neither key exists, FromJson still returns
        // true and the word arrays stay null.
        if (leveljsn["words_seq"] != null)
        {
            wordsOrig = leveljsn["words_seq"].Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int n = wordsOrig.Length;
            if (n < 1) return false;

            words = new string[n];
            charIndicesInOrig = new int[n][];
            for (int i = 0; i < n; i++)
            {
                words[i] = string.Empty;
                string tmp = wordsOrig[i];
                System.Collections.Generic.List<int> lst = new System.Collections.Generic.List<int>();
                for (int j = 0; j < tmp.Length; j++)
                {
                    string tmpStr = tmp[j].ToString();
                    // Characters in PUNCTUATION_SET are dropped and the original index of each
                    // kept character is recorded: "don't" becomes "dont" with indices 0, 1, 2, 4.
                    if (!PUNCTUATION_SET.Contains(tmpStr))
                    {
                        words[i] += tmpStr;
                        lst.Add(j);
                    }
                }
                // Returning false here leaves queue already set and words and charIndicesInOrig
                // partly filled.
                if (words[i].Length > WORD_MAXI_LEN) return false;
                charIndicesInOrig[i] = lst.ToArray();
            }
        }
        else if (leveljsn["words"] != null)
        {
            int n = leveljsn["words"].Count;
            if (n < 1) return false;

            words = new string[n];
            wordsOrig = new string[n];
            charIndicesInOrig = new int[n][];
            for (int i = 0; i < n; i++)
            {
                wordsOrig[i] = leveljsn["words"][i];
                words[i] = wordsOrig[i];
                charIndicesInOrig[i] = new int[wordsOrig[i].Length];
                // Words from the plain array are kept unchanged, so each index maps to itself.
                for (int j = 0; j < wordsOrig[i].Length; j++ )
                    charIndicesInOrig[i][j] = j;
                if (words[i].Length > WORD_MAXI_LEN) return false;
            }
        }

        if (leveljsn["trace"] != null)
        {
            string tmp = leveljsn["trace"].Value;
            // One bracket is stripped from each end, then every trailing '#': "[ab##]" becomes
            // "ab".
            if (tmp.StartsWith("[")) tmp = tmp.Substring(1);
            if (tmp.EndsWith("]")) tmp = tmp.Substring(0, tmp.Length - 1);
            while (tmp.EndsWith("#")) tmp = tmp.Substring(0, tmp.Length - 1);
            trace = tmp;
        }

        return true;
    }

    public SimpleJSON.JSONNode ToJson()
    {
        SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse("{}");

        node["queue"] = queue;
        for (int i = 0; i < words.Length; i++)
        {
            node["words"][i] = words[i];
        }

        return node;
    }

    public override string ToString()
    {
        return ToJson().ToString();
    }
}
