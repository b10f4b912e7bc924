/*
 * Extends a table definition with a URL template and a stored array of column names, settable by
 * chaining.
 */
using APIConnectorInterfaces.Tables_and_Data.Parameters;

namespace APIConnector
{
  class GoogleTable : TableDefinition
  {
    internal string[] ColsToRemove;

    internal GoogleTable(string name):base (name)          {  }

    internal string UrlTemplate { get; set; }

    internal GoogleTable SetColsToRemove(params string[] cols)
    {
      // Stores the caller's array, replacing any earlier one rather than appending to it.
      ColsToRemove = cols;
      return this;
    }
  }
}
