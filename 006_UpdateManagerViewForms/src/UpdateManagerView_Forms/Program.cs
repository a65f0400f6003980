/*
 * Starts the Windows Forms update manager and turns the outcome into the process exit code. A
 * static constructor hooks the AppDomain exception events before Main runs. Main then sets up
 * logging and the Application-level handlers, builds the controller from the arguments and may
 * check for updates. It then either returns at once or runs the message loop. The shared _mainCtrl
 * field lets the UI-thread exception handler and the application-exit handler forward to the
 * controller's model once Main has assigned it.
 */
#region Using Directives

using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using ZALRIVO.Common.Logging;

#endregion

namespace UpdateManagerView_Forms
{
    public static class Program
    {
        private static UpdateManagerCtrl.MainCtrl _mainCtrl;
        private static ILog _logger;

        /// <summary>
        /// The type initializer runs before Main, so both AppDomain handlers are in place before
        /// any other startup code can throw.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomainFirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        private static void CurrentDomainFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // This handler fires for every thrown exception, caught or not, and can fire before
            // Main assigns _logger, hence the null check.
            if (_logger != null)
                _logger.Debug(string.Format("CurrentDomainFirstChanceException [{0}] : '{1}' - {2}", e.Exception.GetType().Name,e.Exception.Message,e.Exception.StackTrace));
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Without a logger the only output is a message box; once Main has created the logger,
            // the exception is logged at Debug level instead.
            if (_logger == null) MessageBox.Show(string.Format("CurrentDomainUnhandledException [{0}] : '{1}'", e.ExceptionObject.GetType().Name, ((Exception)e.ExceptionObject).Message));
            if (_logger != null)
                _logger.Debug(string.Format("CurrentDomainUnhandledException [{0}] : '{1}'", e.ExceptionObject.GetType().Name, ((Exception)e.ExceptionObject).Message));
        }

        [STAThread]
        static int Main( string[] args )
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            _logger = LogManager.GetLogger(typeof(Program));
            _logger.Debug("Start Application");
            Logger.AddLogger(new Log4NetLogger(_logger));
            Application.ThreadException += DoThreadExceptionEventHandler;
            Application.ApplicationExit += DoApplicationExit;

            UpdateManagerController ctrl = null;
            try
            {
                bool autoCheck;
                // A false result from Create is reported as ReturnCode.AlreadyRunning, and
                // whatever ctrl Create assigned is still disposed in the finally block.
                if (UpdateManagerController.Create(args, out ctrl, out autoCheck))
                {
                    _mainCtrl = ctrl.Model;

                    if (autoCheck)
                    {
                        ctrl.CheckForUpdates();
                    }

                    // In background mode without an automatic check, no window is run and the
                    // model's current return value becomes the exit code.
                    if (autoCheck == false && _mainCtrl.RunInBackground)
                    {
                        return _mainCtrl.ReturnedApplicationValue;
                    }

                    Application.Run(ctrl);

                    return _mainCtrl.ReturnedApplicationValue;
                }

                return ReturnCode.AlreadyRunning;
            }
            catch (Exception)
            {
                // Any exception raised during startup or the message loop becomes ReturnCode.Error
                // without being logged.
                return ReturnCode.Error;
            }
            finally
            {
                // Return expressions are evaluated before this block runs, so
                // ReturnedApplicationValue is read before the controller is disposed.
                if (ctrl != null)
                {
                    ctrl.Dispose();
                }
            }
        }

        /// <summary>
        /// Handle UI Thread Exception
        /// </summary>
        private static void DoThreadExceptionEventHandler(
            object sender, ThreadExceptionEventArgs e)
        {
            if (_mainCtrl != null)
            {
                _mainCtrl.ApplicationUnhandledException(sender, e);
            }
            else
            {
                _logger.Warn("Application unhandle exception. MainCtrl not constructed", e.Exception);
            }
        }

        private static void DoApplicationExit(object sender, EventArgs e)
        {
            _logger.Debug("DoApplicationExit() called");
            // ApplicationEnding is skipped if Main never assigned the model or the model already
            // reports itself as exited.
            if (_mainCtrl != null && !_mainCtrl.IsApplicationExited)
            {
                _mainCtrl.ApplicationEnding();
            }
        }
    }
}
