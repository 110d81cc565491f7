/*
 * Holds the words read from the comma-separated Data/hintwords resource and answers two queries on
 * them: whether a string is exactly one of the words, and which word of a given length can be
 * spelled from a set of letters.
 */
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RalbeVex.Public;
using SimpleJSON;
using UnityEngine;

// 提示词语管理类
public class HintWordsMgr
{
    public static int LoadHideWordsCount = 0;
    // 存储数据的键
    public const string HINTWORDS = "hintwords";

    public static bool isShowHideBtn = false;

    // 词语列表
    private List<string> wordsList = new List<string>();
    // 读取到的词语列表
    private List<string> LoadHideWordsList = new List<string>();

    // 初始化
    public void Init()
    {
        // Entries are split on commas only, with no trimming, and each call to Init appends them
        // to the list again.
        string w = AY_File.ReadFromResources("Data/hintwords");

        string[] htWords = w.Split(',');
        for (int i = 0; i < htWords.Length; i++)
        {
            wordsList.Add(htWords[i]);
        }
    }


    // 判断是否有效的提示词语
    public bool IsValidHintWords(string str)
    {
        bool mark = false;
        for (int i = 0; i < wordsList.Count; i++)
        {
            // The loop keeps scanning after a match; the result only says whether any entry equals
            // str.
            if (str.Length == wordsList[i].Length && str.Equals(wordsList[i]))
            {
                mark = true;
            }
        }
        return mark;
    }

    // 取得下一个提示词语
    public string NextHintWord(int length, string map, int index = 0)
    {
        string nextWords = null;
        int pos = 0;
        char[] mapToCharArray = new char[map.Length];
        for (int i = 0; i < wordsList.Count; i++)
        {
            if (wordsList[i].Length == length)
            {
                // A fresh copy of map for each candidate, because matched letters are overwritten
                // with '-' so that each map letter is used once: map "tacx" spells "cat" but not
                // "tat".
                mapToCharArray = map.ToCharArray();
                int tempCount = 0;
                for (int k = 0; k < length; k++)
                {
                    for (int l = 0; l < mapToCharArray.Length; l++)
                    {
                        if (wordsList[i][k] == mapToCharArray[l])
                        {
                            tempCount++;
                            mapToCharArray[l] = '-';
                            break;
                        }
                    }
                }
                if (tempCount == length)
                {
                    // index picks the index-th spellable word in list order, 0 for the first; if
                    // there are fewer, null is returned.
                    if (pos == index)
                    {
                        nextWords = wordsList[i];
                        break;
                    }
                    pos++;
                }
            }
        }

        return nextWords;
    }
}
