/*
 * Main window that collects the spreadsheet path and two optional template paths from file
 * dialogs, then runs the load and generation on a worker thread. The grid binds to the window's
 * own path properties, while the rest of the window binds to the DataInfos instance. Button 1
 * copies the paths into DataInfos and starts Gen. Results and errors reach the user through
 * message boxes posted to the UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using Misc;


using Microsoft.Win32;

namespace Autogen_WS
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        public string XlsxPath { get { return this.mXlsxPath; } set { if (string.Equals(this.mXlsxPath, value, System.StringComparison.Ordinal)) return; this.mXlsxPath = value; this.NotifyPropertyChanged(nameof(this.XlsxPath)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mXlsxPath;

        public string CSharpPath_WeighterAccessory { get { return this.mCSharpPath_WeighterAccessory; } set { if (string.Equals(this.mCSharpPath_WeighterAccessory, value, System.StringComparison.Ordinal)) return; this.mCSharpPath_WeighterAccessory = value; this.NotifyPropertyChanged(nameof(this.CSharpPath_WeighterAccessory)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mCSharpPath_WeighterAccessory;

        public string CSharpPath_WeighterC { get { return this.mCSharpPath_WeighterC; } set { if (string.Equals(this.mCSharpPath_WeighterC, value, StringComparison.Ordinal)) return; this.mCSharpPath_WeighterC = value; this.NotifyPropertyChanged(nameof(this.CSharpPath_WeighterC)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mCSharpPath_WeighterC;

        public bool IsCreateCSharp { get { return this.mIsCreateCSharp; } set { if (this.mIsCreateCSharp == value) return; this.mIsCreateCSharp = value; this.NotifyPropertyChanged(nameof(this.IsCreateCSharp)); } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool mIsCreateCSharp;

        /// <summary>
        /// A single loader per window, reused across runs, so only one run may use it at a time.
        /// </summary>
        DataInfos di;
        /// <summary>
        /// The last worker started; a new run is refused while it is still alive.
        /// </summary>
        Thread thread;

        public MainWindow()
        {
            this.InitializeComponent();
            this.di = new DataInfos();
            // Gen runs off the UI thread, so errors are posted to the dispatcher rather than shown
            // from the worker.
            this.di.ErrorMsgbox = (msg) =>
            {
                this.Dispatcher.BeginInvoke(new Action<string>((_msg) =>
                {
                    MessageBox.Show(_msg);
                }), msg);
            };
            // The window as a whole binds to di, while the grid overrides this and binds to the
            // window itself.
            this.DataContext = this.di;
            this.grid_mainwindow.DataContext = this;
        }

        /// <summary>
        /// Worker entry point; param is unused because Start is called without an argument. C#
        /// generation is optional, and XML always follows a successful load. When the load fails,
        /// its error has already been reported, so the finish message is skipped.
        /// </summary>
        void Gen(object param)
        {
            if (!this.di.LoadXlsxFile()) return;

            if (this.IsCreateCSharp)
            {
                this.di.Gen_CS();
            }

            this.di.Gen_WS_XML();

            this.Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show("完成"); }));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // One run at a time: a second run would share the loader and its paths.
            if (this.thread != null && this.thread.IsAlive) return;

            FileInfo file;
            try
            {
                // FileInfo throws on a null or malformed path, which covers the case where no file
                // has been chosen yet.
                file = new FileInfo(this.XlsxPath);
            }
            catch
            {
                MessageBox.Show("请选择文件....", "Error");
                return;
            }


            if (!file.Exists)
            {
                System.Windows.MessageBox.Show("文件不存在！", "Error");
                return;
            }

            // The paths are copied on the UI thread before the worker starts. IsCreateCSharp is
            // not copied; the worker reads it when it runs.
            this.di.XlsxFile = this.XlsxPath;
            this.di.CSharpPath_Accessory = this.CSharpPath_WeighterAccessory;
            this.di.CSharpPath_Weighter = this.CSharpPath_WeighterC;
            this.thread = new Thread(this.Gen);
            this.thread.Start();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            // Only sets XlsxPath; nothing is loaded until button 1 is clicked.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "请选择HMI资源表";
            dlg.Filter = "excel文件(*.xlsx,*xlsm)|*.xlsx;*.xlsm";
            if (dlg.ShowDialog() == true)
            {
                this.XlsxPath = dlg.FileName;
            }
        }

        protected void NotifyPropertyChanged(string propertyname)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void button_cs0_Click(object sender, RoutedEventArgs e)
        {
            // The chosen file becomes the template for the accessory output. If it is left unset
            // or missing, a bare region block is produced.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "请选择 WeighterAccessory.cs";
            dlg.Filter = "cs文件(*.cs)|*.cs";
            if (dlg.ShowDialog() == true)
            {
                this.CSharpPath_WeighterAccessory = dlg.FileName;
            }
        }

        private void button_cs1_Click(object sender, RoutedEventArgs e)
        {
            // The chosen file becomes the template for the layer output, and the same rules as the
            // accessory template apply.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "请选择 WeighterC.cs";
            dlg.Filter = "cs文件(*.cs)|*.cs";
            if (dlg.ShowDialog() == true)
            {
                this.CSharpPath_WeighterC = dlg.FileName;
            }
        }
    }
}
