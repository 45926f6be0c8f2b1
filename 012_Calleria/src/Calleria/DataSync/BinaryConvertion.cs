/*
 * Turns a DataTable into the bytes of an .xls workbook by writing it to a temporary file through
 * ExcelUtlity, reading that file back and deleting it. The temporary folder sits under the install
 * path that GlobalVariables.ReadINI sets, so ReadINI must run before the path is built. The header
 * row comes from the column names and each data row is written below it. The comma-joined header
 * and row text are kept only so that a failure can report how far the export got.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Calleria.Tools.Common;
using GarreDor.Common;

namespace Calleria.DataSync
{
    class BinaryConvertion
    {
        public byte[] DataTableToExcel(DataTable dt)
        {
            ExcelUtlity excelSheetCreate = null;
            string fileName = "";
            string columnsList = "";
            string rowList = "";
            try
            {
                byte[] bytes = null;
                GlobalVariables.ReadINI();
                String TemporyDiretoryFolder = GlobalVariables.installpath + "\\DataToFileTemp";
                if (!Directory.Exists(TemporyDiretoryFolder))
                {
                    Directory.CreateDirectory(TemporyDiretoryFolder);
                }

                Random rnd = new Random();
                int month = rnd.Next(1000);

                // The name joins a random number from 0 to 999 with the day, month, year, hour,
                // minute and second, none of them zero-padded, so two calls in the same second
                // differ only by the random part.
                fileName = TemporyDiretoryFolder + @"\" + month.ToString() + "_" + DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + "_" + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + ".xls";


                DataTable dt1 = dt.Copy();
                excelSheetCreate = new ExcelUtlity();
                
                excelSheetCreate.CreateExcel();

                //Create Excel with Header

                List<string> headerColumnNameList = new List<string>();

                foreach (DataColumn headerColumn in dt1.Columns)
                {
                    headerColumnNameList.Add(headerColumn.ColumnName);
                    if (columnsList.Length > 0)
                    {
                        columnsList += ",";
                    }
                    columnsList += headerColumn.ColumnName;
                }

                excelSheetCreate.createWorksheet("Data", headerColumnNameList.ToArray());
                DataRow[] _rows = dt1.Select();
                // Row 1 holds the headers written by createWorksheet, so data starts at row 2;
                // columns are numbered from 1.
                Int32 rowIndex = 2;


                foreach (DataRow row in _rows)
                {
                    Int32 columnIndex = 1;
                    string _rowList = "";
                    foreach (DataColumn column in dt1.Columns)
                    {
                        if (_rowList.Length > 0)
                        {
                            _rowList += ",";
                        }

                        _rowList += row[column].ToString();

                        DateTime dteTime = DateTime.Now;
                        // Any value that DateTime.TryParse accepts, such as a time like 10:30,
                        // gets a leading apostrophe, which Excel reads as a text marker, so the
                        // cell keeps the text instead of being converted.
                        if (DateTime.TryParse(row[column].ToString(), out dteTime))
                        {
                            excelSheetCreate.writeCellValue(rowIndex, columnIndex, "'" + row[column].ToString());
                        }
                        else
                        {
                            excelSheetCreate.writeCellValue(rowIndex, columnIndex, row[column].ToString());
                        }

                        columnIndex++;
                    }

                    // The joined row text grows with every row and is used only in the exception
                    // message below.
                    rowList = rowList + _rowList + Environment.NewLine;
                    rowIndex++;
                }


                excelSheetCreate.saveExcel(fileName);
                excelSheetCreate.exitExcel();


                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                Int64 numBytes = new FileInfo(fileName).Length;
                bytes = br.ReadBytes((Int32)numBytes);
                br.Close();
                br.Dispose();

                if (excelSheetCreate != null)
                {
                    excelSheetCreate.exitExcel();
                }

                // A file that cannot be deleted stays in the temporary folder, and the bytes are
                // still returned.
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }

                return bytes;
            }
            catch (Exception ex)
            {
                // Wraps the failure with the table size, the file name, and the header and row
                // text built so far, so the message shows which rows were reached.
                throw new Exception("Rows : " + dt.Rows.Count + Environment.NewLine
                  + "Columns : " + dt.Columns.Count + Environment.NewLine
                  + "File Name " + fileName + Environment.NewLine
                  + columnsList + Environment.NewLine
                  + rowList + Environment.NewLine
                  + "Error : " + ExceptionTrace.Trace(ex));
            }
            finally
            {
                // The finally block closes the ExcelUtlity instance on every path, including when
                // an exception was thrown before the calls above.
                if (excelSheetCreate != null)
                {
                    excelSheetCreate.exitExcel();
                }

            }
        }
    }
}
