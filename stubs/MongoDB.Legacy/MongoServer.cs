// Stand-in for the legacy MongoDB driver API (mongocsharpdriver's MongoDB.Driver.Legacy, not
// served): just the members MongoDBConnector calls, handing on to the served MongoDB.Driver.
using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public static class MongoClientExtensions
    {
        public static MongoServer GetServer(this MongoClient client)
        {
            return new MongoServer(client);
        }
    }

    /// <summary>The server (or servers) a client connects to.</summary>
    public class MongoServer
    {
        private readonly MongoClient _client;

        public MongoServer(MongoClient client)
        {
            _client = client;
        }

        public MongoServerInstance Instance
        {
            // The address comes from the client's settings, and no server is contacted; the legacy
            // driver's Instance reports the server it has connected to and throws when there is
            // more than one instance.
            get { return new MongoServerInstance(_client.Settings.Server); }
        }

        public IEnumerable<string> GetDatabaseNames()
        {
            return _client.ListDatabaseNames().ToEnumerable();
        }

        public MongoDatabase GetDatabase(string databaseName)
        {
            return new MongoDatabase(_client.GetDatabase(databaseName));
        }
    }

    public class MongoServerInstance
    {
        public MongoServerInstance(MongoServerAddress address)
        {
            Address = address;
        }

        public MongoServerAddress Address { get; private set; }
    }

    public class MongoDatabase
    {
        private readonly IMongoDatabase _database;

        public MongoDatabase(IMongoDatabase database)
        {
            _database = database;
        }

        public IEnumerable<string> GetCollectionNames()
        {
            return _database.ListCollectionNames().ToEnumerable();
        }

        public MongoCollection<BsonDocument> GetCollection(string collectionName)
        {
            return new MongoCollection<BsonDocument>(_database, collectionName);
        }
    }

    public class MongoCollection<TDefaultDocument>
    {
        private readonly IMongoDatabase _database;
        private readonly string _name;

        public MongoCollection(IMongoDatabase database, string name)
        {
            _database = database;
            _name = name;
        }

        public TDefaultDocument FindOneById(BsonValue id)
        {
            var filter = new BsonDocumentFilterDefinition<TDefaultDocument>(new BsonDocument("_id", id));
            return _database.GetCollection<TDefaultDocument>(_name).Find(filter).Limit(1).FirstOrDefault();
        }

        public MongoCursor<TDocument> FindAllAs<TDocument>()
        {
            return new MongoCursor<TDocument>(_database.GetCollection<TDocument>(_name), new BsonDocument());
        }

        public MongoCursor<TDefaultDocument> Find(QueryDocument query)
        {
            return new MongoCursor<TDefaultDocument>(_database.GetCollection<TDefaultDocument>(_name), query);
        }
    }

    /// <summary>A query's results: each enumeration runs the query again.</summary>
    public class MongoCursor<TDocument> : IEnumerable<TDocument>
    {
        private readonly IMongoCollection<TDocument> _collection;
        private readonly FilterDefinition<TDocument> _filter;

        public MongoCursor(IMongoCollection<TDocument> collection, BsonDocument query)
        {
            _collection = collection;
            // A plain document: a QueryDocument would be written as a list of its elements.
            _filter = new BsonDocumentFilterDefinition<TDocument>(new BsonDocument(query.Elements));
        }

        /// <summary>The number of documents the query matches (the count command).</summary>
        public long Count()
        {
#pragma warning disable 618
            return _collection.Count(_filter);
#pragma warning restore 618
        }

        public IEnumerator<TDocument> GetEnumerator()
        {
            return _collection.Find(_filter).ToEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class QueryDocument : BsonDocument
    {
        public QueryDocument(BsonDocument document) : base(document)
        {
        }
    }
}
