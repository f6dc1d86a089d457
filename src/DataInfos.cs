/*
 * Reads a spreadsheet of PLC address data and turns it into generated C# property blocks and an
 * XML variable map. LoadXlsxFile first fills the endpoint list and the PLC-to-Modbus translation
 * table. It then reads the "各层参数" and "参数" sheets into the shared infos list, resolving each row's
 * PLC variable name to a device index, register kind and Modbus address. Gen_CS and Gen_WS_XML
 * only read that list, so they must follow a successful load. Errors are reported through the
 * ErrorMsgbox callback, and the properties raise change notifications for binding.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Autogen_WS
{
    public class DataInfos : INotifyPropertyChanged
    {
        /// <summary>
        /// Rises by one per row read and is folded back to 50 on reaching 100, so on long sheets it
        /// cycles between 50 and 99 until a loader sets it to 100 at the end. Assigning the current
        /// value raises no notification.
        /// </summary>
        public double Progress { get { return this.mProgress; } set { if (this.mProgress == value) return; this.mProgress = value; this.NotifyPropertyChanged(nameof(this.Progress)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double mProgress;

        /// <summary>
        /// LoadXlsxFile reads this path, and its folder is the base for the Generated output folder
        /// used by Gen_CS and Gen_WS_XML.
        /// </summary>
        public string XlsxFile { get { return this.mXlsxFile; } set { if (string.Equals(this.mXlsxFile, value, System.StringComparison.Ordinal)) return; this.mXlsxFile = value; this.NotifyPropertyChanged(nameof(this.XlsxFile)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mXlsxFile;

        public bool GenWeighterC { get { return this.mGenWeighterC; } set { if (this.mGenWeighterC == value) return; this.mGenWeighterC = value; this.NotifyPropertyChanged(nameof(this.GenWeighterC)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool mGenWeighterC;

        public bool GenWS { get { return this.mGenWS; } set { if (this.mGenWS == value) return; this.mGenWS = value; this.NotifyPropertyChanged(nameof(this.GenWS)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool mGenWS;

        /// <summary>
        /// Template source file whose generated region Gen_CS replaces when producing the WeighterC
        /// output. If the file does not exist, a bare region block is written instead.
        /// </summary>
        public string CSharpPath_Weighter { get { return this.mCSharpPath_Weighter; } set { if (string.Equals(this.mCSharpPath_Weighter, value, System.StringComparison.Ordinal)) return; this.mCSharpPath_Weighter = value; this.NotifyPropertyChanged(nameof(this.CSharpPath_Weighter)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mCSharpPath_Weighter;

        /// <summary>
        /// Template source file for the WeighterAccessory output, handled the same way as
        /// CSharpPath_Weighter.
        /// </summary>
        public string CSharpPath_Accessory { get { return this.mCSharpPath_Accessory; } set { if (string.Equals(this.mCSharpPath_Accessory, value, System.StringComparison.Ordinal)) return; this.mCSharpPath_Accessory = value; this.NotifyPropertyChanged(nameof(this.CSharpPath_Accessory)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mCSharpPath_Accessory;

        /// <summary>
        /// Receives each user-facing error text. It may be null, in which case the text is dropped
        /// and only the false return reports the failure. The loaders call it on whatever thread
        /// runs them.
        /// </summary>
        public Action<string> ErrorMsgbox;

        /// <summary>
        /// Rows loaded from both sheets in sheet order. Layer rows get objectName "Items[n]" and
        /// accessory rows get "Accessory"; within the list, each pair of propName and objectName is
        /// unique.
        /// </summary>
        private List<WS_ItemInfo> infos = new List<WS_ItemInfo>();
        /// <summary>
        /// Endpoint strings, one per PLC. Their count decides how many device sheets the
        /// translation table reads.
        /// </summary>
        private DeviceAddr mDeviceAddrs = new DeviceAddr();
        /// <summary>
        /// Lookup from a PLC variable name to a device index, register kind and Modbus address.
        /// </summary>
        private DeviceTranslationTable mDeviceTranslationTable = new DeviceTranslationTable();

        public DataInfos()
        {

        }

        /// <summary>
        /// Takes the first translation entry whose PLC variable name equals plc_addr exactly, case
        /// and spacing included. When none matches it returns false with index -1, a null type and
        /// address 0. Later entries with the same name, for example on a later device sheet, are
        /// ignored.
        /// </summary>
        private bool AnalysisAddr(string plc_addr, out int plc_index, out string type, out int addr)
        {
            plc_index = -1;
            type = null;
            addr = 0;

            var query = this.mDeviceTranslationTable.Tables.Where((_cell) => _cell.PLCVarName == plc_addr);
            if (query.Count() == 0) return false;
            type = query.First().MBVarType;
            addr = query.First().MBAddr;
            plc_index = query.First().PLCIndex;
            return true;
        }

        /// <summary>
        /// Loads the endpoints and the translation table first, because the number of translation
        /// sheets comes from the endpoint count. It then clears infos so a reload does not trip the
        /// duplicate-name check against an earlier run. Layer rows load before accessory rows, and
        /// the first failure ends the run without calling the later loaders.
        /// </summary>
        public bool LoadXlsxFile()
        {
            string xlsxfile = this.XlsxFile;
            if (!mDeviceAddrs.Load(xlsxfile))
            {
                this.ErrorMsgbox?.Invoke("地址表加载异常");
                return false;
            }

            if (!mDeviceTranslationTable.Load(xlsxfile, mDeviceAddrs.EP.Count()))
            {
                this.ErrorMsgbox?.Invoke("加载转换表异常");
                return false;
            }

            infos.Clear();
            Progress = 0;
            if (!LoadXlsxFile_Weighter(xlsxfile))
            {
                this.ErrorMsgbox?.Invoke("加载 各层参数 异常");
                return false;
            }

            if (!LoadXlsxFile_Accessory(xlsxfile))
            {
                this.ErrorMsgbox?.Invoke("加载 参数 异常");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reloads the endpoint and translation tables before reading, so it can also run on its
        /// own. Rows are appended to infos, which is not cleared here.
        /// </summary>
        public bool LoadXlsxFile_Weighter(string xlsxfile)
        {
            if (!mDeviceAddrs.Load(xlsxfile))
            {
                this.ErrorMsgbox?.Invoke("地址表加载异常");
                return false;
            }

            if (!mDeviceTranslationTable.Load(xlsxfile, mDeviceAddrs.EP.Count()))
            {
                this.ErrorMsgbox?.Invoke("加载转换表异常");
                return false;
            }

            {
                // Fixed 1-based column positions on the sheet. Address columns start at
                // col_plcaddr, one column per layer.
                int col_desc = 2;
                int col_propName = 3;
                int col_type = 4;
                int col_scale = 5;
                int col_detail = 6;
                int col_plcaddr = 7;

                int cnt_letter = 0;

                using (var package = new OfficeOpenXml.ExcelPackage(new FileInfo(xlsxfile)))
                {
                    using (var sheet1 = package.Workbook.Worksheets["各层参数"])
                    {
                        // Scans header row 1 rightward from the first address column until a
                        // header cell is empty, counting headers that match the layer pattern (a
                        // letter A to F followed by fixed text). For example, layer headers in
                        // columns 7, 8 and 9 followed by an empty column give cnt_letter 3. The
                        // row loop later reads the cnt_letter columns that start at col_plcaddr.
                        int col = col_plcaddr;
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[A-F]层HMI寄存器");
                        while (true)
                        {
                            string field;
                            // An empty cell has a null Value, so ToString throws and the catch
                            // ends the scan.
                            try
                            {
                                field = sheet1.Cells[1, col].Value.ToString();
                            }
                            catch
                            {
                                break;
                            }

                            if (field == null) break;
                            if (field == "") break;
                            if (regex.IsMatch(field)) cnt_letter++;
                            col++;
                        }

                        // At least one layer column is required.
                        if (cnt_letter == 0)
                        {
                            this.ErrorMsgbox?.Invoke("X 层HMI寄存器 找不到");
                            return false;
                        }

                        // Data starts at row 2 and ends at the first row whose description cell is
                        // empty. A row that has a description but no property name or type aborts
                        // the whole load.
                        int row = 2;
                        while (true)
                        {
                            WS_ItemInfo ii = new WS_ItemInfo();
                            try
                            {
                                string field = sheet1.Cells[row, col_desc].Value.ToString();
                                ii.propDescription = field;
                            }
                            catch
                            {
                                break;
                            }

                            try
                            {
                                string field = sheet1.Cells[row, col_propName].Value.ToString();
                                ii.propName = field;
                            }
                            catch
                            {
                                this.ErrorMsgbox?.Invoke("没有属性名 描述:" + ii.propDescription);
                                return false;
                            }

                            try
                            {
                                string field = sheet1.Cells[row, col_type].Value.ToString();
                                ii.typeName = field;
                            }
                            catch
                            {
                                this.ErrorMsgbox?.Invoke("没有类型异常 描述:" + ii.propDescription);
                                return false;
                            }

                            // The scale cell is optional; a missing cell or non-numeric text keeps
                            // the default of 1.0.
                            try
                            {
                                string field = sheet1.Cells[row, col_scale].Value.ToString();
                                if (!string.IsNullOrEmpty(field))
                                {
                                    if (double.TryParse(field, out double _scale))
                                    {
                                        ii.scale = _scale;
                                    }
                                }
                            }
                            catch
                            {
                            }


                            // Trimming happens before the duplicate check, so names that differ
                            // only by surrounding spaces count as the same name.
                            ii.propName = ii.propName.Trim();
                            ii.typeName = ii.typeName.Trim();
                            ii.propDescription = ii.propDescription.Trim();
                            // One entry per layer is built from the same row, and the object name
                            // is the layer's position: the third layer column gives Items[2].
                            for (int item = 0; item < cnt_letter; item++)
                            {
                                ii.objectName = "Items[" + item.ToString() + "]";

                                // A repeated property name within the same layer aborts the load;
                                // the same name on different layers is expected.
                                if (infos.Any((info) => { return info.propName == ii.propName && info.objectName == ii.objectName; }))
                                {
                                    this.ErrorMsgbox?.Invoke("相同的属性名:" + ii.propName + " 对象:" + ii.objectName + " 描述:" + ii.propDescription);
                                    return false;
                                }

                                // A row may leave a layer's address cell empty. That layer then
                                // gets no entry for this row, and ii is reused for the next layer.
                                string field;
                                try
                                {
                                    field = sheet1.Cells[row, col_plcaddr + item].Value.ToString();
                                }
                                catch
                                {
                                    continue;
                                }

                                // The address text must name a variable in the translation table.
                                // The out parameters fill ii's PLC index, register kind and Modbus
                                // address directly.
                                if (!AnalysisAddr(field, out ii.plc_index, out ii.reg_type, out ii.mb_addr))
                                {
                                    this.ErrorMsgbox?.Invoke(field + " 不能转换为modbus地址 描述:" + ii.propDescription);
                                    return false;
                                }
                                this.infos.Add(ii);
                                // The list now holds ii, so later layers continue on a copy.
                                // Without the copy, the next layer would overwrite the entry just
                                // added.
                                ii = ii.Clone();
                            }

                            row++;
                            this.Progress += 1;
                            if (this.Progress >= 100) this.Progress = 50;
                        }
                    }
                }
            }


            // Progress is set to 100 once the sheet is finished.
            Progress = 100;
            return true;
        }

        /// <summary>
        /// Reads the "参数" sheet using the same columns as the layer sheet but with a single address
        /// column. Each row gives one entry with object name "Accessory". Unlike a layer row, an
        /// empty address cell here aborts the load. Progress is not reset and continues from the
        /// layer loader's 100, so the first row folds it back to 50.
        /// </summary>
        public bool LoadXlsxFile_Accessory(string xlsxfile)
        {
            int col_desc = 2;
            int col_propName = 3;
            int col_type = 4;
            int col_scale = 5;
            int col_detail = 6;
            int col_plcaddr = 7;
            using (var package = new OfficeOpenXml.ExcelPackage(new FileInfo(xlsxfile)))
            {
                using (var sheet1 = package.Workbook.Worksheets["参数"])
                {
                    int row = 2;
                    while (true)
                    {
                        WS_ItemInfo ii = new WS_ItemInfo();
                        try
                        {
                            string field = sheet1.Cells[row, col_desc].Value.ToString();
                            ii.propDescription = field;
                        }
                        catch
                        {
                            break;
                        }

                        try
                        {
                            string field = sheet1.Cells[row, col_propName].Value.ToString();
                            ii.propName = field;
                        }
                        catch
                        {
                            this.ErrorMsgbox?.Invoke("没有属性名 描述:" + ii.propDescription);
                            return false;
                        }

                        try
                        {
                            string field = sheet1.Cells[row, col_type].Value.ToString();
                            ii.typeName = field;
                        }
                        catch
                        {
                            this.ErrorMsgbox?.Invoke("没有类型异常 描述:" + ii.propDescription);
                            return false;
                        }

                        try
                        {
                            string field = sheet1.Cells[row, col_scale].Value.ToString();
                            if (!string.IsNullOrEmpty(field))
                            {
                                if (double.TryParse(field, out double _scale))
                                {
                                    ii.scale = _scale;
                                }
                            }
                        }
                        catch
                        {
                        }

                        ii.propName = ii.propName.Trim();
                        ii.typeName = ii.typeName.Trim();
                        ii.propDescription = ii.propDescription.Trim();
                        ii.objectName = "Accessory";

                        // Accessory names must be unique only among accessory rows, because layer
                        // entries carry different object names.
                        if (infos.Any((info) => { return info.propName == ii.propName && info.objectName == ii.objectName; }))
                        {
                            this.ErrorMsgbox?.Invoke("异常:相同的属性名 描述:" + ii.propDescription);
                            return false;
                        }


                        string addrField;
                        try
                        {
                            addrField = sheet1.Cells[row, col_plcaddr].Value.ToString();
                        }
                        catch
                        {
                            this.ErrorMsgbox?.Invoke("异常:没有地址 描述:" + ii.propDescription);
                            return false;
                        }

                        if (!AnalysisAddr(addrField, out ii.plc_index, out ii.reg_type, out ii.mb_addr))
                        {
                            this.ErrorMsgbox?.Invoke("异常:不能转换为modbus地址 描述:" + ii.propDescription);
                            return false;
                        }
                        this.infos.Add(ii);

                        row++;
                        this.Progress += 1;
                        if (this.Progress >= 100) this.Progress = 50;
                    }
                    Progress = 100;


                    return true;
                }
            }
        }

        /// <summary>
        /// Writes one auto-property per dictionary entry, indented for a class body, with the row
        /// description as its XML doc summary. GetPropertyType chooses bool or float as the
        /// property type. The whole block is wrapped in the same region marker that Gen_CS searches
        /// for, so the output can serve as a template on a later run.
        /// </summary>
        private void Gen_CS_Core(StreamWriter sw, Dictionary<string, WS_ItemInfo> dic)
        {
            sw.WriteLine("        #region 辅助代码生成");
            foreach (var ii in dic)
            {
                var info = ii.Value;
                sw.WriteLine("        /// <summary>");
                sw.WriteLine("        /// {0}", info.propDescription);
                sw.WriteLine("        /// </summary>");
                sw.Write("        public {0} {1}", info.GetPropertyType(), info.propName);
                sw.WriteLine(" { get; set; }");
                sw.WriteLine();
            }
            sw.WriteLine("        #endregion");

        }
        /// <summary>
        /// Collects accessory entries keyed by property name, keeping the first entry for each
        /// name, so the generated class has one property per name.
        /// </summary>
        private void Gen_CS_WeighterAccessory(StreamWriter sw)
        {
            Dictionary<string, WS_ItemInfo> dic = new Dictionary<string, WS_ItemInfo>();

            foreach (var info in this.infos)
            {
                if (info.objectName != "Accessory") continue;

                if (dic.ContainsKey(info.propName))
                {
                    continue;
                }
                dic.Add(info.propName, info);
            }

            Gen_CS_Core(sw, dic);
        }

        /// <summary>
        /// Layer entries repeat each property once per layer, so keying by name collapses Items[0],
        /// Items[1] and so on into a single property. The pattern matches object names with a
        /// one-digit index.
        /// </summary>
        private void Gen_CS_WeighterItem(StreamWriter sw)
        {
            Dictionary<string, WS_ItemInfo> dic = new Dictionary<string, WS_ItemInfo>();
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("Items\\[[0-9]\\]");
            foreach (var info in this.infos)
            {
                if (!regex.IsMatch(info.objectName)) continue;

                if (dic.ContainsKey(info.propName))
                {
                    continue;
                }
                dic.Add(info.propName, info);
            }

            Gen_CS_Core(sw, dic);
        }

        /// <summary>
        /// Writes &lt;spreadsheet folder&gt;/Generated/&lt;objname&gt;.cs, creating the folder if
        /// needed and overwriting any earlier output. When the template at csharppath exists, the
        /// template is copied line by line, except that the region headed by the fixed marker is
        /// replaced by core's output. That replaced region includes its own #region and #endregion
        /// lines and any regions nested inside it. Without a template, only the generated block is
        /// written.
        /// </summary>
        private void Gen_CS(Action<StreamWriter> core, string objname, string csharppath)
        {
            // States of the line copier: before the marker, inside the replaced region, and after
            // it.
            const int PASS_REGION_BEGIN = 0;
            const int PASS_REGION_CONTENT = 1;
            const int PASS_REGION_END = 2;

            int pass_reg_cnt = PASS_REGION_BEGIN;
            int regioncnt = 0;


            string cs_filepath = Path.Combine(Path.GetDirectoryName(this.XlsxFile), "Generated", objname + ".cs");
            if (!Directory.Exists(Path.GetDirectoryName(cs_filepath))) Directory.CreateDirectory(Path.GetDirectoryName(cs_filepath));
            StreamWriter sw = new StreamWriter(cs_filepath, false, Encoding.UTF8);


            if (File.Exists(csharppath))
            {
                StreamReader sr = new StreamReader(csharppath);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    switch (pass_reg_cnt)
                    {
                        case PASS_REGION_BEGIN:
                            // The marker line itself is not copied, because core writes its own
                            // marker.
                            if (line.Contains("#region 辅助代码生成"))
                            {
                                pass_reg_cnt = PASS_REGION_CONTENT;
                                regioncnt = 1;
                            }
                            else
                            {
                                sw.WriteLine(line);
                            }
                            break;
                        case PASS_REGION_CONTENT:
                            if (line.Contains("#region"))
                            {
                                regioncnt += 1;
                            }
                            else if (line.Contains("#endregion"))
                            {
                                regioncnt -= 1;
                                // Example: the marker sets the count to 1, an inner #region raises
                                // it to 2, that region's #endregion brings it back to 1, and the
                                // closing #endregion brings it to 0. core runs only when the count
                                // reaches zero, and that closing line is not copied either.
                                if (regioncnt == 0)
                                {
                                    core.Invoke(sw);
                                    pass_reg_cnt = PASS_REGION_END;
                                }
                            }
                            break;
                        case PASS_REGION_END:
                            sw.WriteLine(line);
                            break;
                    }
                }
                sr.Close();
                sw.Flush();
                sw.Close();
            }
            else
            {
                // With no template, the output is only the region block, with no class or
                // namespace around it.
                sw.WriteLine("#region 辅助代码生成");
                core.Invoke(sw);
                sw.WriteLine("#endregion");
                sw.Flush();
                sw.Close();
            }

        }

        /// <summary>
        /// Writes the accessory output first, then the layer output. Both read the same infos, so
        /// LoadXlsxFile must have succeeded first.
        /// </summary>
        public void Gen_CS()
        {
            Gen_CS(Gen_CS_WeighterAccessory, "WeighterAccessory", this.CSharpPath_Accessory);
            Gen_CS(Gen_CS_WeighterItem, "WeighterC", this.CSharpPath_Weighter);
        }

        /// <summary>
        /// Builds one device per endpoint string in sheet order, so a variable's DeviceIndex points
        /// to the same position in Devices as the "设备N" sheet it came from. Each infos entry,
        /// including every per-layer copy, becomes one variable. The group is then passed to Save
        /// with Generated/WS.xml next to the spreadsheet as the path.
        /// </summary>
        public void Gen_WS_XML()
        {
            PLCGroup pg = new PLCGroup();

            for (int plc_index = 0; plc_index < this.mDeviceAddrs.EP.Count(); plc_index++)
            {
                string ep = this.mDeviceAddrs.EP[plc_index];
                pg.Devices.Add(new PLCGroup.PLCDevice() { EP = StringConverter.ToIPEndPoint(ep) });
            }

            foreach (var ii in this.infos)
            {
                pg.Variables.Add(new PLCGroup.PLCVariable()
                {
                    DeviceIndex = ii.plc_index,
                    Mode = ii.reg_type,
                    Addr = ii.mb_addr,
                    Type = ii.typeName,
                    Scale = ii.scale,
                    OwnerName = ii.objectName,
                    PropertyName = ii.propName
                });
            }

            string pgfile = Path.Combine(Path.GetDirectoryName(this.XlsxFile), "Generated", "WS.xml");
            pg.Save(pgfile);
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyname)
        {
            // Copying the event to a local first means a handler removed on another thread between
            // the check and the call cannot lead to a null invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyname));
            }
        }
        #endregion
    }
}
