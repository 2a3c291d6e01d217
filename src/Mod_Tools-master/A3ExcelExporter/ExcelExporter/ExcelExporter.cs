/*
 * Counts how often each entity template is used in a mission and writes those counts into an
 * existing Excel workbook through COM interop. GetTemplatesCounts builds a dictionary keyed by
 * template name. ExportTemplatesCounts opens the workbook, clears the old results and marks each
 * row whose first-column ID matches a counted template. Matched keys are removed as rows are
 * marked, so the templates left over can optionally be appended in red to the right of the header
 * row. The thread culture is switched to en-US for the Excel session and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Interop.Excel;

using MissionEditor;

namespace ExcelExporter
{
    public static class ExcelExporter
    {
        public static void ExportTemplatesCounts(string path, Mission mission, bool outputMissingResults)
        {
            // A null mission returns without opening or changing the file.
            if (mission == null)
                return;

            Dictionary<string, int> templatesCounts = GetTemplatesCounts(mission);

            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            Application excel = null;
            Workbook workBook = null;
            try
            {
                // The finally block restores the previous culture, even when opening or editing
                // the workbook throws.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                excel = new Application();
                excel.Visible = false;
                excel.UserControl = false;
                workBook = excel.Workbooks.Open(path, ReadOnly: false, Origin: XlPlatform.xlWindows);
                Worksheet workSheet1 = (Worksheet)workBook.Sheets[1];
                Range range;

                Range usedRange = workSheet1.UsedRange;
                // Column 1 holds the ID to match, and columns 3 and 4 receive the mark and the
                // total, so fewer than four used columns is rejected.
                if (usedRange.Columns.Count < 4)
                    throw new FormatException("Improper xls format. Expected work sheet with at least four columns (ID, Units, Data and Total).");

                object value;
                int lastRow = usedRange.Rows.Count;
                int lastColumn = usedRange.Columns.Count;

                // Rows 1 and 2 and columns 1 and 2 are kept, while everything from row 3, column 3
                // to the used range's extent is cleared and unformatted.
                range = workSheet1.Range[workSheet1.Cells[3, 3], workSheet1.Cells[lastRow, lastColumn]];
                range.Value2 = null;
                range.Font.Bold = false;
                range.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                range.Columns.UseStandardWidth = true;

                // The reset above also cleared the bold and centering of the mark and total
                // columns, so they are reapplied here.
                range = workSheet1.Range[workSheet1.Cells[3, 3], workSheet1.Cells[lastRow, 4]];
                range.Font.Bold = true;
                range.HorizontalAlignment = XlHAlign.xlHAlignCenter;

                for (int row = 3; row <= lastRow; row++)
                {
                    value = usedRange.Cells[row, 1].Value2;
                    // IDs must match the template name exactly as strings.
                    if (value != null && templatesCounts.ContainsKey(value.ToString()))
                    {
                        range = (Range)workSheet1.Cells[row, 3];
                        range.Value2 = "x";
                        range.Interior.Color = 0xC0C0C0;

                        range = (Range)workSheet1.Cells[row, 4];
                        range.Value2 = templatesCounts[value.ToString()].ToString();

                        // Once a key is removed, a later row with the same ID is not marked, and
                        // only unmatched templates remain for the missing-results output.
                        templatesCounts.Remove(value.ToString());
                    }
                }

                // Scans row 1 from column 2 for the first empty header cell, then skips one more
                // column as a gap. For example, with headers in columns 1 to 5, the loop stops at
                // 6 and col0 becomes 7.
                int col0 = 1;
                do { value = usedRange.Cells[1, ++col0].Value2; }
                while (value != null);
                ++col0;

                if (outputMissingResults && templatesCounts.Count > 0)
                {
                    int row0 = 3;
                    foreach (KeyValuePair<string, int> pair in templatesCounts)
                    {
                        // The missing block mirrors the ID, mark and total layout: the name goes
                        // in col0, the count in col0 + 2, and an "x" in col0 + 1.
                        workSheet1.Cells[row0, col0] = pair.Key;
                        workSheet1.Cells[row0, col0 + 2] = pair.Value;
                        ++row0;
                    }
                    range = workSheet1.Range[workSheet1.Cells[3, col0], workSheet1.Cells[row0 - 1, col0 + 2]];
                    range.Font.Color = 0xFF;
                    range = workSheet1.Range[workSheet1.Cells[3, col0 + 1], workSheet1.Cells[row0 - 1, col0 + 2]];
                    range.Font.Bold = true;
                    range.HorizontalAlignment = XlHAlign.xlHAlignCenter;

                    range = workSheet1.Range[workSheet1.Cells[3, col0 + 1], workSheet1.Cells[row0 - 1, col0 + 1]];
                    range.Value2 = "x";

                    workSheet1.Columns.AutoFit();
                }

                workBook.Save();
                workBook.Close(false);
            }
            catch (Exception ex)
            {
                // Every failure, including the format check above, is rethrown as a plain
                // Exception carrying only the inner message.
                throw new Exception("Cannot read Matrix Template.xls. Reason: " + ex.Message);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oldCulture;
                workBook = null;
                if (excel != null)
                {
                    // Quit ends the Excel instance created above, whether or not the workbook was
                    // saved.
                    excel.Quit();
                    excel = null;
                }
            }
        }

        /// <summary>
        /// Each marker adds one to its own template, and each of its attachments adds its count to
        /// the attachment's template. For example, two markers of template A, one carrying an
        /// attachment of B with count 3, give A=2 and B=3.
        /// </summary>
        internal static Dictionary<string, int> GetTemplatesCounts(Mission mission)
        {
            Dictionary<string, int> templatesCounts = new Dictionary<string, int>();
            string templateId;
            AttachmentsProperties aProps;
            foreach (Marker m in mission.MarkerManager.Markers)
            {
                templateId = m.EntityTemplate.Name.Text;
                if (!templatesCounts.ContainsKey(templateId))
                {
                    templatesCounts[templateId] = 0;
                }
                ++templatesCounts[templateId];

                aProps = m.GetProperties<AttachmentsProperties>();
                if (aProps != null)
                {
                    foreach (AttachmentData data in aProps.Attachments.Values)
                    {
                        templateId = data.et.Name.Text;
                        if (!templatesCounts.ContainsKey(templateId))
                        {
                            templatesCounts[templateId] = 0;
                        }
                        templatesCounts[templateId] += data.count;
                    }
                }
            }

            // A template with an empty name is reported under the key "_EMPTY_STRING" with the
            // same count.
            if (templatesCounts.ContainsKey(string.Empty))
            {
                int emptyCount = templatesCounts[string.Empty];
                templatesCounts.Remove(string.Empty);
                templatesCounts["_EMPTY_STRING"] = emptyCount;
            }
            return templatesCounts;
        }
    }
}
