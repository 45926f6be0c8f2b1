using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace GarreDor.Common
{
    /// <summary>
    /// Builds an Excel (.xls) workbook of one worksheet with a header row, cell by cell, and saves
    /// it (NPOI's HSSF workbook). Rows and columns count from 1, row 1 being the header.
    /// </summary>
    public class ExcelUtlity
    {
        private IWorkbook workbook;
        private ISheet worksheet;

        public void CreateExcel()
        {
            workbook = new HSSFWorkbook();
        }

        public void createWorksheet(string name, string[] headers)
        {
            worksheet = workbook.CreateSheet(name);
            IRow header = worksheet.CreateRow(0);
            for (int i = 0; i < headers.Length; i++)
            {
                header.CreateCell(i).SetCellValue(headers[i]);
            }
        }

        public void writeCellValue(int row, int column, string value)
        {
            IRow sheetRow = worksheet.GetRow(row - 1) ?? worksheet.CreateRow(row - 1);
            // A leading apostrophe marks text, as typed in Excel: it is not part of the value.
            if (value != null && value.StartsWith("'"))
            {
                value = value.Substring(1);
            }
            sheetRow.CreateCell(column - 1).SetCellValue(value);
        }

        public void saveExcel(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(fs);
            }
        }

        /// <summary>Lets the workbook go; safe to call more than once.</summary>
        public void exitExcel()
        {
            worksheet = null;
            workbook = null;
        }
    }
}
