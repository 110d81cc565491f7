/*
 * Loads the comma-separated word list once into an upper-case set, keeping words of three or more
 * letters. Extra words found are kept per level in one list, cached for one level at a time.
 * Checking or saving for a different level first reloads that level's saved list. Saving appends
 * the word and writes the whole list back. Both static properties are shared by all instances, and
 * the button flag, once saved, stays true.
 */
using System;
using System.Collections.Generic;
using RalbeVex.Public;

// 答案词语管理类: dictionary of answer words (3+ letters) and the extra (hidden) words found per level
public class AnswerWordsMgr
{
    // 存储数据的分类和键
    private const string HIDDEN_WORDS_RECORDER = "hiddenwordsrecorder";
    private const string KEY_SHOW_ANSWER_BTN = "IsShowAnswerBtn";

    // extra words found in the loaded level
    public static int LoadAnswerWordsCount { get; private set; }

    public static bool IsShowAnswerBtn { get; private set; }

    // 词语列表
    private HashSet<string> wordsSet = new HashSet<string>();
    // 读取到的词语列表
    private List<string> loadHiddenWordsList = new List<string>();
    private string loadedLevel;

    // 初始化
    public void Init()
    {
        // E.g. "cat, Dog,at" yields CAT and DOG; AT is dropped as too short.
        string w = AY_File.ReadFromResources("Data/answerwords");
        foreach (string word in w.Split(','))
        {
            string trimmed = word.Trim().ToUpperInvariant();
            if (trimmed.Length >= 3)
            {
                wordsSet.Add(trimmed);
            }
        }
        IsShowAnswerBtn = AY_Data.GetBool("apprecorder", KEY_SHOW_ANSWER_BTN, false);
    }

    // 判断是否有效的答案词语
    public bool IsValidAnswerWords(string word)
    {
        // Both sides are upper-cased, so the lookup ignores case.
        return !string.IsNullOrEmpty(word) && wordsSet.Contains(word.ToUpperInvariant());
    }

    // 0: a new extra word of the level, 1: already found in the level, 2: not a word
    public int IsValidHideWords(string word, string level)
    {
        if (!IsValidAnswerWords(word))
        {
            return 2;
        }
        // The saved list is read only when the level changes; repeated checks in one level use the
        // cached list.
        if (loadedLevel != level)
        {
            LoadHiddenWord(level);
        }
        // Found words are compared as given, without upper-casing, so callers must pass words in
        // the casing they were saved with.
        return loadHiddenWordsList.Contains(word) ? 1 : 0;
    }

    public void SaveHiddenWords(string word, string level)
    {
        if (loadedLevel != level)
        {
            LoadHiddenWord(level);
        }
        if (loadHiddenWordsList.Contains(word))
        {
            return;
        }
        loadHiddenWordsList.Add(word);
        LoadAnswerWordsCount = loadHiddenWordsList.Count;
        // Writes the full list for the level each time, e.g. after CAT then DOG the stored value
        // is "CAT,DOG".
        AY_Data.SetString(HIDDEN_WORDS_RECORDER, level, string.Join(",", loadHiddenWordsList.ToArray()), true);
    }

    public void LoadHiddenWord(string level)
    {
        loadedLevel = level;
        loadHiddenWordsList.Clear();
        string saved = AY_Data.GetString(HIDDEN_WORDS_RECORDER, level, string.Empty);
        // RemoveEmptyEntries makes a never-saved level, read with its empty default, load as an
        // empty list instead of one empty word.
        loadHiddenWordsList.AddRange(saved.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        LoadAnswerWordsCount = loadHiddenWordsList.Count;
    }

    // the extra words button shows from now on
    public static void SaveIsShowBtnState()
    {
        IsShowAnswerBtn = true;
        AY_Data.SetBool("apprecorder", KEY_SHOW_ANSWER_BTN, true, true);
    }
}
