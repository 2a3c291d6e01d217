// Stand-in for Excel's interop assembly: Excel can't run here and its interop package is not served.
// Only the members ExcelExporter calls; the workbook is read and saved through NPOI, formatting is not written.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlWindows }

    public enum XlColorIndex { xlColorIndexNone }

    public enum XlHAlign { xlHAlignCenter, xlHAlignLeft }

    public class Application
    {
        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// This does nothing in this stub, while Excel's Quit closes the application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename, bool ReadOnly, XlPlatform Origin)
        {
            return new Workbook(Filename);
        }
    }

    public class Workbook
    {
        private readonly string path;
        private readonly IWorkbook book;

        public Workbook(string path)
        {
            this.path = path;
            using (FileStream stream = File.OpenRead(path))
            {
                book = WorkbookFactory.Create(stream);
            }
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                Sheets[i + 1] = new Worksheet(book.GetSheetAt(i));
            }
        }

        public Dictionary<int, Worksheet> Sheets { get; } = new Dictionary<int, Worksheet>();

        public void Save()
        {
            using (FileStream stream = File.Create(path))
            {
                book.Write(stream);
            }
        }

        /// <summary>
        /// SaveChanges is ignored and nothing happens here, while Excel saves or discards changes
        /// according to it; in this stub only Save writes the file.
        /// </summary>
        public void Close(bool SaveChanges)
        {
        }
    }

    public class Worksheet : Range
    {
        public Worksheet(ISheet sheet) : base(sheet, 1, 1, SpreadsheetVersion.EXCEL97.MaxRows, SpreadsheetVersion.EXCEL97.MaxColumns)
        {
        }

        public Range Range => this;

        public Range UsedRange
        {
            get
            {
                int lastColumn = 1;
                foreach (IRow row in sheet)
                {
                    lastColumn = Math.Max(lastColumn, row.LastCellNum);
                }
                // This range always starts at row 1, column 1 in this stub, while Excel's used
                // range starts at the first used cell.
                return new Range(sheet, 1, 1, sheet.LastRowNum + 1, lastColumn);
            }
        }
    }

    public class Range
    {
        protected readonly ISheet sheet;
        private readonly int top, left, bottom, right;

        public Range(ISheet sheet, int top, int left, int bottom, int right)
        {
            this.sheet = sheet;
            this.top = top;
            this.left = left;
            this.bottom = bottom;
            this.right = right;
        }

        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public XlHAlign HorizontalAlignment { get; set; }
        public bool UseStandardWidth { get; set; }
        public Range Cells => this;

        // Count counts cells, as in Excel: Rows is the first column, Columns the first row.
        public int Count => (bottom - top + 1) * (right - left + 1);
        public Range Rows => new Range(sheet, top, left, bottom, left);
        public Range Columns => new Range(sheet, top, left, top, right);

        public dynamic this[int row, int column]
        {
            get { return Cell(row, column); }
            set { Cell(row, column).Value2 = value; }
        }

        private Range Cell(int row, int column)
        {
            return new Range(sheet, top + row - 1, left + column - 1, top + row - 1, left + column - 1);
        }

        public Range this[Range first, Range last] => new Range(sheet, first.top, first.left, last.bottom, last.right);

        public object Value2
        {
            get
            {
                ICell cell = sheet.GetRow(top - 1)?.GetCell(left - 1);
                if (cell == null || cell.CellType == CellType.Blank)
                    return null;
                return cell.CellType == CellType.Numeric ? (object)cell.NumericCellValue : cell.ToString();
            }
            set
            {
                for (int row = top - 1; row < bottom; row++)
                {
                    IRow sheetRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
                    for (int column = left - 1; column < right; column++)
                    {
                        ICell cell = sheetRow.GetCell(column) ?? sheetRow.CreateCell(column);
                        if (value == null)
                            cell.SetBlank();
                        else if (value is string)
                            cell.SetCellValue((string)value);
                        else
                            cell.SetCellValue(Convert.ToDouble(value));
                    }
                }
            }
        }

        /// <summary>
        /// This does nothing in this stub, while Excel resizes the columns or rows to fit their
        /// content.
        /// </summary>
        public void AutoFit()
        {
        }
    }

    public class Font
    {
        public bool Bold { get; set; }
        public object Color { get; set; }
    }

    public class Interior
    {
        public object ColorIndex { get; set; }
        public object Color { get; set; }
    }
}
