using System.Collections.Generic;

/// <summary>
/// 盘面求解：字母可任意顺序选取，每格每词只用一次
/// </summary>
public static class LevelFactory
{
    /// 剩下的单词都拼不出来时卡住
    public static bool ifMapStuck(char[,] map, int mapSize, List<string> words)
    {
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
                return null;
            }
            path.Add(cell);
        }
        return path;
    }
}
