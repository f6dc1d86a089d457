/*
 * Builds a lookup from PLC variable names to Modbus addresses by reading one sheet per PLC, named
 * "设备0", "设备1" and so on. Each kept row becomes a cell that carries the sheet's PLC index, the
 * register kind digit taken from the Modbus description, and a zero-based address. DataInfos
 * searches these cells by PLC name.
 */
using System;
using System.Collections.Generic;

namespace Autogen_WS
{
    public class DeviceTranslationCell
    {
        public string PLCVarName { get; set; }

        public int PLCIndex { get; set; }

        public string MBVarType { get; set; }

        public int MBAddr { get; set; }

    }

    public class DeviceTranslationTable
    {
        public List<DeviceTranslationCell> Tables = new List<DeviceTranslationCell>();

        /// <summary>
        /// plcCnt is the endpoint count, so sheets beyond it are not read. On each sheet, rows from
        /// row 2 are read until any of the three cells is empty or the PLC name is empty. Rows
        /// whose description lacks the bracketed kind, or whose address is not an integer, are
        /// skipped and the scan continues. Returns false only if no row on any sheet was kept.
        /// </summary>
        public bool Load(string xlsxfile, int plcCnt)
        {
            Tables.Clear();

            int col_plc_key = 2;
            int col_mb_desc = 6;
            int col_mb_addr = 8;

            // Captures the digit inside the bracket, so "[4区]" gives "4"; other digits such as 2
            // do not match.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[(0|1|3|4)区\]");

            using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxfile)))
            {
                for (int plc_id = 0; plc_id < plcCnt; plc_id++)
                {
                    using (var sheet1 = package.Workbook.Worksheets["设备" + plc_id.ToString()])
                    {
                        int r = 2 - 1;

                        while (true)
                        {
                            r += 1;
                            DeviceTranslationCell cell = new DeviceTranslationCell();
                            cell.PLCIndex = plc_id;

                            string field_plc;
                            string field_mb;
                            string field_mb_addr;

                            try
                            {
                                field_plc = sheet1.Cells[r, col_plc_key].Value.ToString();
                                field_mb = sheet1.Cells[r, col_mb_desc].Value.ToString();
                                field_mb_addr = sheet1.Cells[r, col_mb_addr].Value.ToString();
                            }
                            catch
                            {
                                break;
                            }

                            if (string.IsNullOrEmpty(field_plc))
                            {
                                break;
                            }

                            cell.PLCVarName = field_plc;

                            //区分  0:读取数字输出 1:读取数字输入 3:输入寄存器 4:保持型寄存器
                            System.Text.RegularExpressions.Match match = regex.Match(field_mb);

                            if (!match.Success) continue;

                            cell.MBVarType = match.Groups[1].Value;

                            if (!int.TryParse(field_mb_addr, out int _addr))
                            {
                                continue;
                            }
                            // Stored addresses are zero-based: a sheet address of 1 becomes 0, and
                            // 40 becomes 39.
                            cell.MBAddr = _addr - 1;

                            this.Tables.Add(cell);
                        }
                    }
                }
            }

            if (this.Tables.Count == 0) return false;
            return true;
        }

        /// <summary>
        /// Prints the captured kind for a fixed sample, which gives "3" here, so the pattern can be
        /// checked by hand.
        /// </summary>
        public static void Test()
        {
            string str = "[3区]输入继电器";

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[(0|1|3|4)区\]");

            System.Text.RegularExpressions.Match match = regex.Match(str);
            if (!match.Success)
            {
                Console.WriteLine("match.Success=false");
            }
            else
            {
                Console.WriteLine(match.Groups[1].Value);
            }
        }
    }
}
