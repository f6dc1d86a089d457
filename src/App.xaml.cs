/*
 * Hooks an application-wide handler in the constructor so that any unhandled exception is shown in
 * a message box with a fixed prefix and the exception's full text.
 */
using System;
using System.Windows;

namespace Autogen_WS
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App() : base()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => {
                string msg = e.ExceptionObject.ToString();
                MessageBox.Show("fjdisaojferioa" + Environment.NewLine + msg);
            };

        }
    }
}
