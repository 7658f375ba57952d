/*
 * Tests single rules on their own, without a poll cycle: how appending to an output file adds,
 * replaces or drops its header line, the VI calculations against the shipped VITable.json,
 * significant-figure formatting, the settings load event, blacklist pruning and the service loop's
 * timeout. File-writing tests work in a fresh WorkingFolder.
 */
using FlowHubCommon;
using FlowHubCommon.Models;
using ResultsRetrieval;

namespace FlowHub.Tests;

/// <summary>
/// In the WorkingFolder collection because several tests here change the current directory.
/// </summary>
[Collection(nameof(WorkingFolder))]
public class RulesTests
{
    [Fact]
    public void SamplesOutputAddsReplacesAndRemovesTheHeaderLine()
    {
        using WorkingFolder folder = new();
        List<string> fields = ["Name", "Viscosity"];
        // a.csv has no header, b.csv an outdated one, c.csv one that an empty header must remove,
        // and d.csv a CRLF data line.
        File.WriteAllText("a.csv", "Oil A,1.00\n");
        File.WriteAllText("b.csv", "Name,\nOil A,1.00\n");
        File.WriteAllText("c.csv", "Name,\nOil A,1.00\n");
        File.WriteAllText("d.csv", "Name,Viscosity,\nOil A,1.00\r\n");

        // When the header passed is empty the existing one is removed, as c.csv shows; otherwise
        // it is added or replaced.
        Assert.True(SamplesOutput.AppendToFile("a.csv", "Oil B,2.00\n", "Name,Viscosity,\n", fields));
        Assert.True(SamplesOutput.AppendToFile("b.csv", "Oil B,2.00\n", "Name,Viscosity,\n", fields));
        Assert.True(SamplesOutput.AppendToFile("c.csv", "Oil B,2.00\n", "", fields));
        Assert.True(SamplesOutput.AppendToFile("d.csv", "Oil B,2.00\r\n", "Name,Viscosity,\n", fields));
        // Holding c.csv with FileShare.None makes AppendToFile fail and return false, leaving the
        // content from the earlier call.
        using (new FileStream("c.csv", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.False(SamplesOutput.AppendToFile("c.csv", "Oil C,3.00\n", "", fields));
        }

        Assert.Equal(["Name,Viscosity,", "Oil A,1.00", "Oil B,2.00"], File.ReadAllLines("a.csv"));
        Assert.Equal(["Name,Viscosity,", "Oil A,1.00", "Oil B,2.00"], File.ReadAllLines("b.csv"));
        Assert.Equal(["Oil A,1.00", "Oil B,2.00"], File.ReadAllLines("c.csv"));
        // ReadAllText checks line endings exactly: the matching LF header stays and the appended
        // CRLF row keeps its own ending.
        Assert.Equal("Name,Viscosity,\nOil A,1.00\r\nOil B,2.00\r\n", File.ReadAllText("d.csv"));
    }

    [Fact]
    public void CalculateRequestedViscGivesBackTheMeasuredPair()
    {
        // When the requested temperature equals a measured one, that measurement comes back: 40
        // gives 73.3 and 100 gives 8.86.
        Assert.Equal(73.3, VICalculations.CalculateRequestedVisc(8.86, 73.3, 100, 40, 40));
        Assert.Equal(8.86, VICalculations.CalculateRequestedVisc(8.86, 73.3, 100, 40, 100));
    }

    [Fact]
    public void CalculateVIUsesTheTableRowsBetweenThemAndTheFormulaAbove70AndNaNOutsideTheTable()
    {
        // The table file is copied next to the test assembly and read with System.Text.Json.
        VITable table = System.Text.Json.JsonSerializer.Deserialize<VITable>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VITable.json")))!;

        Assert.Equal(50, VICalculations.CalculateVI(10, 115.285, table));
        Assert.Equal(192, VICalculations.CalculateVI(10, 50, table));
        Assert.Equal(92, VICalculations.CalculateVI(8.86, 73.3, table));
        // 80 is above 70, where the formula replaces table rows.
        Assert.Equal(50, VICalculations.CalculateVI(80, 4116.14, table));
        // 1.5 falls outside the table, so the result is NaN rather than a number.
        Assert.True(double.IsNaN(VICalculations.CalculateVI(1.5, 10, table)));
    }

    [Fact]
    public void SignificantDigitsRoundsAndWritesThatManyFigures()
    {
        Assert.Equal(1235, SignificantDigits.Round(1234.5678, 4));
        Assert.Equal(0.00123, SignificantDigits.Round(0.00123456, 3));
        Assert.Equal("30.08", SignificantDigits.Round(30.08493, 4).ToString(System.Globalization.CultureInfo.InvariantCulture));
        // ToString writes in the current culture, so the expected text is built the same way.
        Assert.Equal(2.5.ToString("0.00"), SignificantDigits.ToString(2.5, 3));
        Assert.Equal(0.0012.ToString("0.0000"), SignificantDigits.ToString(0.0012345, 2));
        // Round gives 120000, whose E1 form 1.2E+005 has exponent 5, so decimals are Max(2-1-5, 0)
        // = 0.
        Assert.Equal("120000", SignificantDigits.ToString(123456, 2));
    }

    [Fact]
    public void LoadSettingsHandsTheLoadedSettingsOnOnceAndLeavesASubscribersExceptionToTheCaller()
    {
        using WorkingFolder folder = new();
        SettingsFile file = new("Settings.json");
        Settings saved = new();
        saved.InstrumentConnections.Add(new InstrumentConnection { Name = "Lab 1" });
        file.SaveSettings(saved);
        List<Settings> received = [];
        file.SubscribeToOnLoadSettings(received.Add);
        file.SubscribeToOnLoadSettings(x => throw new InvalidOperationException());

        // The first subscriber has already run when the second throws, and LoadSettings lets that
        // exception through.
        Assert.Throws<InvalidOperationException>(file.LoadSettings);

        Assert.Equal("Lab 1", Assert.Single(received).InstrumentConnections.Single().Name);
    }

    [Fact]
    public void SaveBlackListDropsEntriesOverThirtyDaysOld()
    {
        using WorkingFolder folder = new();
        BlackListFile file = new("BlackList.json");
        BlackList blackList = new();
        // Entries 31 and 29 days old straddle the thirty-day limit.
        blackList.BlackListEntries.Add(new BlackListInfo { Id = "old", DateAdded = DateTime.Now.AddDays(-31) });
        blackList.BlackListEntries.Add(new BlackListInfo { Id = "recent", DateAdded = DateTime.Now.AddDays(-29) });

        Assert.True(file.SaveBlackList(blackList));

        Assert.Equal(["recent"], file.LoadBlackList()!.BlackListEntries.Select(x => x.Id));
    }

    [Fact]
    public void WithinTheWhileLoopIsFalsePastItsTimeoutOrWhenTheRoutineThrows()
    {
        // A routine sleeping 2000 ms against a 100 ms timeout gives false, as does one that
        // throws.
        Assert.False(ServiceLoop.WithinTheWhileLoop(() => { Thread.Sleep(2000); return true; }, 0, 100));
        Assert.False(ServiceLoop.WithinTheWhileLoop(() => throw new IOException("Instrument unreachable"), 0, 2000));
        // A routine that returns false in time still gives true, so the result reports timing and
        // failure, not the routine's value.
        Assert.True(ServiceLoop.WithinTheWhileLoop(() => false, 0, 2000));
    }
}
