/*
 * Runs the whole program once with the argument "8" and checks its console output for a successful
 * login, the kitchen scene switch, beat and note judgements and the final score. It also checks
 * that nothing logged an exception or error. Host.Reset clears the shared host state first.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    public StartTests() { Host.Reset(); }

    [Fact]
    public void TheGameStartsPlaysItsNotesAndScores()
    {
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        // Console.Out is swapped for a StringWriter only around Main, and the finally block puts
        // the real writer back even if Main throws, so later tests still write to the console.
        try { Program.Main(new[] { "8" }); }
        finally { Console.SetOut(stdout); }
        string text = output.ToString();

        Assert.Contains("GPGS login successful: True", text);
        Assert.Contains("Scene change: Object KitchenReady Enabled", text);
        Assert.Contains("beat 9/3", text);
        Assert.Contains("Note0 (beat 4): Hot", text);
        Assert.Contains("Note0 (beat 4): Hit", text);
        Assert.Contains("Note2 (beat 8): Miss", text);
        Assert.Contains("score 100, stars 1", text);
        Assert.DoesNotContain("Exception:", text);
        Assert.DoesNotContain("Error:", text);
    }
}
