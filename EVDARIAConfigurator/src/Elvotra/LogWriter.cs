/*
 * Appends semicolon-separated entries to a CSV log file whose path and on/off state live in the
 * main window view model. The internal constructor asks the user for a save location only when
 * logging is enabled and no file is set yet. It then writes a header stamp, and on cancel or any
 * error it switches logging off in the model. NFCLogWriter appends while logging stays on, and
 * NFCLogWriterFileClose clears the model's file state.
 */
using driver_config_common;
using driver_config_common.src.MVVM;
using NPP;
using System;
using System.IO;

namespace Elvotra
{
	public class LogWriter
	{
		private readonly string fileName;
		private readonly IAppNames appNames_;
		private readonly MainWindowViewModel model;
		private readonly IFileSelector fileSelector;

		internal LogWriter(IAppNames an, MainWindowViewModel model, IFileSelector fileSelector)
		{
			this.appNames_ = an;
			this.model = model;
			this.fileSelector = fileSelector;

			// Only in this case does a dialog open; otherwise the constructor just stores its
			// arguments and fileName stays null.
			if (model.NFCLogFileName == null && model.NFCWriteLogFile)
			{
				try
				{
					string date = DateTime.Now.ToString("dd.MM.yyyy-HH.mm.ss");
					string date_time = DateTime.Now.ToString("yyyyMMddHHmmss");
					fileName = "EVDARIA_Upload_" + date_time + ".csv";
					string subdir = "\\GardeTro";

					string temp_NFCLogFileName = fileSelector.PickFileSave(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + subdir, "CSV (*.csv)|*.csv",
						"Save EVDARIA Production Programmer LOG file", fileName);
					model.NFCSaveFileDialogActive = true;
					if (temp_NFCLogFileName != null)
					{
						model.NFCSaveFileDialogActive = false;
						model.NFCLogFileName = temp_NFCLogFileName;
						string fileNameShort = Path.GetFileName(model.NFCLogFileName);
						string statusMessage = "New log-file " + fileNameShort + " created";
						model.Status(statusMessage);
						model.NFCLogFileNameUI = fileNameShort;
						// Append mode creates the file if it is missing and keeps earlier content
						// when the user picks an existing file.
						using (StreamWriter sw = new StreamWriter(new FileStream((model.NFCLogFileName), FileMode.Append)))
						{
							string date_time_stamp = "TPP log file: " + date;
							sw.Write("{0};", date_time_stamp);
						}
					}
					else
					{
						// A cancelled dialog turns logging off, so later NFCLogWriter calls write
						// nothing.
						model.NFCSaveFileDialogActive = false;
						model.NFCWriteLogFile = false;
						model.NFCLogFileButtonState = false;
					}
				}
				catch
				{
					ShowCannotCreateLogFile();
					model.NFCLogFileName = null;
					model.NFCLogFileNameUI = null;
					model.NFCWriteLogFile = false;
					model.NFCSaveFileDialogActive = false;
					model.NFCLogFileButtonState = false;
				}
			}
		}

		/// <summary>
		/// Kept apart from the constructor, so that the constructor runs where WPF is not there.
		/// </summary>
		private void ShowCannotCreateLogFile()
		{
			System.Windows.MessageBox.Show("Cannot create TPP Log file! \nPlease check Windows admin rights to write a file!"
				, appNames_.AppName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
		}

		public LogWriter(string fileName)
		{
			this.fileName = fileName;
		}
		/// <summary>
		/// Writes to Log-file if checkbox ticked
		/// </summary>

		public void NFCLogWriter(string str1, string str2 = "-")
		{
			if (model.NFCWriteLogFile == true)
			{
				using (StreamWriter sw = new StreamWriter(new FileStream((model.NFCLogFileName), FileMode.Append)))
				{
					// "-" marks an omitted second field: str1 is then written alone with no
					// separator, otherwise both values are written, each followed by a semicolon.
					if (!str2.Equals("-"))
					{
						sw.Write("{0};{1};", str1, str2);
					}
					else
					{
						sw.Write("{0}", str1);
					}
				}
			}
		}

		public bool NFCLogWriterFileClose()
		{
			model.NFCLogFileName = null;
			model.NFCLogFileNameUI = null;
			model.NFCWriteLogFile = false;
			model.Status("Log-file closed");
			model.NFCLogFileButtonState = false;
			return true;
		}
	}
}
