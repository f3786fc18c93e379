/*
 * Exposes an ErrorLogType flag set as one boolean per log level. Toggling any level pushes the
 * whole set to ErrorLog.SetLogFilter, and the filter is also applied once on construction. Two
 * commands open the current log file or the log folder through the shell, each only if the path
 * exists.
 */
using System;
using System.Windows.Input;
using BLSoft;
using NormeVex.ViewModel;
using NormeVex;

namespace SuperTicker.Player.Common.ViewModel
{
    public class LogViewModel : ModelBase
    {
        /// <summary>
        /// Holds the combined flags; each boolean property below reads and writes one bit of it.
        /// </summary>
        private ErrorLogType _LogSetting;
        public LogViewModel(ErrorLogType logFilter)
        {
            LogSetting = logFilter;
            ErrorLog.SetLogFilter(LogSetting);
            OpenCurrentLogCommand = new DelegateCommand(x =>
            {
                // The path is rebuilt on each execution from ErrorLog's folder and current file
                // name, so it follows whichever file is current at that moment.
                var logFile = System.IO.Path.Combine(ErrorLog.LogFolder, ErrorLog.CurrentLogFileName);
                if(System.IO.File.Exists(logFile))
                {
                    // Starting a file path hands the file to its associated program.
                    System.Diagnostics.Process.Start(logFile);
                }

            }, false);

            OpenLogFolderCommand = new DelegateCommand(x =>
            {
                var logFolder = ErrorLog.LogFolder;
                if (System.IO.Directory.Exists(logFolder))
                {
                    // Starting a folder path opens it in the shell's file browser.
                    System.Diagnostics.Process.Start(logFolder);
                }

            }, false);
        }

        public ErrorLogType LogSetting
        {
            get { return _LogSetting; }
            set
            {
                _LogSetting = value;
                NotifyPropertyChanged("LogSetting");
            }
        }


        public bool LogError
        {
            // Example: with Error and Warning set, LogError is true and LogDebug is false.
            get { return (LogSetting & ErrorLogType.Error) != 0; }
            set
            {
                if (value)
                {
                    // Setting ORs the bit in and clearing ANDs with its complement, so the other
                    // levels are untouched; re-setting a bit that is already set changes nothing
                    // but still reapplies the filter and notifies.
                    LogSetting |= ErrorLogType.Error;
                }
                else
                {
                    // Example: Error|Info with LogError set to false leaves Info.
                    LogSetting &= ~ErrorLogType.Error;
                }
                // Assigning LogSetting above has already raised LogSetting; the filter then
                // receives the full combined set, and LogError is announced separately.
                ErrorLog.SetLogFilter(LogSetting);
                NotifyPropertyChanged("LogError");
            }
        }
        public bool LogWarning
        {
            get { return (LogSetting & ErrorLogType.Warning) != 0; }
            set
            {
                if (value)
                {
                    LogSetting |= ErrorLogType.Warning;
                }
                else
                {
                    LogSetting &= ~ErrorLogType.Warning;
                }
                // The same sequence applies to every level: update the bit, reapply the full
                // filter, then raise the level's own name.
                ErrorLog.SetLogFilter(LogSetting);
                NotifyPropertyChanged("LogWarning");
            }
        }
        public bool LogInfo
        {
            get { return (LogSetting & ErrorLogType.Info) != 0; }
            set
            {
                if (value)
                {
                    LogSetting |= ErrorLogType.Info;
                }
                else
                {
                    LogSetting &= ~ErrorLogType.Info;
                }
                ErrorLog.SetLogFilter(LogSetting);
                NotifyPropertyChanged("LogInfo");
            }
        }
        public bool LogDebug
        {
            get { return (LogSetting & ErrorLogType.Debug) != 0; }
            set
            {
                if (value)
                {
                    LogSetting |= ErrorLogType.Debug;
                }
                else
                {
                    LogSetting &= ~ErrorLogType.Debug;
                }
                ErrorLog.SetLogFilter(LogSetting);
                NotifyPropertyChanged("LogDebug");
            }
        }
        public bool LogPerformance
        {
            get { return (LogSetting & ErrorLogType.Performance) != 0; }
            set
            {
                if (value)
                {
                    LogSetting |= ErrorLogType.Performance;
                }
                else
                {
                    LogSetting &= ~ErrorLogType.Performance;
                }
                ErrorLog.SetLogFilter(LogSetting);
                NotifyPropertyChanged("LogPerformance");
            }
        }

        public bool LogException
        {
            get { return (LogSetting & ErrorLogType.Exception) != 0; }
            set
            {
                if (value)
                {
                    LogSetting |= ErrorLogType.Exception;
                }
                else
                {
                    LogSetting &= ~ErrorLogType.Exception;
                }
                ErrorLog.SetLogFilter(LogSetting);
                NotifyPropertyChanged("LogException");
            }
        }

        public ICommand OpenCurrentLogCommand { get; set; }
        public ICommand OpenLogFolderCommand { get; set; }
    }
}
