/*
 * Runs each named assembly's entry point with console output captured and restores the console in
 * the finally block. The test expects exactly two "TestLongMultiply" lines, followed by a last
 * line that parses as a positive number.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public class ProgramTests {
    [Theory]
    [InlineData("001_part")]
    [InlineData("002_part")]
    public void ProgramPrintsTwoPassesWithoutErrorsAndTheSeconds(string assembly) {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try {
            Assembly.Load(assembly).EntryPoint.Invoke(null, null);
        } finally {
            Console.SetOut(console);
        }
        var lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "TestLongMultiply", "TestLongMultiply" }, lines[..^1]);
        Assert.True(double.Parse(lines[^1]) > 0);
    }
}
