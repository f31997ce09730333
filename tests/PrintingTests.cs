/*
 * Tests label printing from the main window. A fake printer list and a fake settings dialog let
 * the operator's choices be made in code, and printing goes to a per-printer output folder where
 * each document lands as a .prn file. The chosen settings are checked after a save and reload. The
 * last test saves and loads the application settings on their own and shows that a file with an
 * unexpected key loads as nothing.
 */
using NPP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZalviRel;
using ZalviRel.Printing;
using ZalviRel.ViewModels;

namespace Tests
{
    public class PrintingTests
    {
        /// <summary>
        /// A unique printer name gives each run its own output folder, so files from other runs
        /// cannot satisfy the checks.
        /// </summary>
        private static readonly string printer = "Label printer " + Guid.NewGuid().ToString("N");

        private class Printers : IPrinterQuerist
        {
            /// <summary>
            /// The label printer is second in the list, which is why the dialog double picks index
            /// 1.
            /// </summary>
            public IEnumerable<QueriedPrinterInfo> Query() => new[] { new QueriedPrinterInfo("Office"), new QueriedPrinterInfo(printer) };
        }

        /// <summary>
        /// Stands for the dialog: the operator picks the label printer, types two free texts,
        /// prints a test label and presses OK.
        /// </summary>
        private class OperatorAtTheDialog : IWindowFactory, IPrintingSettingsWindow
        {
            public object DataContext { get; private set; }

            public IPrintingSettingsWindow ProducePrinterSettingsWindow(List<LabelDimensions> labelSizes, PrintingSettingsWindowResult printingSettings,
                Func<IEnumerable<QueriedPrinterInfo>> getPrinters, Action<PrintingSettingsWindowResult> testPrint)
            {
                DataContext = new PrintingSettingsViewModel(labelSizes, printingSettings, getPrinters, testPrint);
                return this;
            }

            public bool? ShowDialog()
            {
                // The view model is built by ProducePrinterSettingsWindow, which must therefore
                // run before ShowDialog.
                var vm = (PrintingSettingsViewModel)DataContext;
                vm.SelectedPrinterIndex = 1;
                vm.SelectedPrinter = vm.Printers[1];
                // Keeps the label size at whatever index the view model already selected.
                vm.SelectedLabelSize = vm.LabelSizes[vm.SelectedLabelSizeIndex];
                vm.FreeTextBox1Value = "Line one";
                vm.FreeTextBox2Value = "Line two";
                // The test print goes out before OK, so a label appears without any driver being
                // programmed.
                vm.TestPrintCommand.Execute(null);
                return true;
            }

            public void InitializeComponent() { }
        }

        private static string PrintedLabel(string documentName)
        {
            // Each printed document is expected as its name plus .prn inside the printer's output
            // folder.
            return Path.Combine(RawPrint.Printer.OutputFolder(printer), documentName + ".prn");
        }

        [Fact]
        public void ProgrammedDriverGetsALabelWithItsCurrentAndTheFreeTexts()
        {
            using (var env = new TestEnvironment())
            {
                env.AddTag(TestEnvironment.StTag);
                var vm = env.CreateViewModel(new OperatorAtTheDialog(), new Printers());
                vm.PrintingSettingsCommand.Execute(null);
                // The test label carries serial number 0 because no driver has been programmed
                // yet.
                Assert.Contains("Line one", File.ReadAllText(PrintedLabel("Label for serial no 0")));

                vm.PrintingEnabled = true;
                env.ProgramInAutomaticWriteMode(vm, TestEnvironment.StConfiguration);

                string zpl = File.ReadAllText(PrintedLabel("Label for serial no 10000001"));
                Assert.StartsWith("^XA", zpl);
                // The label shows the 700 mA current of the loaded configuration.
                Assert.Contains("^FD700 mA^FS", zpl);
                Assert.Contains("^FDLine one^FS", zpl);
                Assert.Contains("^FDLine two^FS", zpl);
                Assert.Equal(10000001UL, vm.PrintHistory.GetLastLabel().SerialNumber);

                // The choices are kept for the next start.
                var saved = new ApplicationSettingsSerializer(env.FileNames.appAppdataFolder).Load();
                Assert.Equal(printer, saved.printSettings.SelectedPrinterName);
                Assert.Equal(30u, saved.printSettings.LabelWidthValue);
                Assert.True(saved.printSettings.PrintingEnabled);
                Assert.Equal("Line two", saved.basicLabelContent.LabelFreeText2);
                // A new view model reads the saved settings and starts with printing enabled.
                Assert.True(env.CreateViewModel().PrintingEnabled);
            }
            // The printer's output folder is removed separately from the environment.
            Directory.Delete(RawPrint.Printer.OutputFolder(printer), true);
        }

        [Fact]
        public void NothingIsPrintedWhilePrintingIsDisabled()
        {
            using (var env = new TestEnvironment())
            {
                env.AddTag(TestEnvironment.StTag);
                var vm = env.CreateViewModel(new OperatorAtTheDialog(), new Printers());
                vm.PrintingSettingsCommand.Execute(null);
                // Removing the folder after the test print means any later print would recreate
                // it, which the final check rules out.
                Directory.Delete(RawPrint.Printer.OutputFolder(printer), true);

                env.ProgramInAutomaticWriteMode(vm, TestEnvironment.StConfiguration);

                Assert.False(vm.PrintingEnabled);
                Assert.False(Directory.Exists(RawPrint.Printer.OutputFolder(printer)));
                Assert.Null(vm.PrintHistory.GetLastLabel());
            }
        }

        [Fact]
        public void ApplicationSettingsAreSavedAndLoadedWhole()
        {
            using (var env = new TestEnvironment())
            {
                var serializer = new ApplicationSettingsSerializer(env.FileNames.appAppdataFolder);
                // With no settings file yet, Load returns null.
                Assert.Null(serializer.Load());

                Assert.True(serializer.Save(new ApplicationSettings
                {
                    printSettings = new ApplicationSettings.PrintSettings { SelectedPrinterName = "P", LabelWidthValue = 30, LabelHeightValue = 15, PrintingEnabled = true },
                    basicLabelContent = new ApplicationSettings.BasicLabelContent { LabelFreeText1 = "a", LabelFreeText2 = "b" }
                }));
                var loaded = serializer.Load();
                Assert.Equal("P", loaded.printSettings.SelectedPrinterName);
                Assert.Equal(15u, loaded.printSettings.LabelHeightValue);
                Assert.Equal("b", loaded.basicLabelContent.LabelFreeText2);

                string file = Path.Combine(env.FileNames.appAppdataFolder, "app_settings.json");
                File.WriteAllText(file, File.ReadAllText(file).Replace("\"labelFreeText2\"", "\"other\""));
                // Renaming one key makes the whole file unreadable to Load, which then returns
                // null instead of a partial result.
                Assert.Null(serializer.Load());
            }
        }
    }
}
