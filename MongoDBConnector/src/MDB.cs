/*
 * Wraps a MongoDB connection built from the connector Inputs and turns server contents into output
 * on a RequestPackage. The constructor builds or reuses a connection string, and getMongoDB
 * resolves a database name, falling back to Inputs.DBName. LoadCollection queries the configured
 * collection and runs the same loop twice: first only to discover column names, then to fill rows
 * and write them in chunks of DataTables. When both sub-document paths are set, getValueFromPath
 * picks a key and a sub-document or array from each document; these are flattened into rows that
 * share a linking id column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using APIConnectorInterfaces;
using System.Data;
using APIConnectorInterfaces.Helpers;
using System.Text.RegularExpressions;
using Inputs = MongoDBConnector.MongoDBConnector.Inputs;

namespace MongoDBConnector
{
  class MDB
  {
    /// <summary>
    /// Strict mode is used both for single-document lookups and for raw export before the JSON is
    /// converted to XML.
    /// </summary>
    private static readonly MongoDB.Bson.IO.JsonWriterSettings JSON_SETTINGS =
      new MongoDB.Bson.IO.JsonWriterSettings { OutputMode = MongoDB.Bson.IO.JsonOutputMode.Strict };

    private readonly MongoDB.Driver.MongoServer _server;
    internal readonly string Host;
    private readonly Inputs _inputs;
    private const string LINKING_ID_COL_NAME = "linking_id";
    /// <summary>
    /// Separator for the path segments read by getValueFromPath.
    /// </summary>
    private readonly char SLASH = char.Parse("/");

    internal MDB(Inputs inputs)
    {
      this._inputs = inputs;

      string serverURL = "";
      if (inputs.Server.ToLower().StartsWith("mongodb://"))
      {
        serverURL = inputs.Server;
      }
      else
      {
        serverURL = "mongodb://";
        if (!string.IsNullOrEmpty(_inputs.UserName))
        {
          serverURL += Uri.EscapeDataString(inputs.UserName) + ":" + Uri.EscapeDataString(inputs.Password ?? "") + "@";
        }
        serverURL += inputs.Server;
        if (inputs.Port.HasValue)
        {
          serverURL += ":" + inputs.Port;
        }

        if (!string.IsNullOrEmpty(inputs.DBName))
        {
          serverURL += "/" + inputs.DBName;
        }
      }
      MongoDB.Driver.MongoClient client = new MongoDB.Driver.MongoClient(serverURL);
      this._server = client.GetServer();
      // Host is taken from the driver's server instance address, not from the input string.
      this.Host = _server.Instance.Address.Host;
    }

    /// <summary>
    /// A null or empty name falls back to the database named in the inputs.
    /// </summary>
    private MongoDB.Driver.MongoDatabase getMongoDB(string dbName = null)
    {
      if (string.IsNullOrEmpty(dbName))
      {
        dbName = _inputs.DBName;
      }
      return _server.GetDatabase(dbName);
    }

    internal List<string> GetDatabases()
    {
      return this._server.GetDatabaseNames().ToList<string>();
    }

    internal List<string> GetCollections(string dbName)
    {
      return this.getMongoDB(dbName).GetCollectionNames().ToList<string>();
    }

    /// <summary>
    /// Writes one table with a row per database/collection pair in a single write, so databases
    /// with no collections add no rows.
    /// </summary>
    internal void LoadDatabasesAndCollections(RequestPackage rp, APIConnectorInterfaces.Interfaces.Connector_Services.IDataHelper dh)
    {
      using (DataTable dt = dh.CreateEmptyDataTable(new string[] { "Database", "Collection" }))
      {
        var dbs = this.GetDatabases();
        foreach (var db in dbs)
        {
          var cols = this.GetCollections(db);
          foreach (var col in cols)
          {
            dt.Rows.Add(new object[] { db, col });
          }
        }
        rp.WriteSingle(dt);
      }
    }

    /// <summary>
    /// Looks up the document by ObjectId in the configured collection of the default database and
    /// returns it as strict-mode JSON text.
    /// </summary>
    internal string GetDocumentAsXML(string id)
    {
      MongoDB.Driver.MongoCollection<MongoDB.Bson.BsonDocument> coll = getMongoDB(null).GetCollection(this._inputs.Collection);
      MongoDB.Bson.BsonDocument doc = coll.FindOneById(MongoDB.Bson.ObjectId.Parse(id));
      return doc.ToJson(JSON_SETTINGS);
    }

    /// <summary>
    /// With Conditional("DEBUG"), calls to this method are removed from builds without the DEBUG
    /// symbol. It writes 7000 synthetic rows of 30 columns to exercise the same chunked writing as
    /// LoadCollection.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    internal void LoadCollectionDummy(RequestPackage rp)
    {
      int maxRowsPerDataTable = 10000;
      long noDocsInCollection = 7000;

      DataTable dt = new DataTable();
      DataColumnCollection dtColumns = dt.Columns;
      int rowCounter = 0, documentCounter = 0, dataTableCount = 0;
      List<DataRow> rows = new List<DataRow>();
      for (int i = 0; i < 30; i++)
      {
        dtColumns.Add("Col_" + i);
      }

      for (int docNo = 0; docNo < noDocsInCollection; docNo++)
      {
        DataRow row = dt.NewRow();
        documentCounter++;
        rowCounter++;
        for (int i = 0; i < 30; i++)
        {
          row["Col_" + i] = Guid.NewGuid().ToString() + " test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test test";
        }
        dt.Rows.Add(row);
        rows.Add(row);
        if (documentCounter % 500 == 0)
        {
          rp.Progress.Set((int)noDocsInCollection, documentCounter, "Extracting document " + documentCounter + " of " + (noDocsInCollection) + " (" + dataTableCount + " tables sent to output so far)");
          if (rp.Progress.Cancelled) break;
        }

        // With 7000 documents and a 10000-row limit, the size test never fires; the flush happens
        // when rowCounter reaches 7000. One table is written, and the loop then breaks.
        if (dt.Rows.Count >= maxRowsPerDataTable || rowCounter == noDocsInCollection)
        {
          rp.Write(dt);
          rp.Progress.Set((int)noDocsInCollection, documentCounter, "Extracting document " + documentCounter + " of " + (noDocsInCollection) + " (" + dataTableCount + " tables sent to output so far)");
          if (rp.Progress.Cancelled) break;
          DataTable written = dt;
          // Clone copies only the schema, so the next chunk keeps the columns while the written
          // table is disposed.
          dt = dt.Clone();
          dtColumns = dt.Columns;
          written.Dispose();
          dataTableCount++;
          if (documentCounter >= noDocsInCollection)
          {
            break;
          }
        }
      }

      if (dt.Rows.Count > 0)
      {
        rp.Write(dt);
        dataTableCount++;
      }
    }

    /// <summary>
    /// The collection comes from Inputs.Collection in dbName, or in the default database when
    /// dbName is empty.
    /// </summary>
    internal void LoadCollection(RequestPackage rp, string dbName, bool isRaw, int? maxRowsPerDataTable = 10000)
    {
      MongoDB.Driver.MongoCollection<MongoDB.Bson.BsonDocument> coll = getMongoDB(dbName).GetCollection(this._inputs.Collection);
      MongoDB.Driver.MongoCursor<MongoDB.Bson.BsonDocument> cursor = null;
      // An empty JSONQuery reads every document. Otherwise the text is parsed as a BSON document
      // and used as the filter.
      if (string.IsNullOrEmpty(this._inputs.JSONQuery))
      {
        cursor = coll.FindAllAs<BsonDocument>();
      }
      else
      {
        BsonDocument deserialized = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<BsonDocument>(_inputs.JSONQuery);
        MongoDB.Driver.QueryDocument query = new MongoDB.Driver.QueryDocument(deserialized);

        cursor = coll.Find(query);
      }
      // The total is the cursor count capped by MaxRows; for example, 1200 matches with MaxRows
      // 500 gives 500.
      long maxNoDocsToProcess = cursor.Count();
      if (_inputs.MaxRows.HasValue && _inputs.MaxRows < maxNoDocsToProcess)
      {
        maxNoDocsToProcess = _inputs.MaxRows.Value;
      }
      DataTable dt = new DataTable();
      DataColumnCollection dtColumns = dt.Columns;

      // Flattening of sub-documents happens only when both paths are set. Otherwise each whole
      // document becomes one row.
      bool useBranch1 = !string.IsNullOrEmpty(_inputs.SubDocumentKeyPath) && !string.IsNullOrEmpty(_inputs.SubDocumentPath);
      // Skips names that already exist. It uses the captured dtColumns variable, which is
      // reassigned after every Clone so it points at the current table.
      Action<string> addColumn = delegate (string colName)
      {
        if (!dtColumns.Contains(colName))
        {
          dtColumns.Add(colName);
        }
      };

      var MONGO_JSON_SERIALIZER_SETTINGS = JSON_SETTINGS;
      APIConnectorInterfaces.Interfaces.IProgress prog = rp.Progress;
      // With sendData false, only columns are added and nothing is written. With true, rows are
      // filled and written. Keys first seen in the second pass are still added by addColumn.
      Action<bool> loadData = delegate (bool sendData)
      {
        int dataTableCount = 0;
        long docNumber = 0;
        try
        {
          foreach (BsonDocument doc in cursor)
          {
            // The counter rises before the limit test, so with a limit of 500 the loop stops on
            // reaching the 501st document. The building pass can also stop early at
            // maxRowsToUseBuilding.
            docNumber++;
            if (docNumber > maxNoDocsToProcess
              || (!sendData && _inputs.maxRowsToUseBuilding.HasValue && docNumber > _inputs.maxRowsToUseBuilding.Value))
            {
              break;
            }

            try
            {
              // Progress is reported, and cancellation checked, only every 500 documents.
              if (docNumber % 500 == 0)
              {
                if (sendData)
                {
                  prog.Set((int)maxNoDocsToProcess, (int)docNumber, "Streaming Data: Extracting document " + docNumber + " of " + maxNoDocsToProcess + " (" + dataTableCount + " tables sent to output so far)");
                }
                else
                {
                  prog.Set((int)maxNoDocsToProcess, (int)docNumber, "Building Columns: Extracting document " + docNumber + " of " + maxNoDocsToProcess);
                }
                if (prog.Cancelled) break;
              }

              // Each document is wrapped as {DATA: json}, converted to XML and written as text,
              // bypassing the DataTable.
              if (isRaw)
              {
                string json = doc.ToJson(MONGO_JSON_SERIALIZER_SETTINGS);
                string xml = Json.JsonToXml("{DATA: " + json + "}", null).OuterXml;
                rp.WriteRAW(xml, "text/plain", false);
                if (docNumber > maxNoDocsToProcess) break;
                continue;
              }
              BsonDocument subDoc = null;
              BsonArray subDocAsArray = null;
              string idVal = "";

              // The key value becomes the linking id as a string. A sub-document gives one row and
              // an array gives one row per element. Any other value, including a missing path,
              // skips the document.
              if (useBranch1)
              {
                BsonValue idValB = getValueFromPath(doc, this._inputs.SubDocumentKeyPath) as MongoDB.Bson.BsonValue;
                if (idValB != null) idVal = idValB.ToString();

                object subDocO = getValueFromPath(doc, _inputs.SubDocumentPath);
                subDoc = (subDocO) as MongoDB.Bson.BsonDocument;
                if (subDoc == null)
                {
                  if (subDocO is BsonArray)
                  {
                    subDocAsArray = subDocO as MongoDB.Bson.BsonArray;
                  }
                  else continue;
                }
              }
              else
              {
                subDoc = doc;
              }

              if (subDocAsArray == null)
              {
                if (!string.IsNullOrEmpty(idVal))
                {
                  addColumn(LINKING_ID_COL_NAME);
                }
                DataRow row = null;
                // Rows are created only while sending, so the building pass leaves row null and
                // only records columns.
                Action startNewRow = delegate ()
                {
                  if (sendData)
                  {
                    row = dt.NewRow();
                    dt.Rows.Add(row);
                    if (!string.IsNullOrEmpty(idVal))
                    {
                      row[LINKING_ID_COL_NAME] = idVal;
                    }
                  }
                };

                startNewRow();
                foreach (string key in subDoc.Names)
                {
                  BsonValue val = subDoc[key];
                  addColumn(key);
                  if (sendData)
                  {
                    row[key] = val;
                  }
                }
              }
              else
              {
                // Document elements spread their fields across columns. Other values go into a
                // column named after SubDocumentPath: path "tags" holding [1,2] gives two rows
                // whose "tags" column holds "1" and "2".
                foreach (var aSub in subDocAsArray)
                {
                  DataRow row = null;
                  if (sendData)
                  {
                    row = dt.NewRow();
                    dt.Rows.Add(row);
                  }

                  if (!string.IsNullOrEmpty(idVal))
                  {
                    addColumn(LINKING_ID_COL_NAME);
                    if (sendData)
                    {
                      row[LINKING_ID_COL_NAME] = idVal;
                    }
                  }

                  if (aSub is MongoDB.Bson.BsonDocument)
                  {
                    MongoDB.Bson.BsonDocument bsonDoc = aSub as MongoDB.Bson.BsonDocument;
                    foreach (string key in bsonDoc.Names)
                    {
                      BsonValue val = bsonDoc[key];
                      addColumn(key);
                      if (sendData)
                      {
                        row[key] = val;
                      }
                    }
                    continue;
                  }
                  else if (aSub is MongoDB.Bson.BsonValue)
                  {
                    addColumn(_inputs.SubDocumentPath);
                    if (sendData)
                    {
                      row[_inputs.SubDocumentPath] = aSub.ToString();
                    }
                    continue;
                  }
                }
              }

              // Flush after a document once the table reaches the row limit or the last counted
              // document has been handled. If maxRowsPerDataTable is null, the size test is never
              // true, and only the final-document and after-loop writes occur. In array mode, one
              // document can push a chunk past the limit.
              if (sendData && (dt.Rows.Count >= maxRowsPerDataTable || docNumber == maxNoDocsToProcess))
              {
                rp.Write(dt);
                DataTable written = dt;
                dt = dt.Clone();
                dtColumns = dt.Columns;
                written.Dispose();
                dataTableCount++;
                if (prog.Cancelled) break;
              }

            }
            catch (Exception)
            {
              throw;
            }
          }
        }
        catch (Exception)
        {
          throw;
        }

        // Writes any rows left when the cursor ends early or the loop breaks on cancellation.
        if (sendData && dt.Rows.Count > 0)
        {
          rp.Write(dt);
          dataTableCount++;
        }
      };

      // The building pass adds only columns, so the second pass starts from a table that already
      // has every discovered column.
      loadData(false);
      dt.Rows.Clear();
      loadData(true);
    }

    /// <summary>
    /// Walks a slash-separated path such as "a/b[2]/c": "a" must be a document, element 2 of array
    /// "b" must be a document, and the value of "c" is returned. The final segment may be any
    /// value. Returns null when a key is missing, an index is out of range, or an intermediate
    /// value is not a document.
    /// </summary>
    private object getValueFromPath(BsonDocument doc, string path)
    {
      string[] parts = path.Split(SLASH);
      BsonDocument currentDocument = doc;
      for (int i = 0; i < parts.Length; i++)
      {
        string pathPart = parts[i];
        MongoDB.Bson.BsonValue val;
        // A segment like "items[3]" is split into an array name and an index. Plain segments are
        // looked up as keys.
        Match m = Regex.Match(pathPart, @"(.+)\[(\d+)\]");
        if (m.Success)
        {
          string arrayName = m.Groups[1].Captures[0].Value;
          int indexInArray = int.Parse(m.Groups[2].Captures[0].Value);

          if (!currentDocument.TryGetValue(arrayName, out val)) return null;
          if (!val.IsBsonArray) return null;
          if (indexInArray >= val.AsBsonArray.Count) return null;

          val = val.AsBsonArray[indexInArray];
          if (i == parts.Length - 1) return val;

          if (val.IsBsonDocument)
          {
            currentDocument = val.AsBsonDocument;
          }
          else return null;
        }
        else
        {
          if (!currentDocument.TryGetValue(pathPart, out val)) return null;

          if (i == parts.Length - 1) return val;

          if (val.IsBsonDocument)
          {
            currentDocument = val.AsBsonDocument;
          }
          else return null;
        }
      }
      // Split always yields at least one segment, and the last one either returns or fails, so
      // this null is only a fallback.
      return null;
    }
  }
}
