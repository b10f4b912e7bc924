// MongoServer: a stand-in for a MongoDB server (none can be had here), for the MongoDB connector's
// tests. It listens on 127.0.0.1 and speaks the MongoDB wire protocol (OP_QUERY for the handshake,
// OP_MSG after it) for just the commands the driver sends for the connector's calls: hello/isMaster,
// ping, listDatabases, listCollections, find (filters of plain equality and $eq/$ne/$gt/$gte/$lt/$lte),
// getMore, count, killCursors and endSessions, over the documents of its data file (Extended JSON:
// { database: { collection: [documents] } }), held in memory.
//   dotnet MongoServer.dll <port> [data.json]
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoServer;

static class Program
{
    const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    const int DefaultFirstBatch = 101;

    static BsonDocument _data;
    static readonly ConcurrentDictionary<long, (string Ns, Queue<BsonDocument> Left)> Cursors = new();
    static long _nextCursor = 1000, _nextConnection;
    static int _nextRequest;

    static async Task Main(string[] args)
    {
        var port = int.Parse(args[0]);
        var file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
        _data = BsonDocument.Parse(File.ReadAllText(file));
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"MongoServer on 127.0.0.1:{port} with {file}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client, Interlocked.Increment(ref _nextConnection)));
        }
    }

    static async Task Serve(TcpClient client, long connectionId)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            try
            {
                var head = new byte[16];
                while (true)
                {
                    await stream.ReadExactlyAsync(head);
                    int length = BinaryPrimitives.ReadInt32LittleEndian(head), requestId = BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(4));
                    int opCode = BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(12));
                    var body = new byte[length - 16];
                    await stream.ReadExactlyAsync(body);
                    byte[] reply;
                    if (opCode == OpQuery)
                    {
                        reply = QueryReply(requestId, ReadQuery(body), connectionId);
                    }
                    else if (opCode == OpMsg)
                    {
                        var (flags, command) = ReadMsg(body);
                        var answer = Run(command, connectionId);
                        if ((flags & 2) != 0) continue; // moreToCome: no answer is wanted
                        reply = MsgReply(requestId, answer);
                    }
                    else
                    {
                        Console.WriteLine($"unsupported opCode {opCode}");
                        return;
                    }
                    await stream.WriteAsync(reply);
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }

    /// <summary>An OP_QUERY on db.$cmd: the command document (unwrapped from $query).</summary>
    static BsonDocument ReadQuery(byte[] body)
    {
        int pos = 4;
        int end = Array.IndexOf(body, (byte)0, pos);
        var ns = System.Text.Encoding.UTF8.GetString(body, pos, end - pos);
        pos = end + 1 + 8;
        var query = BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(pos).ToArray());
        if (query.Contains("$query")) query = query["$query"].AsBsonDocument;
        query["$db"] = ns.Substring(0, ns.IndexOf('.'));
        return query;
    }

    /// <summary>An OP_MSG: its flags and the body section, with any document sequences added as arrays.</summary>
    static (uint, BsonDocument) ReadMsg(byte[] body)
    {
        uint flags = BinaryPrimitives.ReadUInt32LittleEndian(body);
        // The checksum that flag bit 0 announces is skipped and never checked, whereas a real
        // server verifies it and rejects a message that fails.
        int end = body.Length - ((flags & 1) != 0 ? 4 : 0);
        int pos = 4;
        BsonDocument command = null;
        var sequences = new List<(string, BsonArray)>();
        while (pos < end)
        {
            byte kind = body[pos++];
            int size = BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(pos));
            if (kind == 0)
            {
                command = BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(pos, size).ToArray());
            }
            else
            {
                int idEnd = Array.IndexOf(body, (byte)0, pos + 4);
                var id = System.Text.Encoding.UTF8.GetString(body, pos + 4, idEnd - pos - 4);
                var docs = new BsonArray();
                for (int p = idEnd + 1; p < pos + size;)
                {
                    int docSize = BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(p));
                    docs.Add(BsonSerializer.Deserialize<BsonDocument>(body.AsSpan(p, docSize).ToArray()));
                    p += docSize;
                }
                sequences.Add((id, docs));
            }
            pos += size;
        }
        foreach (var (id, docs) in sequences) command[id] = docs;
        return (flags, command);
    }

    static byte[] QueryReply(int responseTo, BsonDocument command, long connectionId)
    {
        var doc = Run(command, connectionId).ToBson();
        var reply = new byte[16 + 20 + doc.Length];
        Header(reply, responseTo, OpReply);
        BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(32), 1); // numberReturned
        doc.CopyTo(reply, 36);
        return reply;
    }

    static byte[] MsgReply(int responseTo, BsonDocument answer)
    {
        var doc = answer.ToBson();
        var reply = new byte[16 + 5 + doc.Length];
        Header(reply, responseTo, OpMsg);
        doc.CopyTo(reply, 21); // flagBits 0, section kind 0
        return reply;
    }

    static void Header(byte[] message, int responseTo, int opCode)
    {
        BinaryPrimitives.WriteInt32LittleEndian(message, message.Length);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(4), Interlocked.Increment(ref _nextRequest));
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(8), responseTo);
        BinaryPrimitives.WriteInt32LittleEndian(message.AsSpan(12), opCode);
    }

    static BsonDocument Run(BsonDocument command, long connectionId)
    {
        try
        {
            return Execute(command, connectionId);
        }
        catch (NotSupportedException e)
        {
            return Error(2, "BadValue", "unknown operator: " + e.Message);
        }
    }

    static BsonDocument Execute(BsonDocument command, long connectionId)
    {
        var name = command.GetElement(0).Name;
        var db = command.GetValue("$db", "admin").AsString;
        switch (name.ToLowerInvariant())
        {
            case "hello":
            case "ismaster":
                return new BsonDocument
                {
                    { name == "hello" ? "isWritablePrimary" : "ismaster", true }, { "helloOk", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                    { "localTime", DateTime.UtcNow }, { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                    { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }, { "ok", 1.0 },
                };
            case "ping":
            case "endsessions":
                return Ok();
            case "listdatabases":
                // Each database reports a fixed size of 4096 and empty is always false, and any
                // filter is ignored; a real server reports actual sizes and applies the filter.
                return Ok(new BsonDocument
                {
                    { "databases", new BsonArray(_data.Names.Select(n => new BsonDocument { { "name", n }, { "sizeOnDisk", 4096.0 }, { "empty", false } })) },
                    { "totalSize", 4096.0 * _data.ElementCount },
                });
            case "listcollections":
                {
                    // Every collection of the database is listed and the command's filter is
                    // ignored, unlike a real server, which applies it.
                    var names = _data.GetValue(db, new BsonDocument()).AsBsonDocument.Names;
                    var batch = new BsonArray(names.Select(n => new BsonDocument { { "name", n }, { "type", "collection" }, { "options", new BsonDocument() }, { "info", new BsonDocument("readOnly", false) } }));
                    return Ok(new BsonDocument("cursor", new BsonDocument { { "id", 0L }, { "ns", db + ".$cmd.listCollections" }, { "firstBatch", batch } }));
                }
            case "find":
                {
                    var coll = command[name].AsString;
                    var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                    // Only filter, skip, limit, batchSize and singleBatch are read, so sort and
                    // projection are ignored: documents come back whole and in data-file order,
                    // where a real server would apply both.
                    var found = Collection(db, coll).Where(d => Matches(d, filter));
                    if (command.Contains("skip")) found = found.Skip(command["skip"].ToInt32());
                    int limit = command.Contains("limit") ? Math.Abs(command["limit"].ToInt32()) : 0;
                    if (limit > 0) found = found.Take(limit);
                    int batchSize = command.Contains("batchSize") ? command["batchSize"].ToInt32() : DefaultFirstBatch;
                    bool single = command.GetValue("singleBatch", false).ToBoolean() || (command.Contains("limit") && command["limit"].ToInt32() < 0);
                    return Batch(db + "." + coll, new Queue<BsonDocument>(found), batchSize, "firstBatch", single);
                }
            case "getmore":
                {
                    var id = command[name].ToInt64();
                    if (!Cursors.TryRemove(id, out var cursor))
                    {
                        return Error(43, "CursorNotFound", $"cursor id {id} not found");
                    }
                    int batchSize = command.Contains("batchSize") ? command["batchSize"].ToInt32() : int.MaxValue;
                    return Batch(cursor.Ns, cursor.Left, batchSize, "nextBatch", false, id);
                }
            case "killcursors":
                {
                    // Ids that are not found are dropped rather than listed under cursorsNotFound,
                    // as a real server does.
                    var killed = new BsonArray(command["cursors"].AsBsonArray.Where(id => Cursors.TryRemove(id.ToInt64(), out _)));
                    return Ok(new BsonDocument { { "cursorsKilled", killed }, { "cursorsNotFound", new BsonArray() }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() } });
                }
            case "count":
                {
                    // Only the query is applied; skip and limit in the count command are ignored,
                    // unlike a real server.
                    var filter = command.GetValue("query", new BsonDocument()).AsBsonDocument;
                    return Ok(new BsonDocument("n", Collection(db, command[name].AsString).Count(d => Matches(d, filter))));
                }
            default:
                return Error(59, "CommandNotFound", $"no such command: '{name}'");
        }
    }

    static IEnumerable<BsonDocument> Collection(string db, string name)
    {
        var dbDoc = _data.GetValue(db, new BsonDocument()).AsBsonDocument;
        return dbDoc.GetValue(name, new BsonArray()).AsBsonArray.Select(v => v.AsBsonDocument);
    }

    /// <summary>One batch from rest; the cursor stays open (under id) while documents are left.</summary>
    static BsonDocument Batch(string ns, Queue<BsonDocument> rest, int batchSize, string field, bool single, long id = 0)
    {
        // Each batch holds at least one document, so batchSize 0 still returns one (Math.Max(0, 1)
        // = 1), whereas a real server answers batchSize 0 with an empty first batch.
        var batch = new BsonArray();
        while (rest.Count > 0 && batch.Count < Math.Max(batchSize, 1)) batch.Add(rest.Dequeue());
        if (rest.Count > 0 && !single)
        {
            if (id == 0) id = Interlocked.Increment(ref _nextCursor);
            // A cursor stays in the table until it is drained or killed, with no idle timeout as
            // on a real server.
            Cursors[id] = (ns, rest);
        }
        else id = 0;
        return Ok(new BsonDocument("cursor", new BsonDocument { { "id", id }, { "ns", ns }, { field, batch } }));
    }

    /// <summary>Each field of the filter: a value it must equal, or operators it must pass.</summary>
    static bool Matches(BsonDocument doc, BsonDocument filter)
    {
        foreach (var el in filter)
        {
            var value = Lookup(doc, el.Name);
            if (el.Value is BsonDocument ops && ops.ElementCount > 0 && ops.GetElement(0).Name.StartsWith("$"))
            {
                foreach (var op in ops)
                {
                    if (!Compare(value, op.Name, op.Value)) return false;
                }
            }
            else if (!Compare(value, "$eq", el.Value))
            {
                return false;
            }
        }
        return true;
    }

    static BsonValue Lookup(BsonDocument doc, string path)
    {
        BsonValue value = doc;
        foreach (var part in path.Split('.'))
        {
            // A path stops at arrays: a.b finds nothing in { a: [ { b: 1 } ] }, whereas a real
            // server looks inside each element.
            if (value is not BsonDocument d || !d.TryGetValue(part, out value)) return null;
        }
        return value;
    }

    static bool Compare(BsonValue value, string op, BsonValue operand)
    {
        if (op == "$ne") return !Compare(value, "$eq", operand);
        if (value is BsonArray array && !(operand is BsonArray))
        {
            return array.Any(v => Compare(v, op, operand));
        }
        if (value == null) return op == "$eq" && operand.IsBsonNull;
        // Values of different kinds never compare (numbers of any type are one kind).
        if (value.IsNumeric != operand.IsNumeric || (!value.IsNumeric && value.BsonType != operand.BsonType)) return false;
        int c = value.CompareTo(operand);
        switch (op)
        {
            case "$eq": return c == 0;
            case "$gt": return c > 0;
            case "$gte": return c >= 0;
            case "$lt": return c < 0;
            case "$lte": return c <= 0;
            default: throw new NotSupportedException(op);
        }
    }

    static BsonDocument Ok(BsonDocument fields = null)
    {
        var doc = fields ?? new BsonDocument();
        doc["ok"] = 1.0;
        return doc;
    }

    static BsonDocument Error(int code, string codeName, string message)
    {
        return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
    }
}
