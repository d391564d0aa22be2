using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Talnelio.Common.EcmContentServerExporter.AccessControl;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Logging;

namespace Talnelio.Common.EcmContentServerExporter.Utilities
{
    /// <summary>
    /// Reads the comma-separated files named in the custom options. A field may be quoted, with
    /// "" standing for one quote inside it. Blank lines are ignored, and a first line whose id
    /// column is not a number is taken as a header. Any other bad line is logged, reported as a
    /// warning and skipped, so one bad row never stops the rest of the file.
    /// </summary>
    internal static class ReadFileUtilities
    {
        const string LogName = "OpenText Content Server Exporter";

        /// <summary>
        /// Node ids, one per line (the first column). An empty path, a missing file or a file that
        /// cannot be read gives an empty list.
        /// </summary>
        internal static List<int> ReadItemIdFromFile(IExecutionReport executionReport, string filePath)
        {
            var ids = new List<int>();
            var rows = ReadRows(executionReport, filePath, "item id", 0);
            if (rows == null)
            {
                return ids;
            }

            foreach (var row in rows)
            {
                int id;
                if (!int.TryParse(row.Fields[0], out id))
                {
                    ReportBadLine(executionReport, "item id", filePath, row, "the id is not a number");
                    continue;
                }
                ids.Add(id);
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Read {0} item id(s) from '{1}'", ids.Count, filePath);
            return ids;
        }

        /// <summary>
        /// Rows of an id and one value: DataId,ParentId for the delta file and Id,Name for the
        /// initiated workflows. The first row of an id wins; a repeated id is reported. An empty
        /// path, a missing file or a file that cannot be read gives an empty dictionary.
        /// </summary>
        internal static Dictionary<int, string> ReadItemsFromFile(IExecutionReport executionReport, string filePath, string itemKind)
        {
            var items = new Dictionary<int, string>();
            var rows = ReadRows(executionReport, filePath, itemKind, 0);
            if (rows == null)
            {
                return items;
            }

            foreach (var row in rows)
            {
                int id;
                if (row.Fields.Count < 2)
                {
                    ReportBadLine(executionReport, itemKind, filePath, row, "two columns are expected");
                    continue;
                }
                if (!int.TryParse(row.Fields[0], out id))
                {
                    ReportBadLine(executionReport, itemKind, filePath, row, "the id is not a number");
                    continue;
                }
                if (items.ContainsKey(id))
                {
                    ReportBadLine(executionReport, itemKind, filePath, row, "the id " + id + " is listed more than once");
                    continue;
                }
                items.Add(id, row.Fields[1]);
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Read {0} {1} row(s) from '{2}'", items.Count, itemKind, filePath);
            return items;
        }

        /// <summary>
        /// Permission rows DataId,RightId,Permissions, where Permissions is the numeric mask. A
        /// missing or unreadable file gives null, which the ACL readers report as a missing
        /// permission file.
        /// </summary>
        internal static List<EntityPermission> ReadAclFromFile(IExecutionReport executionReport, string filePath)
        {
            var rows = ReadRows(executionReport, filePath, "ACL", 0);
            if (rows == null)
            {
                return null;
            }

            var permissions = new List<EntityPermission>();
            foreach (var row in rows)
            {
                int dataId;
                int rightId;
                ulong mask;
                if (row.Fields.Count < 3)
                {
                    ReportBadLine(executionReport, "ACL", filePath, row, "three columns are expected");
                    continue;
                }
                if (!int.TryParse(row.Fields[0], out dataId))
                {
                    ReportBadLine(executionReport, "ACL", filePath, row, "the DataId is not a number");
                    continue;
                }
                if (!int.TryParse(row.Fields[1], out rightId))
                {
                    ReportBadLine(executionReport, "ACL", filePath, row, "the RightId is not a number");
                    continue;
                }
                if (!ulong.TryParse(row.Fields[2], out mask))
                {
                    ReportBadLine(executionReport, "ACL", filePath, row, "the permissions are not a number");
                    continue;
                }
                permissions.Add(new EntityPermission(row.Fields[0], row.Fields[1], row.Fields[2]));
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Read {0} ACL row(s) from '{1}'", permissions.Count, filePath);
            return permissions;
        }

        /// <summary>
        /// User and group rows ParentId,Id,ChildId,ChildName,Type,Email,FirstName,LastName, where
        /// Type 0 is a user. Email, FirstName and LastName may be left out. A missing or unreadable
        /// file gives null.
        /// </summary>
        internal static List<EntityDetails> ReadGroupOrUserFromFile(IExecutionReport executionReport, string filePath)
        {
            var rows = ReadRows(executionReport, filePath, "user", 2);
            if (rows == null)
            {
                return null;
            }

            var entities = new List<EntityDetails>();
            foreach (var row in rows)
            {
                int childId;
                int type;
                if (row.Fields.Count < 5)
                {
                    ReportBadLine(executionReport, "user", filePath, row, "at least five columns are expected");
                    continue;
                }
                if (!int.TryParse(row.Fields[2], out childId))
                {
                    ReportBadLine(executionReport, "user", filePath, row, "the ChildId is not a number");
                    continue;
                }
                if (!int.TryParse(row.Fields[4], out type))
                {
                    ReportBadLine(executionReport, "user", filePath, row, "the Type is not a number");
                    continue;
                }
                entities.Add(new EntityDetails(row.Fields[0], row.Fields[1], row.Fields[2], row.Fields[3], type,
                    FieldOrEmpty(row, 5), FieldOrEmpty(row, 6), FieldOrEmpty(row, 7)));
            }

            Log.WriteLine(LogLevel.Debug, LogName, "Read {0} user row(s) from '{1}'", entities.Count, filePath);
            return entities;
        }

        private class CsvRow
        {
            internal int LineNumber;
            internal string Line;
            internal List<string> Fields;
        }

        /// <summary>
        /// Gives the data rows of the file, without blank lines and without a header (a first line
        /// whose idColumn is not a number), or null when
        /// there is no path, no file or the file cannot be read.
        /// </summary>
        private static List<CsvRow> ReadRows(IExecutionReport executionReport, string filePath, string fileKind, int idColumn)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            if (!File.Exists(filePath))
            {
                Log.WriteLine(LogLevel.Warning, LogName, "The {0} file '{1}' was not found", fileKind, filePath);
                executionReport?.AddEntry(ExecutionReportEntryType.Warning, "The " + fileKind + " file '" + filePath + "' was not found");
                return null;
            }

            string[] lines;
            try
            {
                lines = File.ReadAllLines(filePath);
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Could not read the {0} file '{1}'", fileKind, filePath, e);
                executionReport?.AddEntry(ExecutionReportEntryType.Error, "Could not read the " + fileKind + " file '" + filePath + "'", e);
                return null;
            }

            var rows = new List<CsvRow>();
            bool firstRow = true;
            for (int i = 0; i < lines.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(lines[i]))
                {
                    continue;
                }

                var row = new CsvRow { LineNumber = i + 1, Line = lines[i], Fields = SplitCsvLine(lines[i]) };
                // A header names its columns, so its id field is not a number.
                if (firstRow && !long.TryParse(FieldOrEmpty(row, idColumn), out _))
                {
                    firstRow = false;
                    Log.WriteLine(LogLevel.Debug, LogName, "Skipping the header of the {0} file '{1}': {2}", fileKind, filePath, lines[i]);
                    continue;
                }
                firstRow = false;
                rows.Add(row);
            }
            return rows;
        }

        private static List<string> SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString().Trim());
            return fields;
        }

        private static string FieldOrEmpty(CsvRow row, int index)
        {
            return index < row.Fields.Count ? row.Fields[index] : string.Empty;
        }

        private static void ReportBadLine(IExecutionReport executionReport, string fileKind, string filePath, CsvRow row, string reason)
        {
            Log.WriteLine(LogLevel.Warning, LogName, "Skipping line {0} of the {1} file '{2}', {3}: {4}", row.LineNumber, fileKind, filePath, reason, row.Line);
            executionReport?.AddEntry(ExecutionReportEntryType.Warning,
                "Skipping line " + row.LineNumber + " of the " + fileKind + " file '" + filePath + "', " + reason + ": " + row.Line);
        }
    }
}
