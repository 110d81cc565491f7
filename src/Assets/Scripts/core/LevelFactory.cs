/*
 * Builds level JSON for custom puzzles and searches a letter grid for words. FindWordPath serves
 * both grid checks. For each letter of a word it takes the first unused matching cell in row-major
 * order, with no adjacency rule, so a word is found whenever the grid holds enough of each of its
 * letters.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 盘面求解：字母可任意顺序选取，每格每词只用一次
/// </summary>
public static class LevelFactory
{
    const int WHEEL_MAX_SIZE = 7;

    /// 自建关卡：转盘放下每个单词要用的字母（每词每个字母只用一次），不足 size 个时补上单词里的字母，打乱；
    /// 转盘放不下（超过 7 个字母）时返回的关卡没有 queue
    public static string GenerateMap(int size, string[] words)
    {
        SimpleJSON.JSONNode node = SimpleJSON.JSONNode.Parse("{}");
        // For each word, a copy of the wheel absorbs the letters it already covers, and only the
        // rest are added. E.g. TEA adds T, E and A. EAT then adds nothing. TEE adds one E, since
        // the copy holds only one.
        List<char> letters = new List<char>();
        for (int i = 0; i < words.Length; i++)
        {
            node["words"][i] = words[i];
            List<char> rest = new List<char>(letters);
            for (int k = 0; k < words[i].Length; k++)
            {
                if (!rest.Remove(words[i][k]))
                {
                    letters.Add(words[i][k]);
                }
            }
        }
        // A wheel over seven letters gets no queue, and the JSON holds only the words.
        if (letters.Count > WHEEL_MAX_SIZE)
        {
            return node.ToString();
        }
        // Pads up to size by repeating random letters already on the wheel; a size at or below the
        // count adds nothing.
        while (letters.Count < size)
        {
            letters.Add(letters[Random.Range(0, letters.Count)]);
        }
        // Fisher-Yates shuffle; the int Random.Range excludes its upper bound, so i + 1 lets a
        // letter stay in place.
        for (int i = letters.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            char c = letters[i];
            letters[i] = letters[j];
            letters[j] = c;
        }
        node["queue"] = new string(letters.ToArray());
        return node.ToString();
    }

    /// 剩下的单词都拼不出来时卡住
    public static bool ifMapStuck(char[,] map, int mapSize, List<string> words)
    {
        // Not stuck as soon as any remaining word can be found; an empty list counts as stuck.
        for (int i = 0; i < words.Count; i++)
        {
            if (FindWordPath(words[i], map) != null)
            {
                return false;
            }
        }
        return true;
    }

    /// 每个单词在盘面上的一条拼写路径（新手引导的小手沿此移动）
    public static void GetSimpleLevelSolutionEntrance(ref List<List<CharVector2>> sln, string[] words, char[,] map, int mapSize)
    {
        sln.Clear();
        for (int i = 0; i < words.Length; i++)
        {
            List<CharVector2> path = FindWordPath(words[i], map);
            // One entry per word, empty when the word cannot be found, so sln[i] stays aligned
            // with words[i].
            sln.Add(path != null ? path : new List<CharVector2>());
        }
    }

    private static List<CharVector2> FindWordPath(string word, char[,] map)
    {
        int rows = map.GetLength(0);
        int cols = map.GetLength(1);
        bool[,] used = new bool[rows, cols];
        List<CharVector2> path = new List<CharVector2>();

        for (int k = 0; k < word.Length; k++)
        {
            CharVector2 cell = null;
            // The outer loop stops once a cell is taken; the inner break ends the row scan. Each
            // cell is used at most once per word.
            for (int x = 0; x < rows && cell == null; x++)
            {
                for (int y = 0; y < cols; y++)
                {
                    if (!used[x, y] && map[x, y] != LevelInfo.NULL_CHAR && map[x, y] == word[k])
                    {
                        used[x, y] = true;
                        cell = new CharVector2(x, y);
                        break;
                    }
                }
            }
            if (cell == null)
            {
                // One missing letter fails the whole word, e.g. TEE on a grid with only one E.
                return null;
            }
            path.Add(cell);
        }
        return path;
    }
}
