/*
 * Runs ExcelExporter.ExportTemplatesCounts against xls files built with NPOI. Each test writes a
 * sheet of string cells to a temp file, exports a mission of markers into it, and reads the saved
 * rows back as pipe-joined text. The first two rows, the header lines, are left out of the
 * comparison.
 */
using System;
using System.IO;
using System.Linq;
using MissionEditor;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ExcelExporter.Tests
{
    public class ExcelExporterTests
    {
        [Theory]
        [InlineData(true, "tank||x|2||_EMPTY_STRING|x|1", "truck|||||heli|x|1")]
        [InlineData(false, "tank||x|2", "truck")]
        public void ExportTemplatesCountsMarksUsedTemplates(bool outputMissingResults, string tankRow, string truckRow)
        {
            string path = Write("ID|Units|Data|Total", "|pcs", "tank", "truck||x|9", "jeep");
            Marker tank = Marker("tank");
            AttachmentsProperties attachments = new AttachmentsProperties();
            // Jeep is placed by no marker, so its expected 3 can only come from this attachment on
            // the first tank marker.
            attachments.Attachments["jeep"] = new AttachmentData { et = Marker("jeep").EntityTemplate, count = 3 };
            tank.Properties.Add(attachments);
            Mission mission = new Mission();
            // The second tank marker brings the tank total to 2, while the unnamed marker and heli
            // have no row in the sheet.
            mission.MarkerManager.Markers.AddRange(new[] { tank, Marker("tank"), Marker(""), Marker("heli") });

            ExcelExporter.ExportTemplatesCounts(path, mission, outputMissingResults);

            // Truck is used by no marker, so its old x and 9 are expected to be cleared. When
            // outputMissingResults is true, the templates missing from the sheet are expected in
            // columns F to H from the first data row on: the empty ID appears as _EMPTY_STRING,
            // then heli, each with x and a count of 1.
            Assert.Equal(new[] { tankRow, truckRow, "jeep||x|3" }, Read(path).Skip(2));
        }

        [Fact]
        public void ExportTemplatesCountsRejectsSheetOfThreeColumns()
        {
            Mission mission = new Mission();
            mission.MarkerManager.Markers.Add(Marker("tank"));

            // A sheet of only three columns is expected to make the export throw a plain
            // Exception.
            Exception ex = Assert.Throws<Exception>(() => ExcelExporter.ExportTemplatesCounts(Write("ID|Units|Data", "tank"), mission, true));
            Assert.StartsWith("Cannot read Matrix Template.xls. Reason: Improper xls format.", ex.Message);
        }

        private static Marker Marker(string templateId)
        {
            return new Marker { EntityTemplate = new EntityTemplate { Name = new Name { Text = templateId } } };
        }

        private static string Write(params string[] rows)
        {
            string path = Path.GetTempFileName();
            using (HSSFWorkbook book = new HSSFWorkbook())
            using (FileStream stream = File.Create(path))
            {
                ISheet sheet = book.CreateSheet();
                for (int r = 0; r < rows.Length; r++)
                {
                    string[] cells = rows[r].Split('|');
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < cells.Length; c++)
                    {
                        // Every cell is written as a string, even numeric-looking ones such as 9.
                        row.CreateCell(c).SetCellValue(cells[c]);
                    }
                }
                book.Write(stream);
            }
            return path;
        }

        private static string[] Read(string path)
        {
            using (HSSFWorkbook book = new HSSFWorkbook(File.OpenRead(path)))
            {
                // A missing cell joins as an empty field, and trailing separators are trimmed.
                // Because of this, rows compare by content whatever their width: for example, the
                // cells truck, null, null give truck.
                return book.GetSheetAt(0).Cast<IRow>()
                    .Select(row => string.Join("|", Enumerable.Range(0, row.LastCellNum).Select(c => row.GetCell(c))).TrimEnd('|'))
                    .ToArray();
            }
        }
    }
}
