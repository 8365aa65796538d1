/*
 * Stand-in for the OLE DB Excel providers (Microsoft.Jet.OLEDB.4.0, Microsoft.ACE.OLEDB.12.0), which are
 * Windows database engines, in place of the System.Data.OleDb classes that BravaraExcelFile calls (Mono
 * has no OleDb). Compiled into BrideRia; hands on to NPOI: HSSF for "Excel 8.0", XSSF otherwise. It
 * carries out the three statements that BravaraExcelFile sends; insert values go to the columns in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace System.Data.OleDb
{
    /// <summary>
    /// Imitates the OleDb connection, command and adapter on an NPOI workbook held by the
    /// connection. Open loads the Data Source file or starts an empty workbook. Commands and the
    /// adapter hand their text and parameters to the connection's Execute. Close writes the file
    /// back only after a statement changed the workbook.
    /// </summary>
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbParameter
    {
        internal object Value { get; }

        /// <summary>
        /// The name is dropped in this stub, unlike System.Data.OleDb, where it becomes
        /// ParameterName.
        /// </summary>
        public OleDbParameter(string name, object value)
        {
            Value = value;
        }
    }

    public class OleDbParameterCollection : List<OleDbParameter> { }

    public class OleDbConnection : IDisposable
    {
        private string dataSource;
        private bool hdr;
        private bool changed;
        internal IWorkbook Workbook;

        public string ConnectionString { get; set; }

        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            dataSource = (string)builder["Data Source"];
            string properties = (string)builder["Extended Properties"];
            hdr = Regex.IsMatch(properties, @"HDR\s*=\s*YES", RegexOptions.IgnoreCase);
            if (File.Exists(dataSource))
                using (var stream = File.OpenRead(dataSource))
                    Workbook = WorkbookFactory.Create(stream);
            else if (properties.Contains("Excel 8.0"))
                Workbook = new HSSFWorkbook();
            else
                Workbook = new XSSFWorkbook();
        }

        /// <summary>
        /// Schema and restrictions are ignored and only TABLE_NAME is filled, unlike the real
        /// provider, which also returns TABLE_TYPE and other columns and filters by the
        /// restrictions.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var table = new DataTable();
            table.Columns.Add("TABLE_NAME");
            for (int i = 0; i < Workbook.NumberOfSheets; i++)
                table.Rows.Add(Workbook.GetSheetName(i) + "$");
            return table;
        }

        internal int Execute(string sql, IList<OleDbParameter> parameters, DataSet into)
        {
            Match m;
            if ((m = Regex.Match(sql, @"^\s*select \* from \[(.+)\]\s*$", RegexOptions.IgnoreCase)).Success)
                return Select(Workbook.GetSheet(m.Groups[1].Value.TrimEnd('$')), into);
            if ((m = Regex.Match(sql, @"^\s*create table \[(.+?)\]\s*\((.*)\)\s*$", RegexOptions.IgnoreCase)).Success)
            {
                ISheet sheet = Workbook.CreateSheet(m.Groups[1].Value);
                if (hdr)
                    AddRow(sheet, Regex.Matches(m.Groups[2].Value, @"\[([^\]]*)\]").Cast<Match>().Select(c => c.Groups[1].Value));
            }
            else if ((m = Regex.Match(sql, @"^\s*insert into \[(.+?)\]", RegexOptions.IgnoreCase)).Success)
                AddRow(Workbook.GetSheet(m.Groups[1].Value), parameters.Select(p => Convert.ToString(p.Value)));
            else
                throw new InvalidOperationException("Statement not supported: " + sql);
            changed = true;
            return 1;
        }

        private static void AddRow(ISheet sheet, IEnumerable<string> values)
        {
            IRow row = sheet.CreateRow(sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1);
            int i = 0;
            foreach (string value in values)
                row.CreateCell(i++).SetCellValue(value);
        }

        private int Select(ISheet sheet, DataSet into)
        {
            var table = into.Tables.Add();
            var formatter = new DataFormatter();
            var rows = Enumerable.Range(0, sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1).Select(sheet.GetRow).ToList();
            int columns = rows.Select(r => r == null ? 0 : (int)r.LastCellNum).DefaultIfEmpty(0).Max();
            for (int i = 0; i < columns; i++)
            {
                ICell cell = hdr && rows[0] != null ? rows[0].GetCell(i) : null;
                table.Columns.Add(cell == null ? "F" + (i + 1) : formatter.FormatCellValue(cell));
            }
            foreach (IRow row in rows.Skip(hdr ? 1 : 0))
            {
                DataRow dataRow = table.NewRow();
                for (int i = 0; row != null && i < columns; i++)
                    if (row.GetCell(i) != null)
                        dataRow[i] = formatter.FormatCellValue(row.GetCell(i));
                table.Rows.Add(dataRow);
            }
            return table.Rows.Count;
        }

        public void Close()
        {
            if (changed)
                using (var stream = File.Create(dataSource))
                    Workbook.Write(stream);
            changed = false;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OleDbCommand
    {
        private readonly OleDbConnection connection;

        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            return connection.Execute(CommandText, Parameters, null);
        }

        internal int Fill(DataSet dataSet)
        {
            return connection.Execute(CommandText, Parameters, dataSet);
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            command = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            return command.Fill(dataSet);
        }
    }
}
