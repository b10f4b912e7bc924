using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using APIConnectorInterfaces.Interfaces.Connector_Services;
using Microsoft.VisualBasic.FileIO;

namespace APIConnectorInterfaces.Helpers
{
    /// <summary>
    /// Reads delimited text (CSV, TSV) into name/value collections or tables.
    /// </summary>
    public static class DelimitedFileHelpers
    {
        /// <summary>
        /// One collection per data row of a CSV file with a header row, read from a local path or
        /// an http(s) URL. The Mono safe version splits plainly at commas.
        /// </summary>
        public static IEnumerable<NameValueCollection> ConvertCSVLocalOrWebFileToEnumerableNVCsMonoSafe(string path)
        {
            return ToNVCs(ConvertDelimitedFileToDataTable(ReadLocalOrWebFile(path), ",", true, runMonoSafeSimpleVersion: true));
        }

        public static IEnumerable<NameValueCollection> ConvertCSVLocalOrWebFileToEnumerableNVCs(string path, string fieldDelimiter = ",")
        {
            return ToNVCs(ConvertDelimitedFileToDataTable(ReadLocalOrWebFile(path), fieldDelimiter, true, runMonoSafeSimpleVersion: false));
        }

        /// <summary>
        /// Without a header row the columns are named Column1, Column2... The simple version splits
        /// each line at the delimiter; the other one also honours quoted fields.
        /// </summary>
        public static DataTable ConvertDelimitedFileToDataTable(string contents, string fieldDelimiter, bool includesHeaderRow, bool runMonoSafeSimpleVersion)
        {
            var rows = runMonoSafeSimpleVersion ? SplitSimple(contents, fieldDelimiter) : SplitQuoted(contents, fieldDelimiter);
            var dt = new DataTable();
            if (rows.Count == 0)
            {
                return dt;
            }
            var width = rows.Max(r => r.Length);
            for (var c = 0; c < width; c++)
            {
                var name = includesHeaderRow && c < rows[0].Length ? rows[0][c].Trim() : "Column" + (c + 1);
                dt.Columns.Add(dt.Columns.Contains(name) ? name + "_" + (c + 1) : name);
            }
            foreach (var row in rows.Skip(includesHeaderRow ? 1 : 0))
            {
                dt.Rows.Add(row.Cast<object>().ToArray());
            }
            return dt;
        }

        private static List<string[]> SplitSimple(string contents, string delimiter)
        {
            return contents.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split(new[] { delimiter }, StringSplitOptions.None)).ToList();
        }

        private static List<string[]> SplitQuoted(string contents, string delimiter)
        {
            var rows = new List<string[]>();
            using (var parser = new TextFieldParser(new StringReader(contents)))
            {
                parser.SetDelimiters(delimiter);
                parser.HasFieldsEnclosedInQuotes = true;
                while (!parser.EndOfData)
                {
                    rows.Add(parser.ReadFields());
                }
            }
            return rows;
        }

        private static string ReadLocalOrWebFile(string path)
        {
            var lower = path.ToLowerInvariant();
            if (lower.StartsWith("http://") || lower.StartsWith("https://"))
            {
                return Web.HttpWebRequestGet(path, null);
            }
            return Files.ReadTextFileEvenIfOpen(path);
        }

        private static IEnumerable<NameValueCollection> ToNVCs(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                var nvc = new NameValueCollection();
                foreach (DataColumn col in dt.Columns)
                {
                    nvc[col.ColumnName] = row[col] as string ?? "";
                }
                yield return nvc;
            }
        }

        /// <summary>
        /// The data helper's table of delimited text, by the names delimiter and firstRowAreHeader.
        /// </summary>
        public static DataTable ConvertDelimitedFileToDataTable(this IDataHelper dataHelper, string contents, string delimiter, bool firstRowAreHeader)
        {
            return dataHelper.ConvertDelimitedFileToDataTable(contents, delimiter, firstRowAreHeader, false);
        }
    }
}
