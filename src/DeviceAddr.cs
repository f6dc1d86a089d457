/*
 * Reads the "设备地址" sheet into a list of endpoint strings, one per PLC, in row order. The list
 * index becomes the PLC index used by the translation table and the XML devices.
 */
using System.Collections.Generic;

namespace Autogen_WS
{
    public class DeviceAddr
    {
        public List<string> EP = new List<string>();

        /// <summary>
        /// Clears the list, then reads from row 2: column 1 is a key that must be non-empty and
        /// column 2 is the endpoint text. The first row with either cell empty ends the scan,
        /// because a null Value throws in ToString. Returns false when no endpoint was read.
        /// </summary>
        public bool Load(string xlsxfile)
        {
            EP.Clear();


            int col_key = 1;
            int col_value = 2;

            using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile)))
            {
                using (var sheet1 = package.Workbook.Worksheets["设备地址"])
                {
                    int r = 2 - 1;

                    while (true)
                    {
                        r += 1;

                        try
                        {
                            string field_key = sheet1.Cells[r, col_key].Value.ToString();
                            string field_cell = sheet1.Cells[r, col_value].Value.ToString();

                            if (string.IsNullOrEmpty(field_key))
                            {
                                break;
                            }

                            EP.Add(field_cell);
                        }
                        catch
                        {
                            break;
                        }


                    }
                }
            }

            if (EP.Count == 0) return false;

            return true;
        }
    }
}
