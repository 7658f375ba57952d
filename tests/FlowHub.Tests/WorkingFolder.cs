/*
 * PollInstruments and VIHelper use fixed Windows paths, which on Linux are file names in the
 * working directory. Each test that runs them works in a fresh temporary folder, and all of them
 * share one collection so that none runs beside another.
 */
namespace FlowHub.Tests;

[CollectionDefinition(nameof(WorkingFolder), DisableParallelization = true)]
public class WorkingFolder : IDisposable
{
    private readonly string previous = Environment.CurrentDirectory;

    public WorkingFolder()
    {
        Path = Directory.CreateTempSubdirectory("flowhub").FullName;
        Environment.CurrentDirectory = Path;
    }

    public string Path { get; }

    /// <summary>
    /// Writes one collection of the stand-in database at ipAddress, one document per line.
    /// </summary>
    public void WriteCollection(string ipAddress, string databaseName, string collection, params string[] documents)
    {
        string folder = System.IO.Path.Combine(Path, ipAddress, databaseName);
        Directory.CreateDirectory(folder);
        File.WriteAllLines(System.IO.Path.Combine(folder, collection + ".json"), documents);
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previous;
        Directory.Delete(Path, true);
    }
}
