/*
 * Tests for DataInfos that build small workbooks with EPPlus in a fresh temp folder, run the load
 * and generate steps, and check the generated C# files and the XML map. MakeWorkbook builds one
 * valid workbook, and each test passes a tweak that edits it before saving. Error messages reach
 * the test through the ErrorMsgbox callback into a shared list. The map is checked by loading
 * Generated/WS.xml into a PLCGroup and flattening each variable with Describe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autogen_WS;
using OfficeOpenXml;
using Xunit;

namespace Autogen_WS.Tests
{
    /// <summary>
    /// Drives DataInfos as MainWindow.Gen does, on workbooks made in a temp folder.
    /// </summary>
    public class DataInfosTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and Dispose
        /// removes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "Autogen_WS_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by the ErrorMsgbox callback set in NewDataInfos. The failure theory looks up
        /// exact messages here.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        public DataInfosTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        /// <summary>
        /// Two devices; layers A and B on the layer sheet; one accessory row. The tweak changes the
        /// workbook before it is saved.
        /// </summary>
        private string MakeWorkbook(Action<ExcelPackage> tweak = null)
        {
            // Generated output is expected in a "Generated" folder beside this file.
            string xlsx = Path.Combine(this.dir, "HMI资源表.xlsx");
            using (var package = new ExcelPackage())
            {
                var addrs = package.Workbook.Worksheets.Add("设备地址");
                SetRow(addrs, 1, 1, "设备", "地址");
                SetRow(addrs, 2, 1, "PLC0", "127.0.0.1:502");
                SetRow(addrs, 3, 1, "PLC1", "127.0.0.1:503");

                var dev0 = package.Workbook.Worksheets.Add("设备0");
                // Values start at column B, so the register name sits in B, the area tag in F and
                // the address in H.
                SetRow(dev0, 2, 2, "D0_W1", null, null, null, "[4区]保持寄存器", null, 101);
                SetRow(dev0, 3, 2, "D0_W2", null, null, null, "[4区]保持寄存器", null, 102);
                SetRow(dev0, 4, 2, "D0_A", null, null, null, "[0区]线圈", null, 1);

                var dev1 = package.Workbook.Worksheets.Add("设备1");
                SetRow(dev1, 2, 2, "D1_W1", null, null, null, "[3区]输入寄存器", null, 201);
                SetRow(dev1, 3, 2, "D1_W2", null, null, null, "[3区]输入寄存器", null, 202);

                var layers = package.Workbook.Worksheets.Add("各层参数");
                // Layer sheet headers: B description, C property name, D type, E scale, F note, G
                // and H the per-layer register columns.
                SetRow(layers, 1, 2, "描述", "属性名", "类型", "倍率", "说明", "A层HMI寄存器", "B层HMI寄存器");
                SetRow(layers, 2, 2, "重量", "Weight", "float", 0.5, null, "D0_W1", "D1_W1");
                SetRow(layers, 3, 2, "使能", "Enable", "bool", null, null, "D0_W2", "D1_W2");

                var accessory = package.Workbook.Worksheets.Add("参数");
                SetRow(accessory, 1, 2, "描述", "属性名", "类型", "倍率", "说明", "HMI寄存器");
                SetRow(accessory, 2, 2, "报警", "Alarm", "bool", null, null, "D0_A");

                tweak?.Invoke(package);
                package.SaveAs(new FileInfo(xlsx));
            }
            return xlsx;
        }

        private static void SetRow(ExcelWorksheet sheet, int row, int col, params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // Null entries leave the cell empty, so they act as placeholders that skip
                // columns.
                if (values[i] != null) sheet.Cells[row, col + i].Value = values[i];
            }
        }

        private DataInfos NewDataInfos(string xlsx)
        {
            return new DataInfos() { XlsxFile = xlsx, ErrorMsgbox = (msg) => this.errors.Add(msg) };
        }

        /// <summary>
        /// Loads the workbook, writes only the XML map and reads it back.
        /// </summary>
        private PLCGroup LoadAndReadMap(string xlsx)
        {
            DataInfos di = this.NewDataInfos(xlsx);
            Assert.True(di.LoadXlsxFile(), string.Join(" | ", this.errors));
            di.Gen_WS_XML();
            PLCGroup pg = new PLCGroup();
            pg.Load(Path.Combine(this.dir, "Generated", "WS.xml"));
            return pg;
        }

        private static string Describe(PLCGroup.PLCVariable v)
        {
            // Joined in the same order as the expected strings in the tests: owner, property,
            // device index, mode, address, type, scale.
            return string.Join(",", v.OwnerName, v.PropertyName, v.DeviceIndex, v.Mode, v.Addr, v.Type, v.Scale);
        }

        [Fact]
        public void Generate_WritesCSharpAndMapThatLoadsBack()
        {
            string xlsx = this.MakeWorkbook();
            string weighterC = Path.Combine(this.dir, "WeighterC.cs");
            // Only the outer region block is expected to be replaced, including the nested region;
            // lines before and after it must survive unchanged.
            File.WriteAllLines(weighterC, new[]
            {
                "    public class WeighterC",
                "    {",
                "        public int Keep { get; set; }",
                "        #region 辅助代码生成",
                "        public float Old { get; set; }",
                "        #region 内部",
                "        public int Inner;",
                "        #endregion",
                "        #endregion",
                "        public int After { get; set; }",
                "    }",
            });

            DataInfos di = this.NewDataInfos(xlsx);
            di.CSharpPath_Weighter = weighterC;
            // This folder is never created. The test still expects a generated accessory file,
            // wrapped in an extra pair of region lines.
            di.CSharpPath_Accessory = Path.Combine(this.dir, "none", "WeighterAccessory.cs");
            Assert.True(di.LoadXlsxFile());
            di.Gen_CS();
            di.Gen_WS_XML();

            Assert.Empty(this.errors);
            Assert.Equal(new[]
            {
                "    public class WeighterC",
                "    {",
                "        public int Keep { get; set; }",
                "        #region 辅助代码生成",
                "        /// <summary>",
                "        /// 重量",
                "        /// </summary>",
                "        public float Weight { get; set; }",
                "",
                "        /// <summary>",
                "        /// 使能",
                "        /// </summary>",
                "        public bool Enable { get; set; }",
                "",
                "        #endregion",
                "        public int After { get; set; }",
                "    }",
            }, File.ReadAllLines(Path.Combine(this.dir, "Generated", "WeighterC.cs")));
            Assert.Equal(new[]
            {
                "#region 辅助代码生成",
                "        #region 辅助代码生成",
                "        /// <summary>",
                "        /// 报警",
                "        /// </summary>",
                "        public bool Alarm { get; set; }",
                "",
                "        #endregion",
                "#endregion",
            }, File.ReadAllLines(Path.Combine(this.dir, "Generated", "WeighterAccessory.cs")));

            PLCGroup pg = new PLCGroup();
            pg.Load(Path.Combine(this.dir, "Generated", "WS.xml"));
            // Device order follows the rows of the address sheet.
            Assert.Equal(new[] { "127.0.0.1:502", "127.0.0.1:503" }, pg.Devices.Select((d) => d.EP.ToString()));
            // Expected addresses are one less than the sheet values (101 gives 100, 1 gives 0).
            // Mode matches the area tag ([4区] gives 4, [0区] gives 0). A blank scale is expected as
            // 1.
            Assert.Equal(new[]
            {
                "Items[0],Weight,0,4,100,float,0.5",
                "Items[1],Weight,1,3,200,float,0.5",
                "Items[0],Enable,0,4,101,bool,1",
                "Items[1],Enable,1,3,201,bool,1",
                "Accessory,Alarm,0,0,0,bool,1",
            }, pg.Variables.Select(Describe));
        }

        [Fact]
        public void OneLayerColumn_LoadsItems0Only_AndMapCreatesGeneratedFolder()
        {
            // Clearing H1 removes the B-layer header, so only Items[0] entries are expected.
            string xlsx = this.MakeWorkbook((p) => p.Workbook.Worksheets["各层参数"].Cells[1, 8].Value = null);

            PLCGroup pg = this.LoadAndReadMap(xlsx);

            Assert.Equal(new[]
            {
                "Items[0],Weight,0,4,100,float,0.5",
                "Items[0],Enable,0,4,101,bool,1",
                "Accessory,Alarm,0,0,0,bool,1",
            }, pg.Variables.Select(Describe));
        }

        [Fact]
        public void DeviceSheet_SkipsRowsWithoutAreaTagOrIntegerAddress()
        {
            string xlsx = this.MakeWorkbook((p) =>
            {
                var sheet = p.Workbook.Worksheets["设备0"];
                // Inserting two rows moves the original D0_W1 row down to row 4. Both inserted
                // rows reuse the name D0_W1.
                sheet.InsertRow(2, 2);
                // No "[n区]" tag in the area cell.
                SetRow(sheet, 2, 2, "D0_W1", null, null, null, "保持寄存器", null, 7);
                // Address is not an integer. Weight must still resolve to the original row, with
                // address 100.
                SetRow(sheet, 3, 2, "D0_W1", null, null, null, "[1区]离散输入", null, "x7");
            });

            PLCGroup pg = this.LoadAndReadMap(xlsx);

            Assert.Equal("Items[0],Weight,0,4,100,float,0.5", Describe(pg.Variables[0]));
        }

        public static IEnumerable<object[]> LoadFailures()
        {
            // With the address sheet deleted, loading must report the address-table failure.
            yield return new object[] { "地址表加载异常", new Action<ExcelPackage>((p) => p.Workbook.Worksheets.Delete("设备地址")) };
            // G2 is the A-layer register for 重量, and NOPE names no device register.
            yield return new object[] { "NOPE 不能转换为modbus地址 描述:重量", new Action<ExcelPackage>((p) => p.Workbook.Worksheets["各层参数"].Cells[2, 7].Value = "NOPE") };
            // C3 is the property name of 使能. The trailing space must not make it differ from
            // Weight.
            yield return new object[] { "相同的属性名:Weight 对象:Items[0] 描述:使能", new Action<ExcelPackage>((p) => p.Workbook.Worksheets["各层参数"].Cells[3, 3].Value = "Weight ") };
            // G2 on the accessory sheet is the register cell of 报警.
            yield return new object[] { "异常:没有地址 描述:报警", new Action<ExcelPackage>((p) => p.Workbook.Worksheets["参数"].Cells[2, 7].Value = null) };
            // Writes over the G1 and H1 headers of the layer sheet with names that do not follow
            // the expected layer-column form.
            yield return new object[] { "X 层HMI寄存器 找不到", new Action<ExcelPackage>((p) => SetRow(p.Workbook.Worksheets["各层参数"], 1, 7, "G层HMI寄存器", "HMI寄存器")) };
        }

        [Theory]
        [MemberData(nameof(LoadFailures))]
        public void Load_ReportsFailureAndStops(string message, Action<ExcelPackage> tweak)
        {
            DataInfos di = this.NewDataInfos(this.MakeWorkbook(tweak));

            // Each case must make LoadXlsxFile return false and report its exact message.
            Assert.False(di.LoadXlsxFile());
            Assert.Contains(message, this.errors);
        }
    }
}
