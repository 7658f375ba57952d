/*
 * Stand-in for the maker's Database library and for each instrument's MongoDB database, neither of
 * which can be had here. A database is the folder <working directory>/<ipAddress>/<databaseName>/
 * holding one file per collection (samples.json, trays.json), one MongoDB extended-JSON document
 * per line, read and written with MongoDB.Bson's own serializer. Elements a record type lacks are
 * ignored, since the same records are read as several sample types.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;

namespace Database;

public interface IDatabaseQuery<T>
{
    bool Connect(string databaseName, string ipAddress);
    IQueryable<T> GetQueryable();
    IEnumerable<T> GetAllSamples();
    IEnumerable<T> GetAllTrays();
    void InsertRecord(T record, string collectionName);
}

public static class DatabaseFactory
{
    public enum DatabaseType
    {
        UltraVIS,
        UltraVisSimulator,
        MongoDB
    }

    static DatabaseFactory()
    {
        ConventionRegistry.Register("IgnoreExtraElements", new ConventionPack { new IgnoreExtraElementsConvention(true) }, type => true);
    }

    /// <summary>
    /// Every database type reads the same folder layout.
    /// </summary>
    public static IDatabaseQuery<T> Create<T>(DatabaseType databaseType = DatabaseType.MongoDB)
    {
        return new FolderDatabaseQuery<T>();
    }

    private class FolderDatabaseQuery<T> : IDatabaseQuery<T>
    {
        private string folder = "";

        public bool Connect(string databaseName, string ipAddress)
        {
            folder = Path.Combine(Directory.GetCurrentDirectory(), ipAddress, databaseName);
            return Directory.Exists(folder);
        }

        public IQueryable<T> GetQueryable() => GetAllSamples().AsQueryable();

        public IEnumerable<T> GetAllSamples() => ReadCollection("samples");

        public IEnumerable<T> GetAllTrays() => ReadCollection("trays");

        public void InsertRecord(T record, string collectionName)
        {
            File.AppendAllText(CollectionPath(collectionName), record.ToJson() + "\n");
        }

        private string CollectionPath(string collectionName) => Path.Combine(folder, collectionName + ".json");

        private List<T> ReadCollection(string collectionName)
        {
            string path = CollectionPath(collectionName);
            if (!File.Exists(path))
            {
                return [];
            }
            return File.ReadLines(path).Where(line => line.Trim() != "").Select(line => BsonSerializer.Deserialize<T>(line)).ToList();
        }
    }
}
