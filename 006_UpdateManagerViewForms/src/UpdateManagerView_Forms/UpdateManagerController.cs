/*
 * Acts as the WinForms application context that owns the update manager's back end: the MainCtrl
 * model, the category/product tree, the worker manager, an application and a background state
 * machine, and the IPC server. Create first tries to hand control to an instance that is already
 * running; only when no connection succeeds is a controller built and a decision made on whether
 * to check for updates. The view is created lazily, and every UI access is marshalled through
 * InvokeInMainThread under a lock on the controller, with a hidden form as fallback when no view
 * exists. CheckForUpdates hands the current background state a handler that turns the failed step
 * of a MainCtrl.DetectedException into a translated message box. FillModel rebuilds the tree from
 * server XML, and BeginUpdate/EndUpdate count nested updates to move the background state machine
 * between Updating and Idle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using ZALRIVO.Common;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.StateMachine;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Tables.KeyGenerators;
using ZALRIVO.Common.Threading;
using ZALRIVO.Common.Ui.WindowsForms;
using SharedLibrary.Tool;
using UpdateManager;
using UpdateManager.DataModel;
using UpdateManager.StateMachines;
using UpdateManager.StateMachines.Application;
using UpdateManager.StateMachines.Background;
using UpdateManager.StateMachines.Background.States;
using UpdateManagerCtrl;
using UpdateManagerView_Forms.IPC;
using UpdateManagerView_Forms.StateMachines.Application.States;
using UpdateManagerView_Forms.View;
using PropertyChangedEventArgs = SharedLibrary.Tool.PropertyChangedEventArgs;
using PropertyChangedEventHandler = SharedLibrary.Tool.PropertyChangedEventHandler;

namespace UpdateManagerView_Forms
{
	/// <summary>
	/// No MainForm is assigned in the shown code, so closing MainView does not end the message
	/// loop; ViewOnClosed switches the application state machine to Background instead.
	/// </summary>
	public class UpdateManagerController : ApplicationContext
	{
		/// <summary>
		/// Parameterless callback signature used by ViewLanguageChanged.
		/// </summary>
		public delegate void NotificationDelegate();

		#region Memeber
		/// <summary>
		/// For calling <see cref="InvokeInMainThread"/> if view is not already constructed.
		/// </summary>
		public Form DummyForm { get; private set; }


		/// <summary>
		/// Backing field for View; assignments go through the View setter so that event
		/// subscriptions follow the current view.
		/// </summary>
		private MainView view;

		private bool uiInitialized;

		/// <summary>
		/// Gets the underlying instance of [UpdateManager-CTRL].UpdateManagerCtrl.MainCtrl.
		/// </summary>
		public MainCtrl Model { get; private set; }

		/// <summary>
		/// Created first in the constructor with a reference to this controller and released in
		/// Dispose.
		/// </summary>
		public TextTranslations TextTranslations { get; private set; }

		/// <summary>
		/// Gets or sets the main view.
		/// </summary>
		/// <value>The view.</value>
		public MainView View
		{
			// Callers outside a lock(this) block may see the view change between reading and using
			// it, which is why the members of this class copy it to a local inside the lock.
			get
			{
				return view;
			}
			private set
			{
				// Assigning the same instance again does nothing, so handlers are never attached
				// twice and no redundant notification is raised.
				if (value != view)
				{
					// Detaching from the old view keeps a replaced or disposed view from calling
					// back into the controller.
					if (view != null)
					{
						view.SelectedLangChanged -= ViewOnSelectedLangChanged;
						view.Disposed -= ViewOnDisposed;
					}
					view = value;
					if (view != null)
					{
						view.SelectedLangChanged += ViewOnSelectedLangChanged;
						view.Disposed += ViewOnDisposed;
					}
					// Raised for every real change, including a change to null, so listeners
					// re-read the language even when no view remains.
					EmitViewLanguageChanged();
				}
			}
		}
		/// <summary>
		/// Viewis set to null.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="eventArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ViewOnDisposed(object sender, EventArgs eventArgs)
		{
			// Takes the same lock that guards View in CreateView, ViewOnClosed,
			// InvokeInMainThread, ShowUi and the background state handler.
			lock (this)
			{
				View = null;
			}
		}

		/// <summary>
		/// Viewons the SelectedLangChanged.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="propertyChangedEventArgs">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void ViewOnSelectedLangChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// A language change in the view is reported through the same event as a change of the
			// view itself.
			EmitViewLanguageChanged();
		}
		/// <summary>Event invoked when view changed.</summary>
		public event NotificationDelegate ViewLanguageChanged;
		private void EmitViewLanguageChanged()
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot produce a null reference.
			NotificationDelegate notificationDelegate = ViewLanguageChanged;
			if (notificationDelegate != null)
			{
				notificationDelegate();
			}
		}

		#endregion

		/// <summary>
		/// Gets the data model.
		/// </summary>
		/// <value>May be empty if no update has been performed. Otherwise contains at least one update.<br />
		/// Each table inside the row represents an abstraction layer. The first table is the top level abstraction layer (categories).<br />
		/// The last table represents the products.
		/// It is also possible to fill the data model with other type of data according to the desired content. We just have to define Type of this table and customise the View too.
		/// </value>
		public TableTree<uint> DataModel { get; private set; }

		/// <summary>
		/// Gets the worker manager.
		/// </summary>
		public WorkerManager WorkerManager { get; private set; }

		public UpdateManagerArguments Arguments { get; private set; }

		/// <summary>
		/// Selects between the Foreground and Background application states; the current state
		/// shows message boxes and reports status.
		/// </summary>
		public UpdateManagerStateMachine ApplicationStateMachine { get; private set; }
		/// <summary>
		/// Holds the state of background work (for example Idle or Updating) and supplies the
		/// description shown in the view.
		/// </summary>
		public BackgroundStateMachine BackgroundStateMachine { get; private set; }

		/// <summary>
		/// True unless the process was started with RunInBackground; when false, closing the window
		/// leaves running workers alone.
		/// </summary>
		public bool CancelBackgroundWorkWhenWindowClosed { get; private set; }


		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateManagerController"/> class.
		/// </summary>
		/// <param name="args">The arguments.</param>
		private UpdateManagerController(IEnumerable<string> args)
		{
			TextTranslations = new TextTranslations(this);

			DummyForm = new Form();
			// InvokeInMainThread can only hand work to this thread through a form with a handle.
			var dummyFormHandle = DummyForm.Handle;

			// Each node has two columns, an object (Category or Product) and a ProgressInfo.
			DataModel = new TableTree<uint>(new AutoIncrementKeyGenerator(nodeKey => false), new[] { typeof(object), typeof(ProgressInfo) });
			WorkerManager = new WorkerManager();

			// The HashSet drops duplicate arguments; the same set is handed to both
			// UpdateManagerArguments and MainCtrl.
			var stringArgs = new HashSet<string>(args);

			Arguments = new UpdateManagerArguments(stringArgs);

			CancelBackgroundWorkWhenWindowClosed = !Arguments.RunInBackground;

			Model = new MainCtrl(stringArgs);

			ApplicationStateMachine = new UpdateManagerStateMachine(this);
			BackgroundStateMachine = new BackgroundStateMachine(this);
			BackgroundStateMachine.StateChanged += BackgroundStateMachineOnStateChanged;

			// The initial state comes from Model.RunInBackground, not from
			// Arguments.RunInBackground.
			ApplicationStateMachine.SetState(Model.RunInBackground ? UpdateManagerStateMachine.StateIds.Background : UpdateManagerStateMachine.StateIds.Foreground);

			// The IPC server is started last, after both state machines exist and the initial
			// state is set.
			UpdateManagerIpcServer.StartServer(this);
		}

		/// <summary>
		/// State changes can be raised off the UI thread, so the description update is marshalled;
		/// if no view exists the change is not shown.
		/// </summary>
		private void BackgroundStateMachineOnStateChanged(object sender, StateChangedEventArgs e)
		{
			InvokeInMainThread(() =>
							   {
								lock (this)
								{
									var view = View;
									if (view != null)
									{
										view.StateDescription = BackgroundStateMachine.GetCurrentState().GetStateDescription();
									}
								}
							});
		}

		/// <summary>
		/// Constructor executed when called through external web link.
		/// </summary>
		/// <param name="args">The arguments.</param>
		/// <param name="controller">[Out] Receives the instance of controller when result is true</param>
		/// <param name="checkForUpdates">[Out] Assigned to true if caller should check for updates.</param>
		/// <returns>
		///   <c>true</c> if controller was constructed. Otherwise another instance is still running.
		/// </returns>
		public static bool Create(IEnumerable<string> args, out UpdateManagerController controller, out bool checkForUpdates)
		{
			// Parses the arguments once here and again in the private constructor from the same
			// set.
			var stringArgs = new HashSet<string>(args);

			var generalArgs = new UpdateManagerArguments(stringArgs);

			try
			{
				var client = new UpdateManagerIpcClient();

				// A successful connection means another instance owns the UI; it is asked to show
				// its window unless this start is a background start, and this process reports
				// false so it can exit.
				if (client.Connect(generalArgs))
				{
					if (!generalArgs.RunInBackground) client.Channel.ShowUserInterface();
					// Try to exit as soon as possible
					controller = null;
					checkForUpdates = false;
					return false;
				}
			}
			catch (Exception ex)
			{
				// A failure to connect is only logged and handled like "no other instance", so a
				// controller is still created.
				Logger.Error(string.Format("Error while connecting to IPC server: {0}", ex.Message));
			}

			controller = new UpdateManagerController(stringArgs);

			if (generalArgs.RunInBackground)
			{
				// Background starts check only when due. With an interval of 7 days and a last
				// check 10 days ago, now is past last+7 days, so checkForUpdates is true; a zero
				// interval always checks, a negative one never does.
				var checkInterval = controller.Model.AppProperties.CheckIntervalInDays;
				if (checkInterval >= TimeSpan.Zero)
				{
					if (checkInterval == TimeSpan.Zero || DateTimeOffset.UtcNow > controller.Model.AppProperties.LastCheckDatetime + checkInterval)
					{
						checkForUpdates = true;
						return true;
					}
				}
				checkForUpdates = false;
				return true;
			}
			// A foreground start always asks for an update check.
			checkForUpdates = true;
			return true;
		}

		#endregion

		/// <summary>
		/// Shortcut to the current background state, which decides what CheckForUpdates actually
		/// does.
		/// </summary>
		private AbstractBackgroundState BackgroundState
		{
			get
			{
				return BackgroundStateMachine.GetCurrentState();
			}
		}

		public void CheckForUpdates()
		{
			// The dictionary maps exception types to handlers; only MainCtrl.DetectedException is
			// handled here, and the failed step is read from its Data["Step"] entry.
			BackgroundState.CheckForUpdates(this, new Dictionary<Type, Action<Exception>>
			{
				{
					// All exception will be catch and report within the catch method.
					typeof (MainCtrl.DetectedException), exception =>
					{
						// Log and show exception on UI
						string programName = "UpdateManager";
						// If the step entry is missing the cast yields null and the default
						// message is shown.
						switch ((string)exception.Data["Step"])
						{
							case "Get UpdateWebServiceSoapClient":
								{
									XElement xTitle = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Title Exception", "UpdateManager.MainView.MessageBox.Title Exception", TextTranslations.DefaultLanguage, programName, "devel", Thread.CurrentThread.CurrentCulture);
									XElement xMsg = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Text Exception Wrong server URI Format", "UpdateManager.MainView.MessageBox.Text Exception", TextTranslations.DefaultLanguage, "Can't connect to the server.\r\nWrong Uri '{0}'\r\nSee help for more information.", "devel", Thread.CurrentThread.CurrentCulture);
									// Placeholder {0} of the translated text receives the full
									// name of the configured file location's URI.
									string msg = string.Format(Model.TextTranslate.GetTranstextText(xMsg), DirectoryHelper.GetFileLocation(Model).UriLocation.FullName);
									MainView.Logger.Debug(msg, exception);
									ApplicationStateMachine.GetCurrentState().ShowMessageBox(null, msg, Model.TextTranslate.GetTranstextText(xTitle), MessageBoxButtons.OK, MessageBoxIcon.Error);

									break;
								}
							case "Get CurrentUpdateManagerVersion":
								{
									// Builds the exception chain innermost-first: A wrapping B
									// wrapping C gives [C, B, A], so exceptions[0] is the root
									// cause.
									var exceptions = new List<Exception> { exception };
									while (exceptions[0].InnerException != null)
									{
										exceptions.Insert(0, exceptions[0].InnerException);
									}

									// A root FaultException maps to code 6 and a root
									// ArgumentException to 1; any other chain is classified by
									// MainView.AnalyseCommunicationException.
									int iError = exceptions[0] as FaultException != null ? 6 : exceptions[0] as ArgumentException != null ? 1 : MainView.AnalyseCommunicationException(exceptions);
									string strTitle, strMsg;
									switch (iError)
									{
										case 1:
										case 3:
											// For codes 1 and 3 the text depends on whether a
											// configured location exists for the service and
											// whether the endpoint equals the default address.
											if (DirectoryHelper.GetFileLocation(Model).SelectLocationFromNamespaceLocalname("UpdateWebServiceSoap", "Main") != null)
											{
												if (Model.UpdateWebServiceSoapClient.Endpoint.Address.Uri.OriginalString == "https://update.example/UpdateWebService.asmx")
												{
													strTitle = "updateManager MainView.MessageBox.Text Exception Wrong server URI 1";
													strMsg = "Can't connect to the server.\r\nCheck your connection to the server.\r\nCurrent Uri: '{1}'";
												}
												else
												{
													strTitle = "updateManager MainView.MessageBox.Text Exception Wrong server URI 2";
													strMsg = "Can't connect to the server.\r\nCheck your connection to the server.\r\nCurrent Uri: '{1}'\r\nDefault Uri: '{2}'";
												}
											}
											else
											{
												strTitle = "updateManager MainView.MessageBox.Text Exception Wrong server URI 3";
												strMsg = "Can't connect to the server.\r\nCheck your connection to the server.\r\nDefault Uri: '{2}'";
											}
											break;
										case 2:
											strTitle = "updateManager MainView.MessageBox.Text Exception Wrong Proxy Setting";
											strMsg = "Can't connect to the proxy.\r\nCheck your proxy settings.";
											break;
										case 4:
											strTitle = "updateManager MainView.MessageBox.Text Exception Security";
											strMsg = "For security reasons, the connection has been refused.\r\nCheck any device/software that can refuse the connection like 'Proxy', 'Firewall', 'Anti-Virus'...\r\nThose device/software have to accept connection to URI '{1}' port 80";
											break;
										case 5:
											strTitle = "updateManager MainView.MessageBox.Text Exception Connection timeout";
											strMsg = "Connection timeout. Occur when internet is very slow or when using wrong proxy setting.\r\nCheck your connection or increase the timeout limitation.";
											break;
										case 6:
											strTitle = "updateManager MainView.MessageBox.Text Exception Server fault";
											strMsg = "The server return an exception.\r\nTry again later and if the error persists, contact ZALRIVO-Support.";
											break;
										default:
											strTitle = "updateManager MainView.MessageBox.Text Exception Unknown connection exception";
											strMsg = "An error occurred during the connection to the server.\r\nTry again and if the error persists, contact ZALRIVO-Support.";
											break;
									}
									XElement xTitle = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Title Exception", "UpdateManager.MainView.MessageBox.Title Exception", TextTranslations.DefaultLanguage, programName, "devel", Thread.CurrentThread.CurrentCulture);
									XElement xMsg = Model.TextTranslate.GetSetText(strTitle, "UpdateManager.MainView.MessageBox.Text Exception", TextTranslations.DefaultLanguage, strMsg, "devel", Thread.CurrentThread.CurrentCulture);
									// Every variant is formatted with the same three arguments:
									// {0} file location, {1} current endpoint, {2} default
									// address; texts that use only some of them ignore the rest.
									string formatMessage = string.Format(Model.TextTranslate.GetTranstextText(xMsg), DirectoryHelper.GetFileLocation(Model).UriLocation.FullName, Model.UpdateWebServiceSoapClient.Endpoint.Address.Uri.OriginalString, "https://update.example/UpdateWebService.asmx");
									MainView.Logger.Debug(formatMessage, exception);
									ApplicationStateMachine.GetCurrentState().ShowMessageBox(null, formatMessage, Model.TextTranslate.GetTranstextText(xTitle), MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
								}
							case "CurrentUpdateManagerVersion to dico":
							case "Read current version UpdateManager":
							case "Compare version UpdateManager":
								{
									// Server return data not readable.
									XElement xTitle = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Title Exception", "UpdateManager.MainView.MessageBox.Title Exception", TextTranslations.DefaultLanguage, programName, "devel", Thread.CurrentThread.CurrentCulture);
									XElement xMsg = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Text Exception Server Returned Data", "UpdateManager.MainView.MessageBox.Text Exception", TextTranslations.DefaultLanguage, "The server return unknown responce.\r\nTry again later and if the error persists, contact ZALRIVO-Support.", "devel", Thread.CurrentThread.CurrentCulture);
									string msg = Model.TextTranslate.GetTranstextText(xMsg);
									Logger.Error(msg, exception);
									ApplicationStateMachine.GetCurrentState().ShowMessageBox(null, Model.TextTranslate.GetTranstextText(xMsg), Model.TextTranslate.GetTranstextText(xTitle), MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
								}
							// Failures in this step and in a canceled download are deliberately
							// silent: no log entry, no message box.
							case "Update UpdateWebServiceSoap into DB":
								{
									break;
								}
							case "Download UpdateManager Canceled":
								{
									break;
								}
							// Any step not listed, including a missing step, gets the generic
							// read/compare error.
							default:
								{
									XElement xTitle = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Title Exception", "UpdateManager.MainView.MessageBox.Title Exception", TextTranslations.DefaultLanguage, programName, "devel", Thread.CurrentThread.CurrentCulture);
									XElement xMsg = Model.TextTranslate.GetSetText("updateManager MainView.MessageBox.Text Exception Unknown connection exception", "UpdateManager.MainView.MessageBox.Text Exception", TextTranslations.DefaultLanguage, "An unknown error occurred during the process of reading the file version and comparison with the content server.\r\nTry again and if the error persists, contact ZALRIVO-Support.", "devel", Thread.CurrentThread.CurrentCulture);
									string msg = Model.TextTranslate.GetTranstextText(xMsg);
									Logger.Error(msg, exception);
									ApplicationStateMachine.GetCurrentState().ShowMessageBox(null, Model.TextTranslate.GetTranstextText(xMsg), Model.TextTranslate.GetTranstextText(xTitle), MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
								}
						}
					}
				}
			});
		}

		public string Pg5InstallationDirectory
		{
			get { return Arguments.Pg5Directory; }
		}

		public void ShowView()
		{
			ApplicationStateMachine.SetState(UpdateManagerStateMachine.StateIds.Foreground);
		}

		public void Shutdown()
		{
		}

		/// <summary>
		/// Stops the IPC server before releasing resources; fields are set to null so a second
		/// Dispose skips what was already released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			UpdateManagerIpcServer.StopServer();
			if (WorkerManager != null)
			{
				WorkerManager.Dispose();
				WorkerManager = null;
			}
			if (TextTranslations != null)
			{
				TextTranslations.Dispose();
				TextTranslations = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Always returns true; a new view is created only when none exists, and the Closed handler
		/// is attached only to that new view.
		/// </summary>
		public bool CreateView()
		{
			lock (this)
			{
				if (View == null)
				{
					View = new MainView(this, DataModel);
					View.Closed += ViewOnClosed;
				}
			}
			return true;
		}

		/// <summary>
		/// Closing the window cancels workers only for foreground starts, then returns to the
		/// Background state and drops the view so the next ShowUi creates a fresh one.
		/// </summary>
		private void ViewOnClosed(object sender, EventArgs eventArgs)
		{
			if (CancelBackgroundWorkWhenWindowClosed)
			{
				WorkerManager.Shutdown(false, false);
			}
			ApplicationStateMachine.SetState(UpdateManagerStateMachine.StateIds.Background);
			lock (this)
			{
				View = null;
			}
		}

		/// <summary>
		/// Runs the action on the UI thread: synchronously when already there, otherwise queued
		/// with BeginInvoke and run later. If the view has been disposed, the
		/// ObjectDisposedException is swallowed and the hidden form is used instead.
		/// </summary>
		public void InvokeInMainThread(Action action)
		{
			lock (this)
			{
				var view = View;
				if (view != null)
				{
					try
					{
						if(view.InvokeRequired)
							view.BeginInvoke(new Action(action));
						else
							action();
						return;
					}
					catch (ObjectDisposedException) { }
				}
			}
			// The hidden form's handle was forced in the constructor, so InvokeRequired and
			// BeginInvoke work here even before any view exists.
			if(DummyForm.InvokeRequired)
				DummyForm.BeginInvoke(new Action(action));
			else
				action();
		}

		/// <summary>
		/// Creates the view if needed, refreshes its state description, then shows and activates
		/// it, all on the UI thread and under the controller lock.
		/// </summary>
		public void ShowUi()
		{
			InvokeInMainThread(() =>
			{
				// UI does not require constructing anything.
				if (!uiInitialized)
				{
					uiInitialized = true;
				}

				lock (this)
				{
					// Controller not hiding also UI state just in case
					if (View == null && !CreateView()) return;
					View.StateDescription = BackgroundStateMachine.GetCurrentState().GetStateDescription();
					View.Show();
					View.Activate();
				}
			});
		}

		/// <summary>
		/// When background work returns to idle, the current application state first reports
		/// status, then handles the end of the work.
		/// </summary>
		public void OnBackgroundIdleStateActivated()
		{
			AbstractApplicationState state = ApplicationStateMachine.GetCurrentState();
			state.ReportStatusToPg5(this);
			state.OnBackgroundWorkFinished(this);
		}

		/// <summary>
		/// Adds the given top-level categories under the tree's root key on the UI thread; iRow is
		/// not used.
		/// </summary>
		public void FillModel(IEnumerable<XElement> xCategories, int subCategoryLevel, int iRow)
		{
			// Call this method inside the main thread.
			InvokeInMainThread(() =>
			{
				FillModel(DataModel.NullKey, xCategories, subCategoryLevel);
			});
		}

		/// <summary>
		/// Recursive: each category node is added, then its active subcategories, then one Product
		/// node per file of each product.
		/// </summary>
		public void FillModel(uint parentCategoryNodeKey, IEnumerable<XElement> xCategories, int subCategoryLevel)
		{
			try
			{
				// Events are suspended for the whole fill and resumed in finally, so a throw from
				// a bad status still resumes them.
				DataModel.SuspendEvents();

				foreach (var xCategory in xCategories)
				{
					var cProdId = Model.UpdateCtrlFromServer.GetCategoryId(xCategory);
					var refEntity = Model.UpdateCtrlFromServer.GetCategoryRefEntity(xCategory);
					var category = new Category(cProdId, refEntity);

					var nodeIndex = DataModel.AddNode(parentCategoryNodeKey, category);

					// Subcategories are those whose parent reference equals this category's id,
					// whose active flag is not "0", ordered by position, one level deeper.
					FillModel(nodeIndex, from t in Model.UpdateCtrlFromServer.SelectCategory()
										 where Model.UpdateCtrlFromServer.GetCategoryRefCat(t) == cProdId
										 && Model.UpdateCtrlFromServer.GetCategoryActif(t) != "0"
										 orderby Model.UpdateCtrlFromServer.GetCategoryPosition(t)
										 select t, subCategoryLevel + 1);

					foreach (var xProduct in Model.UpdateCtrlFromServer.GetProductRelateRefCat(xCategory))
					{
						cProdId = Model.UpdateCtrlFromServer.GetProductId(xProduct);
						refEntity = Model.UpdateCtrlFromServer.GetProductRefEntity(xProduct);

						// Files are ordered by their dotted version parsed with VersionEx rather
						// than by string.
						foreach (XElement xFile in Model.UpdateCtrlFromServer.GetFileRelateRefProd(xProduct).OrderBy(x => VersionEx.Parse(Model.UpdateCtrlFromServer.GetFileVersion(x), '.')))
						{
							var idFile = Model.UpdateCtrlFromServer.GetFileId(xFile);
							var dicParams = KeyValueStringConverter.ConvertStringToKeyValue(Model.UpdateCtrlFromServer.GetFileParams(xFile));
							UpdateStatus updateStatus;
							// An update status that does not parse as UpdateStatus aborts the
							// whole fill with an exception.
							if (!Enum.TryParse(dicParams["updatestatus"], true, out updateStatus))
							{
								throw new ApplicationException("UpdateStatus unknown");
							}
							string version;
							// Obsolete files take their version from the client-side record named
							// by the "clientid" parameter; First throws if that record is missing.
							if (updateStatus == UpdateStatus.Obsolete)
							{
								XElement xClientFile = Model.UpdateCtrlFromClient.SelectFile(Model.UpdateCtrlFromClient.TabFileColId, dicParams["clientid"]).First();
								version = Model.UpdateCtrlFromClient.GetFileVersionstring(xClientFile);
								// The version string is preferred; the plain version is the
								// fallback when it is empty.
								if (string.IsNullOrEmpty(version))
									version = Model.UpdateCtrlFromClient.GetFileVersion(xClientFile);
							}
							else
							{
								version = Model.UpdateCtrlFromServer.GetFileVersionstring(xFile);
								if (string.IsNullOrEmpty(version))
									version = Model.UpdateCtrlFromServer.GetFileVersion(xFile);

							}


							// Only Update, NewLevel and NewProduct files get a severity from the
							// server: "1" gives Optional, "2" Recommended, and any other value
							// Important; every other status stays None.
							var severity = UpdateSeverity.None;
							if (updateStatus == UpdateStatus.Update || updateStatus == UpdateStatus.NewLevel || updateStatus == UpdateStatus.NewProduct)
							{
								switch (Model.UpdateCtrlFromServer.GetFileSeverity(xFile))
								{
									case "1":
										severity = UpdateSeverity.Optional;
										break;
									case "2":
										severity = UpdateSeverity.Recommended;
										break;
									default:
										severity = UpdateSeverity.Important;
										break;
								}
							}
							// Obsolete files keep an empty size. Otherwise the byte count is
							// grouped; with a comma separator the pattern is "#,###", giving
							// 1234567 as "1,234,567".
							var size = string.Empty;
							if (updateStatus != UpdateStatus.Obsolete)
							{
								size = long.Parse(Model.UpdateCtrlFromServer.GetFileSize(xFile)).ToString(string.Format("#{0}###", CultureInfo.CurrentUICulture.NumberFormat.NumberGroupSeparator));
							}

							// update status of the file
							var product = new Product(idFile, refEntity, updateStatus, version, severity, size);
							DataModel.AddNode(nodeIndex, product);
						}
					}
				}
			}
			finally
			{
				DataModel.ResumeEvents();
			}
		}

		public void OnFinishedCheckingForUpdates()
		{
			Model.ReportToPg5();
		}

		/// <summary>
		/// Nesting counter: Begin, Begin, End, End sets Updating on the first Begin and Idle only
		/// on the last End.
		/// </summary>
		private uint updateCount;

		public void BeginUpdate()
		{
			updateCount++;
			if (updateCount == 1)
			{
				BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.Updating);
			}
		}

		public void EndUpdate()
		{
			updateCount--;
			if (updateCount == 0)
			{
				BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.Idle);
			}
		}
	}
}
