/*
 * Covers creating and fetching puzzles through HostRun, optionally against a Server from
 * HostRun.StartServer. Typed words are cleaned and previewed on a wheel. Sending logs a
 * createpuzzle line with the puzzle id, and fetching that id from a fresh data folder plays the
 * puzzle. Texts collects one-character field values from a printed screen, which gives the wheel
 * letters used to build swipes. One test calls LevelFactory.GenerateMap directly to check the
 * wheel and map size it builds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

// Issue 10: create a puzzle and share its id; fetch a puzzle by id and play it (with the server stand-in).
public class PuzzleTests
{
    /// <summary>
    /// Opens the create screen, types three words and sends them; the screen after the send, s[3],
    /// shows the id.
    /// </summary>
    static readonly string[] Create = { "tap btn_CreatePuzzle", "type CreateInputField tea eat ate", "tap btn_CreatePuzzleSend" };

    // The screen printed at the start (0) and after each command (1..n).
    static string[] Play(string dataDir, Server server, params string[] commands)
    {
        // Nothing is skipped: element 0 is the start screen and element k follows the k-th
        // command. With a null server no base url is passed.
        return HostRun.Run(dataDir, server == null ? null : server.BaseUrl, commands).Split("\n> ");
    }

    static string Texts(string screen, string name)
    {
        // Only one-character values match (.), so for a three-letter wheel Texts(s,
        // "characterText") yields three letters in printed order.
        return string.Concat(Regex.Matches(screen, name + "=\"(.)\"").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public void TypedWordsArePreviewedOnTheWheelAndSendingShowsThePuzzleID()
    {
        using (Server server = HostRun.StartServer())
        {
            string[] s = Play(HostRun.NewDataDir(), server, Create);
            Assert.Contains("InputText=\"TEA EAT ATE\"", s[2]);
            // TEA, EAT and ATE share one set of letters, so the sorted wheel is just AET.
            Assert.Equal("AET", string.Concat(Texts(s[2], "characterText").OrderBy(c => c)));
            Assert.Contains("btn_Recreate btn_CreatePuzzleSend", s[2]);
            string id = Regex.Match(s[3], "PuzzleIDText=\"PUZZLE ID: (\\w+)\"").Groups[1].Value;
            Assert.Contains("btn_Facebook btn_Twitter btn_Email btn_SMS", s[3]);
            // The server logs the words sorted, ATE before EAT before TEA.
            Assert.Contains(server.Log, l => l.StartsWith("createpuzzle " + id + " ") && l.Contains("\"words\":[\"ATE\",\"EAT\",\"TEA\"]"));
        }
    }

    [Fact]
    public void ATooLongWordAndAnEmptyInputShowTheirErrors()
    {
        // An input with an eleven-letter word shows CreatePuzzle3 without a send button; an empty
        // input shows CreatePuzzle2 and no wheel.
        string[] s = Play(HostRun.NewDataDir(), null, "tap btn_CreatePuzzle", "type CreateInputField go abcdefghijk", "type CreateInputField ");
        Assert.Contains("CreatePuzzle3=\"Each word needs 2 to 10 letters.\"", s[2]);
        Assert.DoesNotContain("btn_CreatePuzzleSend", s[2]);
        Assert.Contains("CreatePuzzle2=\"Type words of 2 to 10 letters, separated by spaces.\"", s[3]);
        Assert.DoesNotContain("characterText", s[3]);
    }

    [Fact]
    public void AFetchedPuzzleIsPlayedToTheWinAndLeadsToCreatingOne()
    {
        using (Server server = HostRun.StartServer())
        {
            // CAT and ACT are words of the game's dictionary; TCA is not
            string created = Play(HostRun.NewDataDir(), server, "tap btn_CreatePuzzle", "type CreateInputField cat act tea", "tap btn_CreatePuzzleSend")[3];
            string id = Regex.Match(created, "PUZZLE ID: (\\w+)").Groups[1].Value;
            string wheel = Texts(created, "characterText");
            // Indices come from the creating screen's wheel. The fetched board shows the same
            // wheel (checked below), so they pick the same letters.
            string[] swipes = new[] { "CAT", "ACT", "TCA", "TEA" }.Select(w => "swipe " + string.Join(" ", w.Select(c => wheel.IndexOf(c)))).ToArray();

            // The id is typed lowercased and still fetches the puzzle.
            string[] s = Play(HostRun.NewDataDir(), server, new[] { "tap btn_FetchPuzzle", "type PuzzleIDInputField " + id.ToLower(), "tap btn_FetchPuzzleGo" }
                .Concat(swipes).Concat(new[] { "tap btn_CreateYourOwn" }).ToArray());
            Assert.Contains("[PlayGroundScreen PlayGroundScreen]", s[3]);
            Assert.Contains("TitleText=\"Friend's Puzzle\"", s[3]);
            Assert.Equal(wheel, Texts(s[3], "Character"));
            // s[6] follows the third swipe: TCA is refused with Error.
            Assert.Contains("sounds: OnClickCB/1 OnClickCB/1 OnClickCB/1 Error", s[6]);
            // TEA, the last swipe, wins the puzzle, and the server counts one pass.
            Assert.Contains("FinishCreatePuzzle1=\"You solved your friend's puzzle!\"", s[7]);
            Assert.StartsWith("tap btn_CreateYourOwn\n[CreatePuzzleScreen CreatePuzzleScreen]", s[8]);
            Assert.Contains("passpuzzle " + id + " passes: 1", server.Log);
        }
    }

    [Fact]
    public void AFetchedOneWordPuzzleFillsItsRowWhenSolved()
    {
        using (Server server = HostRun.StartServer())
        {
            string created = Play(HostRun.NewDataDir(), server, "tap btn_CreatePuzzle", "type CreateInputField cat", "tap btn_CreatePuzzleSend")[3];
            string id = Regex.Match(created, "PUZZLE ID: (\\w+)").Groups[1].Value;
            string wheel = Texts(created, "characterText");
            string[] s = Play(HostRun.NewDataDir(), server, "tap btn_FetchPuzzle", "type PuzzleIDInputField " + id, "tap btn_FetchPuzzleGo",
                "swipe " + string.Join(" ", "CAT".Select(c => wheel.IndexOf(c))));
            Assert.Contains("Letter=\"C\"  Letter=\"A\"  Letter=\"T\"", s[4]);
            // A solved one-word puzzle fills C, A and T and ends on OnCBToHP rather than Error.
            Assert.Contains("sounds: OnClickCB/1 OnClickCB/1 OnClickCB/1 OnCBToHP/1", s[4]);
        }
    }

    [Fact]
    public void FetchingAnUnknownIDShowsItsMessage()
    {
        using (Server server = HostRun.StartServer())
        {
            // An unknown id keeps FetchPuzzleDialog open with its message, and the server logs the
            // miss.
            string[] s = Play(HostRun.NewDataDir(), server, "tap btn_FetchPuzzle", "type PuzzleIDInputField ZZZZ", "tap btn_FetchPuzzleGo");
            Assert.Contains("[FetchPuzzleDialog FetchPuzzleDialog]", s[3]);
            Assert.Contains("Message=\"There is no puzzle with this ID.\"", s[3]);
            Assert.Contains("fetchpuzzle ZZZZ unknown", server.Log);
        }
    }

    [Fact]
    public void TheCreatedPuzzleIsSharedByEmailThroughTheShareSheet()
    {
        using (Server server = HostRun.StartServer())
        {
            string dir = HostRun.NewDataDir();
            // "share ok" answers the share sheet that btn_Email opened. The sheet's line carries
            // the subject, the body with the id, and the path of the image saved under images in
            // the data folder.
            string[] s = Play(dir, server, Create.Concat(new[] { "tap btn_Email", "share ok" }).ToArray());
            string id = Regex.Match(s[3], "PUZZLE ID: (\\w+)").Groups[1].Value;
            string pic = Path.Combine(dir, "images", "create_puzzle_share_pic.png");
            Assert.Contains("share sheet: ShareWithEMail: Can you solve my word puzzle? | I made a word puzzle for you! Open the game, tap FIND PUZZLE and enter the ID " + id + ".", s[4]);
            Assert.Contains("http://share.example/nfs/", s[4]);
            Assert.Contains(pic, s[4]);
            Assert.True(File.Exists(pic));
            Assert.Contains("device: shared: ShareWithEMail", s[5]);
        }
    }

    static bool Spells(string queue, string word)
    {
        var rest = queue.ToList();
        // Each word letter removes one copy from the queue, so a letter needed twice must appear
        // twice. A failed Remove makes All false.
        return word.All(c => rest.Remove(c));
    }

    [Fact]
    public void GenerateMapPutsEveryWordOnAWheelOfAtLeastSizeLetters()
    {
        string[] words = { "SEE", "TEA", "EAT" };
        // For sizes 2 to 7 the map size is never below 5, every word can be spelled from the
        // queue, and no letter outside S, E, A, T is added.
        for (int size = 2; size <= 7; size++)
        {
            LevelInfo level = new LevelInfo(LevelFactory.GenerateMap(size, words));
            Assert.Equal(Math.Max(size, 5), level.mapSize);
            Assert.Equal(words, level.words);
            Assert.All(words, w => Assert.True(Spells(level.queue, w), w + " on " + level.queue));
            Assert.All(level.queue, c => Assert.Contains(c, "SEAT"));
        }
        Assert.Equal("AA", new LevelInfo(LevelFactory.GenerateMap(2, new[] { "A" })).queue);
        // BREAD and DOUGH together give no level.
        Assert.False(new LevelInfo(LevelFactory.GenerateMap(3, new[] { "BREAD", "DOUGH" })).isExist);
    }

    [Fact]
    public void TheCreateScreenKeepsLettersAndSingleSpacesAndChecksTheLengths()
    {
        // s[2] to s[6] follow the five typings. "ta3p,  pat!" keeps only letters and single
        // spaces, upper-cased, as TAP PAT on three wheel letters. "a cat" shows ACAT, and "GO I"
        // gets the length error.
        string[] s = Play(HostRun.NewDataDir(), null, "tap btn_CreatePuzzle", "type CreateInputField ta3p,  pat!", "type CreateInputField a cat",
            "type CreateInputField go i", "type CreateInputField " + string.Concat(Enumerable.Repeat("ab ", 25)), "type CreateInputField bread dough");
        Assert.Contains("InputText=\"TAP PAT\"", s[2]);
        Assert.Equal(3, Texts(s[2], "characterText").Length);
        Assert.Contains("btn_CreatePuzzleSend", s[2]);
        Assert.Contains("InputText=\"ACAT\"", s[3]);
        Assert.Contains("InputText=\"GO I\"  CreatePuzzle3=\"Each word needs 2 to 10 letters.\"", s[4]);
        // Twenty-five "ab" words and "bread dough" both trip the too-many-letters message, and the
        // send button goes away.
        Assert.Contains("CreatePuzzle4=\"Too many letters for one puzzle", s[5]);
        Assert.Contains("CreatePuzzle4=\"Too many letters for one puzzle", s[6]);
        Assert.DoesNotContain("btn_CreatePuzzleSend", s[6]);
    }
}
