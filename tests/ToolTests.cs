/*
 * Checks utility classes: compression of raw bytes and of a serializable object, and the
 * MtaPayCode phone code. It also covers the table-file family, where BravaraTableFile.GetNew picks
 * a text, CSV, XLS or XLSX handler by extension. Each handler must write a DataTable and read it
 * back with or without a header row.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using BrideRia;
using Xunit;

namespace Tests
{
    public class ToolTests
    {
        [Serializable]
        public class Sample
        {
            public string Name;
            public int[] Values;
        }

        [Fact]
        public void ZipRoundTrips()
        {
            // Values cycle through 0 to 250, a repeating pattern that level-9 compression must
            // make smaller.
            byte[] data = Enumerable.Range(0, 200000).Select(i => (byte)(i % 251)).ToArray();
            var zip = new CustomZipClass();
            byte[] packed = zip.ZipToBytes(data, 9);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, zip.UnZipToBytes(packed));

            var sample = new Sample { Name = "名字", Values = new[] { 1, 2, 3 } };
            var back = new BravaraZip<Sample>().UnZip(new BravaraZip<Sample>().Zip(sample));
            Assert.Equal("名字", back.Name);
            Assert.Equal(new[] { 1, 2, 3 }, back.Values);
        }

        [Fact]
        public void PhoneCodeIsCubeOfCharSumOverThree()
        {
            // 13800138000: digits sum 24, plus 11 * '0' (48) = 552; 552^3 / 3 = 56065536
            Assert.Equal("56065536", new MtaPayCode().GetPhoneCode("13800138000"));
        }

        /// <summary>
        /// A fresh GUID name keeps tests from sharing a file; nothing is created here.
        /// </summary>
        static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        /// <summary>
        /// Turns each row into its values as strings, so tables from different readers compare as
        /// text.
        /// </summary>
        static string[][] Rows(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();
        }

        [Fact]
        public void GetNewPicksTheFileKindByExtension()
        {
            // The extension matches regardless of case, as ".TXT" shows, and an unknown one gives
            // null.
            Assert.IsType<BravaraTxtFile>(BravaraTableFile.GetNew("a.TXT"));
            Assert.IsType<BravaraCsvFile>(BravaraTableFile.GetNew("a.csv"));
            Assert.IsType<BravaraXlsFile>(BravaraTableFile.GetNew("a.xls"));
            Assert.IsType<BravaraXlsxFile>(BravaraTableFile.GetNew("a.xlsx"));
            Assert.Null(BravaraTableFile.GetNew("a.doc"));
        }

        [Fact]
        public void TxtFileWritesAndReadsOneColumn()
        {
            var dt = new DataTable();
            dt.Columns.Add("名称");
            dt.Rows.Add("张三");
            dt.Rows.Add("b");
            var file = BravaraTableFile.GetNew(TempFile(".txt"));
            file.WriteToFile(dt, true);

            // With true the first line becomes the column name; with false the columns are named
            // c0, c1 and so on, and that line stays as data.
            var back = file.GetTable(true);
            Assert.Equal("名称", back.Columns[0].ColumnName);
            Assert.Equal(new[] { new[] { "张三" }, new[] { "b" } }, Rows(back));
            var noHeader = file.GetTable(false);
            Assert.Equal("c0", noHeader.Columns[0].ColumnName);
            Assert.Equal(new[] { new[] { "名称" }, new[] { "张三" }, new[] { "b" } }, Rows(noHeader));
            File.Delete(file.TableFile);
        }

        [Fact]
        public void CsvFileEscapesAndReadsBack()
        {
            var dt = new DataTable();
            // The names and values hold a comma, quotes and a newline, so the round trip proves
            // quoting on both write and read.
            dt.Columns.Add("名, 称");
            dt.Columns.Add("note");
            dt.Rows.Add("a,b", "say \"hi\"");
            dt.Rows.Add("line1\nline2", "张三");
            var file = (BravaraCsvFile)BravaraTableFile.GetNew(TempFile(".csv"));
            file.WriteToFile(dt, true);

            var back = file.GetTable(true);
            Assert.Equal(new[] { "名, 称", "note" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(Rows(dt), Rows(back));
            // Written again without a header, the file holds only the two data rows.
            file.WriteToFile(dt, false);
            var noHeader = file.GetTable(false);
            Assert.Equal(new[] { "c0", "c1" }, noHeader.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(Rows(dt), Rows(noHeader));
            File.Delete(file.TableFile);

            // This overload parses the given text: line one names columns a and b, and the quoted
            // "y,z" stays one field; empty text gives null.
            Assert.Equal(new[] { new[] { "x", "y,z" } }, Rows(file.GetTable("a,b\nx,\"y,z\"", true)));
            Assert.Null(file.GetTable("", false));
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ExcelFileWritesAndReadsBack(string extension)
        {
            var dt = new DataTable("名单");
            dt.Columns.Add("姓名");
            dt.Columns.Add("城市");
            dt.Rows.Add("张三", "北京");
            dt.Rows.Add("李四", "上海");
            var file = BravaraTableFile.GetNew(TempFile(extension));
            file.WriteToFile(dt, true);

            var back = file.GetTable(true);
            Assert.Equal(new[] { "姓名", "城市" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(Rows(dt), Rows(back));

            // Written without a header, the first data row is read as the header, and its emptied
            // cell becomes an empty column name, which GetTable rejects with an Exception.
            dt.Rows[0][1] = "";
            file.WriteToFile(dt, false);
            Assert.Equal("列名不能为空.", Assert.Throws<Exception>(() => file.GetTable(true)).Message);
            File.Delete(file.TableFile);
        }
    }
}
