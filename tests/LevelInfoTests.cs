/*
 * Checks that LevelInfo builds a level from a JSON entry in two forms: a plain "words" list, and a
 * "words_seq" sentence with a bracketed trace. It also checks that ToString writes JSON the
 * constructor reads back, and that FromJson refuses an entry without a queue or with an
 * eleven-letter word. The assembly attribute turns off parallel test runs for every test class.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LevelInfoTests
{
    [Fact]
    public void EachEntryFormBecomesTheBoardsLevel()
    {
        LevelInfo plain = new LevelInfo("{\"queue\":\"TAB\",\"words\":[\"AT\",\"BAT\",\"TAB\"]}", 7);
        Assert.Equal("TAB", plain.queue);
        Assert.Equal(3, plain.mapSize);
        Assert.Equal(new[] { "AT", "BAT", "TAB" }, plain.words);
        Assert.Equal(7, plain.level);

        // words_seq is split on spaces. words keeps only the letters, wordsOrig keeps the
        // punctuation, and charIndicesInOrig[1] maps TON's letters to positions 0, 1 and 2 of
        // "TON!". The trace loses its brackets and the trailing ##.
        LevelInfo seq = new LevelInfo("{\"queue\":\"NOTE\",\"words_seq\":\"NOTE, TON! ONE\",\"trace\":\"[First steps##]\"}");
        Assert.Equal(new[] { "NOTE", "TON", "ONE" }, seq.words);
        Assert.Equal(new[] { "NOTE,", "TON!", "ONE" }, seq.wordsOrig);
        Assert.Equal(new[] { 0, 1, 2 }, seq.charIndicesInOrig[1]);
        Assert.Equal("First steps", seq.trace);

        LevelInfo back = new LevelInfo(seq.ToString());
        Assert.Equal(seq.queue, back.queue);
        Assert.Equal(seq.words, back.words);
    }

    [Fact]
    public void AnEntryWithoutQueueOrWithALongWordIsRefused()
    {
        LevelInfo info = new LevelInfo();
        Assert.False(info.FromJson("{\"words\":[\"AT\"]}"));
        Assert.False(info.isExist);
        // Eleven letters is one more than the 2-to-10 limit the create screen reports in
        // PuzzleTests.
        Assert.False(new LevelInfo().FromJson("{\"queue\":\"ABCDEFGHIJK\",\"words\":[\"ABCDEFGHIJK\"]}"));
    }
}
