/*
 * Builds an about dialog for a program: the creator reads the file version of the given assembly
 * and an attribution text beside the program. It then passes both, with the name it was given, to
 * the window, which exposes them as read-only properties for its XAML.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace common_wpf
{
    public class AboutWindowCreator
    {
        private readonly string appName;
        private readonly Assembly assembly;
        public AboutWindowCreator(string appName, Assembly assembly)
        {
            this.appName = appName;
            this.assembly = assembly;
        }
        public AboutWindow Create()
        {
            // The version is read from the assembly's file on disk, so the assembly must have been
            // loaded from a file with a Location.
            var version = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            // The path resolves against the program's folder, whatever the working directory;
            // ReadAllText throws if the file is missing.
            return new AboutWindow(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"license\attrib.txt")), appName, version);
        }
    }

    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public string LicenseText { get; }
        public string SoftwareName { get; }
        public string SoftwareVersion { get; }
        
        public AboutWindow(string license_text, string software_name, string software_version)
        {
            LicenseText = license_text;
            SoftwareName = software_name;
            SoftwareVersion = software_version;

            // The window is its own data context, so bindings in its XAML read these three
            // properties directly.
            this.DataContext = this;

            InitializeComponent();
        }
    }
}
