/*
 * Implements the main window of an update manager. It shows a tree of products and categories,
 * filters that tree by the user's options, and lets the user update checked products, download or
 * update a single one, or open its target folder from a context menu. Data flows from the
 * controller's TableTree through a TableTreeFilter that reads visibleNodeKeys into the
 * ProductTableTreeView. HideRowsBasedOnOptions rebuilds that set on every model node event.
 * Updates and downloads run as WorkerTasks off the UI thread, and ProgressHandler events are
 * marshalled back with Invoke to write a ProgressInfo into the status column. Errors go into
 * errorTree, which flags products and opens the error pane. UI texts come from a translation store
 * and are rewritten when the culture changes, and the chosen culture persists in an XML-backed
 * constant table.
 */
namespace UpdateManagerView_Forms.View
{
	#region

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml.Linq;
	using log4net;
	using ZALRIVO.Common.Threading;
	using UpdateManager.DataModel;
	using UpdateManagerCtrl;
	using UpdateManagerCtrl.ProductTypeHandlers;
	using UpdateManagerView_Forms.UI;
	using System.Collections;
	using DbEmbedded;
	using ZALRIVO.Common;
	using ZALRIVO.Common.Tables;
	using ZALRIVO.Common.Ui.WindowsForms;
	using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;
	using ZALRIVO.Common.Helpers;
	using ZALRIVO.Common.Exceptions;
	using ZALRIVO.Common.Tables.KeyGenerators;
	using uint32 = System.UInt32;
	using SharedLibrary.IO;
	using SharedLibrary.Tool;
	using PropertyChangedEventArgs = SharedLibrary.Tool.PropertyChangedEventArgs;
	using PropertyChangedEventHandler = SharedLibrary.Tool.PropertyChangedEventHandler;
	using Font = System.Drawing.Font;
	using UiHelpers = UpdateManagerView_Forms.UI.UiHelpers;

	#endregion

	public class MainView : Form
	{
		#region Logger

		/// <summary>
		/// Static, so the static AnalyseCommunicationException and CommunicationExceptionUnmanaged
		/// can log through it as well. The logger is named after Program, not after this form.
		/// </summary>
		public static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

		#endregion
		
		#region FormsLibraryAddons.SuspendResumeLayout

		/// <summary>
		/// Created in DoLoad and disposed in DoClosed. LocalConfigCtrlShowCategoryChanged,
		/// LocalConfigCtrlShowOptionsChanged, DoSelectedLangChanged and RetrieveText all call into
		/// it, so those paths need the form to have loaded first.
		/// </summary>
		private FormsLibraryAddons.SuspendResumeLayout _suspendResumeLayout;

		#endregion

		#region FormsLibraryAddons.SuspendResumeLayout

		/// <summary>
		/// Controls whose Text RetrieveText rewrites on a language change. Each entry's Tag is a
		/// Dictionary&lt;int, object&gt;: key 0 picks the RetrieveText case, key 3 holds the
		/// translation reference, and key 4 picks the DoControlTextDisposed cleanup. DoClosed sets
		/// the field to null, after which DoControlTextDisposed returns at once.
		/// </summary>
		private List<Control> _lCtrlWithText;

		#endregion

		#region Options (strings)

		/// <summary>
		/// Column handles of the "constant" table. The constructor sets them by creating the
		/// columns when the database file is new, or by looking them up by name when it already
		/// exists.
		/// </summary>
		public DbColumn TabConstantColName { get; private set; }
		public DbColumn TabConstantColValue { get; private set; }
		/// <summary>
		/// NameSpace and LocalName are the keys under which the constructor looks up the database
		/// file location. FileName is the relative path it inserts when no entry exists yet.
		/// </summary>
		public const string NameSpace = "MainView";
		public const string LocalName = "Main";
		public const string FileName = "MainView.xml";

		/// <summary>
		/// Opened in the constructor over the resolved file location. DoClosing calls Save on it
		/// unless the close was cancelled.
		/// </summary>
		readonly DbManager _dbManager;
		/// <summary>
		/// Name/value table with its primary key on the name column. It holds the "CultureInfo"
		/// entry that the constructor reads and SelectedLang overwrites.
		/// </summary>
		readonly DbTable _dbTableConstant;
		

		/// <summary>
		/// Keys for the help file location entries that GetHelpFile looks up or inserts.
		/// </summary>
		const string HelpNameSpace = "HelpFiles";
		const string HelpFileName = "UpdateManagerHelp_en.chm";
		
		/// <summary>
		/// Context menu of the product tree view. Every item's Tag gets a dictionary from
		/// DoTextTranslateRefresh whose key 3 is read by RetrieveText and cleared by DoClosed.
		/// </summary>
		readonly ContextMenu _contextMenu;
		readonly MenuItem _menuItemDownloadFile;
		readonly MenuItem _menuItemUpdatePackage;
		readonly MenuItem _menuItemOpenFileLocation;
		/// <summary>
		/// These four items start disabled and invisible. DoContextMenuPopup and EnableButtonMenu
		/// only change the download, update and open-location items, so nothing in this class shows
		/// them.
		/// </summary>
		readonly MenuItem _menuItemHideUpdate;
		readonly MenuItem _menuItemUnHideUpdate;
		readonly MenuItem _menuItemShowHidedeUpdate;
		readonly MenuItem _menuItemUnShowHidedeUpdate;

		#endregion

		#region DataColumns

		/// <summary>
		/// Column indexes into each node's values. Column 0 holds the node's own object (a Product
		/// or a Category), which is why lookups use GetValue(key, 0). ColumnStatus holds a
		/// ProgressInfo while an update or download runs for that row, and null otherwise.
		/// </summary>
		public const int ColumnFile = 0;
		public const int ColumnStatus = 1;
		public const int ColumnVersion = 2;
		public const int ColumnSeverity = 3;
		public const int ColumnSize = 4;

		#endregion

		#region Variables

		/// <summary>
		/// Gives access to the application model, its translation store, server data and the worker
		/// manager that runs the background tasks.
		/// </summary>
		private UpdateManagerController controller;
		/// <summary>
		/// Displays filteredModel. Its Selection drives the description pane, the context menu and
		/// the menu actions.
		/// </summary>
		private ProductTableTreeView productTableTreeView;
		/// <summary>
		/// Rebuilt by the Model setter on every model change, so anything holding the old filter
		/// keeps a disposed instance.
		/// </summary>
		private TableTreeFilter<uint32> filteredModel;
		private TableTree<uint32> model;
		private string stateDescription;
		/// <summary>
		/// Tasks whose update threw MissingDependencyException. Worker threads create and fill the
		/// list lazily under pendingWorkerTasksLock.
		/// </summary>
		private List<WorkerTask> pendingWorkerTasks;
		private ErrorView errorView;
		private bool errorViewVisible;
		private bool _bHidedPackageShown;
		private int _progressBarRow;
		private long _progressBarScall;
		private readonly ProgressBar _progressBar;
		private readonly Panel _progressBarPanel;
		private Control _tablCtrlBackup;
		/// <summary>
		/// Checked by DoClosing and by DoContextMenuPopup, which hides the three file items while
		/// it is true.
		/// </summary>
		private bool _progressBarInRun;
		/// <summary>
		/// Cancellation flag polled by ProgressHandlerOnProgress on every progress event. The
		/// Cancel button and DoClosing set it, and each update or download start resets it.
		/// </summary>
		private bool _progressBarToCancel;
		/// <summary>
		/// The unfiltered product tree. The getter hands it out as is, and the private setter
		/// rewires the filter, event handlers and view around a new instance.
		/// </summary>
		public TableTree<uint32> Model
		{
			get
			{
				return model;
			}
			// The order of steps matters: detach the view, snapshot the old rows, unhook the old
			// model and dispose its filter, swap, replay the removal, then build the new filter,
			// hook the new model, attach the view and replay the additions. Swapping before taking
			// the snapshot would lose the rows the UI still shows.
			private set
			{
				// Assigning the current instance again does no work at all, so it can't be used to
				// force a refilter.
				if (value == model)
				{
					// Nothing has changed
					return;
				}

				// Unassociate the view from the old model if any
				if (productTableTreeView != null)
				{
					// The view is detached first so it never reads from the filter that is about
					// to be disposed below.
					productTableTreeView.Model = null;
				}

				// Store the old items as a cache to clean-up the UI when the model is set null without emitting the "NodesRemoved" event
				List<Tuple<uint32, object[]>> cachedItems = null;
				if (model != null)
				{
					cachedItems = new List<Tuple<uint32, object[]>>();
					// Each key is copied together with its value array, so the removal replay
					// further down still has the old rows after the field points elsewhere.
					foreach (uint32 key in model.EnumerateKeys())
					{
						cachedItems.Add(new Tuple<uint32, object[]>(key, model.GetValues(key)));
					}
					// Model still returns the old tree here because the field is only swapped
					// below, so these unsubscriptions reach the old instance.
					filteredModel.NodesModified -= ModelOnNodesModified;
					filteredModel.Dispose();
					Model.NodesAdded -= ModelOnNodesAdded;
					Model.NodesRemoved -= ModelOnNodesRemoved;
				}
				model = value;

				// Emit the "RemoveNode" event on the cache to let the UI updates itself
				if (cachedItems != null)
				{
					// The replay passes the new model as sender. ModelOnNodesRemoved forwards to
					// ModelOnNodesModified, which recomputes visibility and the Update button
					// against whatever Model is now.
					ModelOnNodesRemoved(model, new TableModelNodesRemovedEventArgs<uint32>(cachedItems.Select(tuple => tuple.Item1), cachedItems.Select(tuple => tuple.Item2)));
				}

				if (model != null)
				{
					// The filter wraps the new tree and asks TableTreeFilterFunction for each
					// node. That function reads visibleNodeKeys, which HideRowsBasedOnOptions
					// fills.
					filteredModel = new TableTreeFilter<uint32>(false)
					                 	{
					                 		FilterFunction = TableTreeFilterFunction, 
											InternalTree = model
					                 	};
					filteredModel.NodesModified += ModelOnNodesModified;
					// Hooked after the filter, so the filter has taken in added nodes before
					// HideRowsBasedOnOptions refilters them.
					Model.NodesAdded += ModelOnNodesAdded;
					Model.NodesRemoved += ModelOnNodesRemoved;

					if (productTableTreeView != null)
					{
						productTableTreeView.Model = filteredModel;
					}
					
					// Replays every key of the new tree as added, so visibility, the filter and
					// the Update button state are computed for the initial content, not only for
					// later changes.
					ModelOnNodesAdded(model, new TableModelNodeEventArgs<uint32>(model.EnumerateKeys()));
				}
				else
				{
					// With no tree there is no filter either, so later code testing filteredModel
					// for null skips the refilter.
					filteredModel = null;
				}
			}
		}
		/// <summary>
		/// Decides whether one node survives the filter. A node that has children, all of which
		/// were filtered out (filteredSubNodeCount 0), is hidden without a lookup. For example, a
		/// category with two products, neither of them in visibleNodeKeys, disappears even if the
		/// category itself is in the set. Leaf nodes and nodes with visible children are visible
		/// only if visibleNodeKeys contains them.
		/// </summary>
		private bool TableTreeFilterFunction(ITableTree<uint32> tableTree, uint32 nodeKey, uint filteredSubNodeCount)
		{
			if (filteredSubNodeCount == 0 && tableTree.GetChildCount(nodeKey) > 0)
			{
				// Help performance by only checking whether a node is visible if not all of its children are filtered
				return false;
			}

			return visibleNodeKeys.Contains(nodeKey);
		}

		/// <summary>
		/// A non-empty value goes through GetSetText as the translation id for labelTitle. Null or
		/// empty restores the default title id. The raw value also goes to stateDescriptionLabel,
		/// which the constructor hides.
		/// </summary>
		public string StateDescription
		{
			get { return stateDescription; }
			set
			{
				stateDescription = value;
				if (!String.IsNullOrEmpty(stateDescription))
				{
					GetSetText(labelTitle, stateDescription);
				}
				else
				{
					GetSetText(labelTitle, "updateManager MainView.labelTitle");
				}
				stateDescriptionLabel.Text = stateDescription;
			}
		}
		
		/// <summary>
		/// Product node keys with at least one error entry. ErrorTreeOnNodesAdded fills it, it is
		/// cleared only once errorTree is empty, and the tree view reads it through
		/// ProductHasError.
		/// </summary>
		private HashSet<uint32> productsWithErrors = new HashSet<uint>();
		
		/// <summary>
		/// Rebuilt from scratch by HideRowsBasedOnOptions on every model event and option change,
		/// and read by TableTreeFilterFunction.
		/// </summary>
		private readonly HashSet<uint32> visibleNodeKeys = new HashSet<uint>();
		private object pendingWorkerTasksLock = new object();
		/// <summary>
		/// ErrorEntry nodes with auto-increment keys. ErrorView displays this tree, and the
		/// NodesAdded and NodesRemoved handlers below keep productsWithErrors and the pane in step
		/// with it.
		/// </summary>
		private readonly TableTree<uint32> errorTree = new TableTree<uint32>(new AutoIncrementKeyGenerator(), typeof(ErrorEntry));
		/// <summary>
		/// Serialises changes of errorViewVisible together with the split container updates in the
		/// ErrorViewVisible setter.
		/// </summary>
		private object errorViewLock = new object();
		#endregion Variables
		
		#region ContructorAndDestructor

		/// <summary>
		/// The construction order matters. The database and the stored culture come first, so the
		/// texts created later use that culture. The designer controls must exist before the error
		/// and tree views are added to their panels. The tree view must exist before Model is
		/// assigned, so the setter can attach the new filter to it. _lCtrlWithText is only created
		/// at the end, and DoLoad fills it.
		/// </summary>
		public MainView(UpdateManagerController controller, TableTree<uint32> dataModel)
		{
			// A static assignment, so the most recently constructed MainView becomes the target
			// for every AbstractInvoker user in the process.
			AbstractInvoker.Instance = new WindowsFormsInvoker(this);

			this.controller = controller;

			#region db

			{
				// Looks up the stored location of the database file. The first time, it inserts an
				// entry that resolves FileName against the database directory. Either way the
				// entry is then turned into an absolute UriInfo.
				XElement xFile = DirectoryHelper.GetFileLocation(this.controller.Model).SelectLocationFromNamespaceLocalname(NameSpace, LocalName);
				if (xFile == null)
				{
					Uri pathRelative = new Uri(FileName, UriKind.Relative);
					xFile = DirectoryHelper.GetFileLocation(this.controller.Model).InsertLocation(NameSpace, LocalName, DirectoryHelper.GetFileLocation(this.controller.Model).DatabaseDirectory, pathRelative);
				}
				SharedLibrary.IO.UriInfo uriInfo = DirectoryHelper.GetFileLocation(this.controller.Model).GetAbsoluteUri(xFile);

				// When the file is absent, the schema is built in memory: a root role, tablespace
				// "self", database "mainview", schema "public" and table "constant". Save in
				// DoClosing writes it to the file.
				if (!uriInfo.Exists)
				{
					_dbManager = new DbManager(uriInfo);

					DbRole roleRoot = _dbManager.Repository.AddRole("root", true, true, true, true, true, true, true, null, true, -1, null, null);
					DbTablespace tablespace = _dbManager.Repository.AddTablespace("self", roleRoot);
					DbSchema schemaPublic = _dbManager.Repository.AddDatabase("mainview", roleRoot, tablespace, -1, null).AddSchema("public", roleRoot, String.Format("{0}; {1}; MainCtrl.cs", "Lanverex-Calvirel Controls AG", "Jane Doe, John Roe"));

					_dbTableConstant = schemaPublic.AddTable("constant", roleRoot);
					// The name column is typed xs:NCName, so constant names must be valid XML
					// names without a colon, like "CultureInfo". The value column is a plain
					// xs:string.
					TabConstantColName = _dbTableConstant.AddColumn(255, "name", _dbManager.Repository.DataTypeSet.DataType("xs:NCName"), 0, null, null, true, null);
					TabConstantColValue = _dbTableConstant.AddColumn(255, "value", _dbManager.Repository.DataTypeSet.DataType("xs:string"), 0, null, null, false, null);
					_dbTableConstant.AddConstraintPrimary("k_constant", null, null, TabConstantColName);
				}
				else
				{
					// For an existing file the table and columns are found by the same names the
					// branch above creates, so renaming any of them in one branch breaks the
					// other.
					_dbManager = new DbManager(uriInfo);

					_dbTableConstant = _dbManager.Repository.Database("mainview").Schema("public").Table("constant");
					TabConstantColName = _dbTableConstant.Column("name");
					TabConstantColValue = _dbTableConstant.Column("value");
				}
			}

			#endregion db

			#region constant

			{
				// On the first run the controller's default culture name is inserted, so
				// GetConstantValue below always gets an element belonging to this table.
				XElement xConstant = SelectConstantFromName("CultureInfo");
				if (xConstant == null)
				{
					xConstant = InsertConstant("CultureInfo", this.controller.Model.DefaultCultureInfo.Name);
				}
				// The UI thread gets this culture, and the worker threads get it as their default:
				// they send it to the service as userlang. A stored name that is not a valid culture
				// name makes the CultureInfo constructor throw, and construction stops.
				Thread.CurrentThread.CurrentCulture = new CultureInfo(GetConstantValue(xConstant));
				CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture;
			}

			#endregion constant

			// Builds the designer controls that the lines below add the error view, tree view and
			// header into.
			InitializeComponent();
			errorView = new ErrorView
			            	{
			            		Dock = DockStyle.Fill,
			            		Controller = this.controller,
			            		ErrorTree = errorTree
			            	};
			// Activating an error entry selects its product row, as ErrorViewOnErrorActivated
			// shows.
			errorView.ErrorActivated += ErrorViewOnErrorActivated;
			mainSplitContainer.Panel2.Controls.Add(errorView);

			// From here on, every error added or removed marks or unmarks products and shows or
			// hides the lower pane.
			errorTree.NodesAdded += ErrorTreeOnNodesAdded;
			errorTree.NodesRemoved += ErrorTreeOnNodesRemoved;

			stateDescriptionLabel.Hide();
			
			
			// ProductHasError is handed to the view so it can ask, per product node, whether it is
			// currently flagged in productsWithErrors.
			productTableTreeView = new ProductTableTreeView(this.controller, ProductHasError)
			                    	{
			                    		Dock = DockStyle.Fill
			                    	};
			productTableTreeView.Selection.Modified += SelectionOnModified;
			tableContainerPanel.Controls.Add(productTableTreeView);


			// Goes through the property setter, which builds filteredModel, hooks the node events
			// and runs the first visibility pass.
			Model = dataModel;
			
			
			var productTableTreeViewHeader = new ProductTableTreeViewHeader(productTableTreeView)
			                                 	{
			                                 		Dock = DockStyle.Fill,
													VisibleNodeTypeId = ProductTableTreeView.ProductNodeTypeId
			                                 	};
			// Read only after Model was assigned, because the setter creates the filter this line
			// hands to the error view.
			errorView.ProductTree = filteredModel;
			
			productTableHeaderContainerPanel.Controls.Add(productTableTreeViewHeader);

			// The progress bar fills its panel. EnableButtonMenu hides the panel, and
			// DrawTextOnProgressBar centres text using the panel's size.
			_progressBarPanel = new Panel
			                    	{
			                    		Location = new Point(0, 0),
			                    		Margin = new Padding(0, 0, 0, 0),
			                    	};

			_progressBar = new ProgressBar
			               	{
			               		Dock = DockStyle.Fill,
			               		Location = new Point(0, 0),
			               		Margin = new Padding(0, 0, 0, 0)
			               	};

			_progressBarPanel.Controls.Add(_progressBar);

			// Right Click
			_menuItemDownloadFile = new MenuItem();
			_menuItemUpdatePackage = new MenuItem();
			_menuItemOpenFileLocation = new MenuItem();
			_menuItemHideUpdate = new MenuItem
			                      	{
			                      		Enabled = false,
			                      		Visible = false
			                      	};
			_menuItemUnHideUpdate = new MenuItem
			                        	{
			                        		Enabled = false,
			                        		Visible = false
			                        	};
			_menuItemShowHidedeUpdate = new MenuItem
			                            	{
			                            		Enabled = false,
			                            		Visible = false
			                            	};
			_menuItemUnShowHidedeUpdate = new MenuItem
			                              	{
			                              		Enabled = false,
			                              		Visible = false
			                              	};

			_contextMenu = new ContextMenu();
			_contextMenu.MenuItems.Add(_menuItemDownloadFile);
			_contextMenu.MenuItems.Add(_menuItemUpdatePackage);
			_contextMenu.MenuItems.Add(_menuItemOpenFileLocation);
			_contextMenu.MenuItems.Add(_menuItemHideUpdate);
			_contextMenu.MenuItems.Add(_menuItemUnHideUpdate);
			_contextMenu.MenuItems.Add(_menuItemShowHidedeUpdate);
			_contextMenu.MenuItems.Add(_menuItemUnShowHidedeUpdate);

			// The menu is attached only to the product tree view, so right-clicking elsewhere on
			// the form shows nothing.
			productTableTreeView.ContextMenu = _contextMenu;

			// Form lifecycle hooks. DoLoad builds the layout helper and first texts, DoClosing
			// stops workers and saves, DoClosed unhooks the handlers.
			this.Load += DoLoad;
			this.Shown += DoShown;
			this.Closing += DoClosing;
			this.Closed += DoClosed;
			
			// These model events can be raised off the UI thread. DoApplicationExit marshals
			// itself with Invoke.
			this.controller.Model.OnApplicationExit += DoApplicationExit;
			this.controller.Model.OnProgressEvent += DoProgressEvent;
			this.controller.Model.OnProgressExceptionEvent += DoProgressExceptionEvent;
			this.controller.Model.TextTranslate.Refreshed += DoTextTranslateRefresh;

			SelectedLangChanged += DoSelectedLangChanged;

			_contextMenu.Popup += DoContextMenuPopup;
			_menuItemDownloadFile.Click += DoMenuItemDownloadFileClick;
			_menuItemUpdatePackage.Click += DoMenuItemUpdatePackageClick;
			_menuItemOpenFileLocation.Click += DoMenuItemOpenFileLocationClick;
			_menuItemHideUpdate.Click += DoMenuItemHideUnHideUpdateClick;
			_menuItemUnHideUpdate.Click += DoMenuItemHideUnHideUpdateClick;
			_menuItemShowHidedeUpdate.Click += DoMenuItemShowUnShowHidedeUpdateClick;
			_menuItemUnShowHidedeUpdate.Click += DoMenuItemShowUnShowHidedeUpdateClick;

			// DirectoryHelper's event is static, so it keeps a reference to this form until
			// DoClosed removes the handler.
			DirectoryHelper.OnMessageInstallationDirectoryRequest += DoMainCtrlMessageInstallationDirectoryRequest;
			this.controller.Model.OnNewUpdateManagerToInstall += DoMainCtrlNewUpdateManagerToInstall;
			this.controller.Model.OnUnofficialDistributionUpdateManagerUsed += DoMainCtrlUnofficialDistributionUpdateManagerUsed;
			this.controller.Model.CloseUpdateManager += DoMainCtrlCloseUpdateManager;

			// Each of these option changes reruns HideRowsBasedOnOptions through the layout
			// helper.
			this.controller.Model.AppProperties.ShowCategoryChanged += LocalConfigCtrlShowCategoryChanged;
			this.controller.Model.AppProperties.ShowUpdatesOnlyChanged += LocalConfigCtrlShowOptionsChanged;
			this.controller.Model.AppProperties.ShowLicensedOnlyChanged += LocalConfigCtrlShowOptionsChanged;

			// Created last. DoLoad fills it through DoTextTranslateRefresh, and GetSetText adds to
			// it.
			_lCtrlWithText = new List<Control>();
		}

		#endregion ContructorAndDestructor

		/// <summary>
		/// Works on the key stored in the entry. If the filtered model no longer contains that key,
		/// for example because the product is hidden by the current options, the activation is
		/// ignored instead of selecting an invisible row.
		/// </summary>
		private void ErrorViewOnErrorActivated(ErrorEntry errorEntry)
		{
			var productKey = errorEntry.NodeKey;
			if (productTableTreeView.Model.ContainsKey(productKey))
			{
				productTableTreeView.Focus();
				productTableTreeView.Selection.Set(productKey);
			}
		}

		/// <summary>
		/// Callback given to ProductTableTreeView. It returns true for product keys that currently
		/// have at least one error entry.
		/// </summary>
		private bool ProductHasError(uint32 productNodeKey)
		{
			return productsWithErrors.Contains(productNodeKey);
		}
		/// <summary>
		/// BeginInvoke queues the call and returns at once, so the thread that added the error is
		/// not held up. Only keys newly added to productsWithErrors are invalidated: two errors for
		/// the same product give one key. The pane is shown even if that list is empty.
		/// </summary>
		private void ErrorTreeOnNodesAdded(object sender, TableModelNodeEventArgs<uint32> e)
		{
			if (InvokeRequired)
			{
				this.BeginInvoke((Action)(() => ErrorTreeOnNodesAdded(sender, e)));
			}
			else
			{
				var updatedProductKeys = new List<uint32>();

				var model = (ITableModel<uint32>)sender;
				foreach (var errorEntryKey in e.EnumerateNodeKeys())
				{
					var errorEntry = model.GetValue(errorEntryKey, 0) as ErrorEntry;
					if (errorEntry != null)
					{
						if (productsWithErrors.Add(errorEntry.NodeKey))
						{
							updatedProductKeys.Add(errorEntry.NodeKey);
						}
					}
				}
				productTableTreeView.InvalidateNodeInfos(updatedProductKeys, true);

				ErrorViewVisible = true;
			}
		}
		/// <summary>
		/// Removing some entries changes nothing. Only when the last entry is gone are all flags
		/// cleared, the affected rows redrawn and the pane collapsed.
		/// </summary>
		private void ErrorTreeOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<uint32> e)
		{
			if (InvokeRequired)
			{
				this.BeginInvoke((Action)(() => ErrorTreeOnNodesRemoved(sender, e)));
			}
			else
			{
				if (errorTree.Count == 0)
				{
					// The keys are copied before Clear, so the invalidation still knows which rows
					// were flagged.
					var updatedProductKeys = productsWithErrors.ToArray();
					if (updatedProductKeys.Length != 0)
					{
						productsWithErrors.Clear();
					}
					productTableTreeView.InvalidateNodeInfos(updatedProductKeys, true);
					ErrorViewVisible = false;
				}
			}
		}

		/// <summary>
		/// Invoke blocks the raising thread until the UI has updated. Every call rebuilds the whole
		/// visibility set, so cost grows with tree size, not with the number of changed nodes.
		/// </summary>
		private void ModelOnNodesModified(object sender, TableModelNodeEventArgs<uint32> e)
		{
			if (InvokeRequired)
			{
				this.Invoke((Action)(() => ModelOnNodesModified(sender, e)));
			}
			else
			{
				HideRowsBasedOnOptions();

				// Counts products that are checked and have an update available. Zero disables
				// Update, one or more enables it.
				int numberOfCheckedProducts = EnumerateCheckedProducts().Count();
				buttonUpdate.Enabled = (numberOfCheckedProducts > 0);
			}
		}
		/// <summary>
		/// Removal only matters for visibility and the Update button, so it reuses the modified
		/// handler. When marshalled, it goes straight to ModelOnNodesModified.
		/// </summary>
		private void ModelOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<uint32> e)
		{
			if (InvokeRequired)
			{
				this.Invoke((Action)(() => ModelOnNodesModified(sender, e)));
			}
			else
			{
				ModelOnNodesModified(sender, e);
			}
		}
		/// <summary>
		/// Additions are handled the same way as removals: both end in a full ModelOnNodesModified
		/// pass.
		/// </summary>
		private void ModelOnNodesAdded(object sender, TableModelNodeEventArgs<uint32> e)
		{
			if (InvokeRequired)
			{
				this.Invoke((Action)(() => ModelOnNodesModified(sender, e)));
			}
			else
			{
				ModelOnNodesModified(sender, e);
			}
		}
		/// <summary>
		/// Ignores the three changed-key lists and looks only at the current selection. With a
		/// single Product selected the description pane follows it. Multi-selections and category
		/// rows leave the pane as it was.
		/// </summary>
		private void SelectionOnModified(IEnumerable<uint32> addedNodeKeys, IEnumerable<uint32> updatedNodeKeys, IEnumerable<uint32> removedNodeKeys)
		{
			uint32 rowNodeKey;
			if (productTableTreeView.Selection.GetSingleSelection(out rowNodeKey))
			{
				Product product = productTableTreeView.Model.GetValue(rowNodeKey, 0) as Product;
				if (product != null)
				{
					FileShowDescription(product.FileId);
				}
			}
		}
		/// <summary>
		/// Close raises Closing and Closed. Dispose(true) then runs only if Close has not already
		/// disposed the form.
		/// </summary>
		private void DoApplicationExit(object sender, EventArgs eventArgs)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => DoApplicationExit(sender, eventArgs)));
			}
			else
			{
				Close();
				if (!IsDisposed)
				{
					Dispose(true);
				}
			}
		}

		/// <summary>
		/// Removes the handlers added in the constructor and the designer's help handler, then
		/// drops the tag dictionaries. Setting _lCtrlWithText to null makes later Disposed
		/// callbacks return early in DoControlTextDisposed.
		/// </summary>
		private void DoClosed(object sender, EventArgs eventArgs)
		{
			Load -= DoLoad;
			Shown -= DoShown;
			Closing -= DoClosing;
			Closed -= DoClosed;
			controller.Model.OnApplicationExit -= DoApplicationExit;
			controller.Model.OnProgressEvent -= DoProgressEvent;
			controller.Model.OnProgressExceptionEvent -= DoProgressExceptionEvent;
			SelectedLangChanged -= DoSelectedLangChanged;
			_contextMenu.Popup -= DoContextMenuPopup;
			_menuItemDownloadFile.Click -= DoMenuItemDownloadFileClick;
			_menuItemUpdatePackage.Click -= DoMenuItemUpdatePackageClick;
			_menuItemOpenFileLocation.Click -= DoMenuItemUpdatePackageClick;
			_menuItemHideUpdate.Click -= DoMenuItemHideUnHideUpdateClick;
			_menuItemUnHideUpdate.Click -= DoMenuItemHideUnHideUpdateClick;
			_menuItemShowHidedeUpdate.Click -= DoMenuItemShowUnShowHidedeUpdateClick;
			_menuItemUnShowHidedeUpdate.Click -= DoMenuItemShowUnShowHidedeUpdateClick;
			panelWhiteBord.HelpRequested -= DoLabelHelpClick;
			DirectoryHelper.OnMessageInstallationDirectoryRequest -= DoMainCtrlMessageInstallationDirectoryRequest;
			controller.Model.OnNewUpdateManagerToInstall -= DoMainCtrlNewUpdateManagerToInstall;
			controller.Model.OnUnofficialDistributionUpdateManagerUsed -= DoMainCtrlUnofficialDistributionUpdateManagerUsed;
			_lCtrlWithText.Clear();
			_lCtrlWithText = null;
			(_menuItemDownloadFile.Tag as Dictionary<int, object>).Clear();
			(_menuItemUpdatePackage.Tag as Dictionary<int, object>).Clear();
			(_menuItemOpenFileLocation.Tag as Dictionary<int, object>).Clear();
			(_menuItemHideUpdate.Tag as Dictionary<int, object>).Clear();
			(_menuItemUnHideUpdate.Tag as Dictionary<int, object>).Clear();
			(_menuItemShowHidedeUpdate.Tag as Dictionary<int, object>).Clear();
			(_menuItemUnShowHidedeUpdate.Tag as Dictionary<int, object>).Clear();
			_menuItemDownloadFile.Tag = null;
			_menuItemUpdatePackage.Tag = null;
			_menuItemOpenFileLocation.Tag = null;
			_menuItemHideUpdate.Tag = null;
			_menuItemUnHideUpdate.Tag = null;
			_menuItemShowHidedeUpdate.Tag = null;
			_menuItemUnShowHidedeUpdate.Tag = null;
			// Releases the helper created in DoLoad. It must be last, since nothing after closing
			// may run a SuspendLayout through it.
			_suspendResumeLayout.Dispose();
		}

		/// <summary>
		/// The layout helper is given the split containers, the main panel, the tree view and the
		/// form itself. The first translation pass then sets all texts and tags.
		/// </summary>
		private void DoLoad(object sender, EventArgs eventArgs)
		{
			_suspendResumeLayout = new FormsLibraryAddons.SuspendResumeLayout(new Control[] { splitContainerMain.Panel1, splitContainerMain.Panel2, splitContainerMain, panelWhiteBord, productTableTreeView, this});
			DoTextTranslateRefresh(null, null);
		}
		/// <summary>
		/// The control's current Text is passed as the default, so the first run stores the
		/// designer text under the id. The location string is derived from the control. The tag
		/// sets key 0 to 0, so RetrieveText uses TextTranslate.GetText on key 3. Key 4 is 0, so
		/// DoControlTextDisposed skips the Click cleanup. The Contains check keeps repeated calls,
		/// such as from StateDescription, from adding the control or its Disposed handler twice.
		/// </summary>
		private void GetSetText(Control ctrl, string idstring)
		{
			XElement xTranstext = controller.Model.TextTranslate.GetSetText(
				idstring,
				FormsLibraryAddons.ControlLocation.GetLocation(ctrl),
				TextTranslations.DefaultLanguage,
				ctrl.Text,
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			ctrl.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			Dictionary<int, object> dictTag = new Dictionary<int, object>
			                                  	{
			                                  		{0, 0}, 
			                                  		{3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext)}, 
			                                  		{4, 0}
			                                  	};
			ctrl.Tag = dictTag;
			if (!_lCtrlWithText.Contains(ctrl))
			{
				_lCtrlWithText.Add(ctrl);
				ctrl.Disposed += DoControlTextDisposed;
			}
		}

		/// <summary>
		/// Runs from DoLoad and whenever the translation store raises Refreshed. Six controls use
		/// GetSetText. The Help, Exit and Cancel buttons use fixed location strings, and the menu
		/// items get tags with only key 3, because RetrieveText updates them separately from
		/// _lCtrlWithText.
		/// </summary>
		private void DoTextTranslateRefresh(object sender, EventArgs e)
		{
			GetSetText(this, "updateManager MainView");
			GetSetText(buttonOptions, "updateManager MainView.linkButtonOptions");
			GetSetText(buttonAbout, "updateManager MainView.linkButtonAbout");
			GetSetText(labelTitle, "updateManager MainView.labelTitle");
			GetSetText(labelInfo, "updateManager MainView.labelInfo");
			GetSetText(buttonUpdate, "updateManager MainView.buttonUpdate");

			XElement xTranstext;

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager buttonHelp",
				"UpdateManager..buttonHelp",
				TextTranslations.DefaultLanguage,
				buttonHelp.Text,
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			buttonHelp.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			buttonHelp.Tag = new Dictionary<int, object>
			                 	{
			                 		{0, 0},
			                 		{3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext)},
			                 		{4, 0}
			                 	};
			_lCtrlWithText.Add(buttonHelp);
			buttonHelp.Disposed += DoControlTextDisposed;

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager buttonExit",
				"UpdateManager..buttonExit",
				TextTranslations.DefaultLanguage,
				buttonExit.Text,
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			buttonExit.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			buttonExit.Tag = new Dictionary<int, object>
			                 	{
			                 		{0, 0},
									{3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext)},
			                 		{4, 0}
			                 	};
			_lCtrlWithText.Add(buttonExit);
			buttonExit.Disposed += DoControlTextDisposed;

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager buttonCancel",
				"UpdateManager..buttonCancel",
				TextTranslations.DefaultLanguage,
				buttonCancel.Text,
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			buttonCancel.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			buttonCancel.Tag = new Dictionary<int, object>
			                 	{
			                 		{0, 0},
			                 		{3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext)},
			                 		{4, 0}
			                 	};
			_lCtrlWithText.Add(buttonCancel);
			buttonCancel.Disposed += DoControlTextDisposed;

			// MenuItem is not a Control, so the default texts are literals here instead of coming
			// from the item's Text.
			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.DownloadFile",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.DownloadFile",
				TextTranslations.DefaultLanguage,
				"Download to ...", 
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			_menuItemDownloadFile.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemDownloadFile.Tag = new Dictionary<int, object>
			                            	{
			                            		{3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext)},
			                            	};

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.UpdatePackage",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.UpdatePackage",
				TextTranslations.DefaultLanguage,
				"Update",
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			_menuItemUpdatePackage.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemUpdatePackage.Tag = new Dictionary<int, object>{ { 3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext) } };

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.OpenFileLocation",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.OpenFileLocation",
				TextTranslations.DefaultLanguage,
				"Open target location", 
				"devel", 
				Thread.CurrentThread.CurrentCulture);
			_menuItemOpenFileLocation.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemOpenFileLocation.Tag = new Dictionary<int, object>
			                                	{
			                                		{3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext)}
			                                	};

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.HideUpdate",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.HideUpdate",
				TextTranslations.DefaultLanguage,
				"Hide",
				"devel",
				Thread.CurrentThread.CurrentCulture);
			_menuItemHideUpdate.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemHideUpdate.Tag = new Dictionary<int, object> { { 3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext) } };
			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.UnHideUpdate",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.UnHideUpdate",
				TextTranslations.DefaultLanguage,
				"Unhide",
				"devel",
				Thread.CurrentThread.CurrentCulture);
			_menuItemUnHideUpdate.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemUnHideUpdate.Tag = new Dictionary<int, object> { { 3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext) } };

			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.ShowHideUpdate",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.ShowHideUpdate",
				TextTranslations.DefaultLanguage,
				"Make all visible",
				"devel",
				Thread.CurrentThread.CurrentCulture);
			_menuItemShowHidedeUpdate.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemShowHidedeUpdate.Tag = new Dictionary<int, object> { { 3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext) } };
			xTranstext = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.ContextMenu.UnShowHideUpdate",
				"UpdateManager.MainView.panelWhiteBord.splitContainerMain..ContextMenu.UnShowHideUpdate",
				TextTranslations.DefaultLanguage,
				"Restore visibility",
				"devel",
				Thread.CurrentThread.CurrentCulture);
			_menuItemUnShowHidedeUpdate.Text = controller.Model.TextTranslate.GetTranstextText(xTranstext);
			_menuItemUnShowHidedeUpdate.Tag = new Dictionary<int, object> { { 3, controller.Model.TextTranslate.GetTranstextRefEntity(xTranstext) } };
		}

		#region db

		/// <summary>
		/// Inserts one row with the given name and value and returns the row element the table
		/// produced.
		/// </summary>
		public XElement InsertConstant(string name, string value)
		{
			return _dbTableConstant.Insert(TabConstantColName, name, TabConstantColValue, value);
		}
		/// <summary>
		/// Returns the first row whose name matches, or null when there is none. The primary key on
		/// name allows at most one.
		/// </summary>
		public XElement SelectConstantFromName(string name)
		{
			return _dbTableConstant.Select(TabConstantColName, name).FirstOrDefault();
		}
		/// <summary>
		/// Forwards alternating column/value arguments to the table's Select and returns every
		/// matching row.
		/// </summary>
		public IEnumerable<XElement> SelectConstant(params object[] aColumnsValues)
		{
			return _dbTableConstant.Select(aColumnsValues);
		}
		/// <summary>
		/// Sets the value column of that single row and returns the same element, so calls can be
		/// chained.
		/// </summary>
		public XElement UpdateConstant(XElement xConstant, string value)
		{
			_dbTableConstant.Update(new[] { xConstant }, TabConstantColValue, value);
			return xConstant;
		}
		/// <summary>
		/// Deletes that single row from the table and returns the element.
		/// </summary>
		public XElement DeleteConstant(XElement xConstant)
		{
			_dbTableConstant.Delete(new[] { xConstant });
			return xConstant;
		}
		/// <summary>
		/// Throws ArgumentNullException for null and ArgumentException for an element whose parent
		/// is not this table's data element. The name is then read from the attribute named after
		/// the name column.
		/// </summary>
		public string GetConstantName(XElement xEntity)
		{
			if (xEntity == null) throw new ArgumentNullException();
			if (xEntity.Parent != _dbTableConstant.XDataTable) throw new ArgumentException();
			return (string)xEntity.Attribute(TabConstantColName.Name);
		}
		/// <summary>
		/// Same checks as GetConstantName. The value comes from the attribute named after the value
		/// column, and is null if that attribute is absent.
		/// </summary>
		public string GetConstantValue(XElement xEntity)
		{
			if (xEntity == null) throw new ArgumentNullException();
			if (xEntity.Parent != _dbTableConstant.XDataTable) throw new ArgumentException();
			return (string)xEntity.Attribute(TabConstantColValue.Name);
		}

		#endregion db

		/// <summary>
		/// Detaches the focus handler and context menu from a button that is being disposed, so it
		/// no longer holds references back into this form.
		/// </summary>
		private void DoControlButtonDisposed(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			button.Disposed -= DoControlCheckBoxDisposed;
			button.GotFocus -= DoCheckBoxGotFocus;
			button.ContextMenu = null;
		}
		/// <summary>
		/// The CheckBox counterpart: it unhooks its own Disposed and GotFocus handlers and drops
		/// the context menu.
		/// </summary>
		private void DoControlCheckBoxDisposed(object sender, EventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			checkBox.Disposed -= DoControlCheckBoxDisposed;
			checkBox.GotFocus -= DoCheckBoxGotFocus;
			checkBox.ContextMenu = null;
		}
		/// <summary>
		/// Removes a disposed control from _lCtrlWithText and releases its tag. A key 4 value of 1
		/// marks controls that were also given a context menu and the DoFileClick handler, which
		/// are detached too. The tag must be the dictionary built by GetSetText or
		/// FileShowDescription, or the cast and the key lookup throw.
		/// </summary>
		private void DoControlTextDisposed(object sender, EventArgs e)
		{
			if (_lCtrlWithText == null)
			{
				return;
			}
			Control ctrl = (Control)sender;
			_lCtrlWithText.Remove(ctrl);
			int i = (int)((Dictionary<int, object>)ctrl.Tag)[4];
			switch (i)
			{
				case 1:
					ctrl.ContextMenu = null;
					ctrl.Click -= DoFileClick;
					break;
			}
			ctrl.Disposed -= DoControlTextDisposed;
			(ctrl.Tag as Dictionary<int, object>).Clear();
			ctrl.Tag = null;
		}

		/// <summary>
		/// Shows the app-starting cursor while pending messages are pumped, renumbers the tab order
		/// of all controls starting at 0, then restores the default cursor.
		/// </summary>
		private void DoShown(object sender, EventArgs eventArgs)
		{
			Cursor = Cursors.AppStarting;
			Application.DoEvents();
			FormsLibraryAddons.DrawTool.TabIndexReset(this, 0);
			Cursor = Cursors.Default;
		}
		/// <summary>
		/// OldValue is a KeyValuePair&lt;string, bool&gt;. The default pair has a null Key, so a
		/// change with no previous category recorded skips the refilter.
		/// </summary>
		private void LocalConfigCtrlShowCategoryChanged(object sender, PropertyChangedEventArgs e)
		{
			var oldShowCategory = (KeyValuePair<string, bool>)e.OldValue;
			if (oldShowCategory.Key != null)
			{
				_suspendResumeLayout.SuspendLayout(HideRowsBasedOnOptions);
			}
		}
		/// <summary>
		/// Both the updates-only and licensed-only flags end here, and the refilter runs through
		/// the layout helper.
		/// </summary>
		private void LocalConfigCtrlShowOptionsChanged(object sender, PropertyChangedEventArgs e)
		{
			_suspendResumeLayout.SuspendLayout(HideRowsBasedOnOptions);
		}
		/// <summary>
		/// Walks every node from root to leaves. A product is kept if ShowUpdatesOnly is off or it
		/// has an update available. With ShowLicensedOnly on, it also needs the file parameter Lic
		/// to be exactly "1": "1" is shown, while "true" or a missing key hide it. Nodes that are
		/// neither products nor categories are never added, so the filter hides them.
		/// </summary>
		private void HideRowsBasedOnOptions()
		{
			visibleNodeKeys.Clear();
			foreach (var nodeKey in TableTreeHelper.EnumerateKeysRecursiveRootToLeaves(Model, Model.NullKey))
			{
				var product = Model.GetValue(nodeKey, 0) as Product;
				if (product != null)
				{
					var appProperties = controller.Model.AppProperties;
					if (!appProperties.ShowUpdatesOnly || product.IsUpdateAvailable)
					{
						if (!appProperties.ShowLicensedOnly)
						{
							// Don't care of licences
							visibleNodeKeys.Add(nodeKey);
						}
						else 
						{
							// The file's parameter string is parsed into a dictionary for every
							// product while ShowLicensedOnly is on, so this branch does a
							// server-data lookup per product.
							var xProduct = controller.Model.UpdateCtrlFromServer.SelectFileFromId(product.FileId);
							var d = KeyValueStringConverter.ConvertStringToKeyValue(controller.Model.UpdateCtrlFromServer.GetFileParams(xProduct));
							string val;
							if (d.TryGetValue("Lic", out val) && val.Equals("1", StringComparison.Ordinal))
							{
								visibleNodeKeys.Add(nodeKey);
							}
						}
					}
					continue;
				}
				// A category whose ref-ext string has a "root" key is shown only if the option
				// "ShowCat" plus that value is on. For example, root "Doc" checks "ShowCatDoc".
				// Categories without that key are always kept.
				var category = Model.GetValue(nodeKey, 0) as Category;
				if (category != null)
				{
					string catId = category.Id;
					XElement xCategory = controller.Model.UpdateCtrlFromServer.SelectCategoryFromId(catId);
					var d = KeyValueStringConverter.ConvertStringToKeyValue(controller.Model.UpdateCtrlFromServer.GetCategoryRefExt(xCategory));
					if (d.ContainsKey("root"))
					{
						var categoryName = "ShowCat" + d["root"];
						if (controller.Model.AppProperties.GetShowCategory(categoryName))
						{
							visibleNodeKeys.Add(nodeKey);
						}
					}
					else
					{
						visibleNodeKeys.Add(nodeKey);
					}
				}
			}
			// Applies the new set. Before the first model assignment there is no filter, and the
			// set is only stored.
			if (filteredModel != null)
			{
				filteredModel.Refilter();
			}
		}

		/// <summary>
		/// Stops the worker manager first, then flags any running transfer for cancellation. The
		/// database is saved only if an earlier Closing handler has not cancelled, so handler order
		/// decides whether the save happens.
		/// </summary>
		private void DoClosing(object sender, CancelEventArgs eventArgs)
		{
			controller.WorkerManager.Shutdown(false, false);
			if (_progressBarInRun)
			{
				_progressBarToCancel = true;
			}
			if (!eventArgs.Cancel)
			{
				_dbManager.Save();
			}
		}
		/// <summary>
		/// Rewrites each registered control's text from its tag. Case 0 uses the translation
		/// store's GetText on key 3, and case 1 uses the model's GetText. Case 3 formats a file
		/// size parsed from the server data for the file id in key 2, and throws FormatException if
		/// that size is not an integer. Case 4 is the description browser. Any other key 0 value
		/// throws ApplicationException, aborting the whole pass.
		/// </summary>
		private void RetrieveText()
		{
			foreach (Control ctrl in _lCtrlWithText)
			{
				int i = (int)(ctrl.Tag as Dictionary<int, object>)[0];
				switch (i)
				{

					case 0:
						ctrl.Text = controller.Model.TextTranslate.GetText(
							(string)(ctrl.Tag as Dictionary<int, object>)[3], 
							Thread.CurrentThread.CurrentCulture);
						break;
					case 1:
						ctrl.Text = controller.Model.GetText(
							(string)(ctrl.Tag as Dictionary<int, object>)[3],
							Thread.CurrentThread.CurrentCulture);
						break;
					case 3:
						long size = long.Parse(
							controller.Model.UpdateCtrlFromServer.GetFileSize(
							controller.Model.UpdateCtrlFromServer.SelectFileFromId(
							(string)(ctrl.Tag as Dictionary<int, object>)[2])));
						ctrl.Text = size.ToString(Thread.CurrentThread.CurrentCulture);
						break;
					case 4:
						
						// A browser without a document gets an empty DocumentText so Document
						// exists before Write. An existing document is cleared with OpenNew(true)
						// instead.
						WebBrowser webBrowser = ctrl as WebBrowser;
						if (webBrowser.Document == null)
						{
							webBrowser.DocumentText = String.Empty;
						}
						else
						{
							webBrowser.Document.OpenNew(true);
						}
						webBrowser.Document.Write(controller.Model.GetText(
							(string)(ctrl.Tag as Dictionary<int, object>)[3], 
							Thread.CurrentThread.CurrentCulture));
						break;
					default:
						throw new ApplicationException();
				}
			}
			// The menu items are not in _lCtrlWithText, so each one is rewritten from its own
			// tag's key 3.
			_menuItemDownloadFile.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemDownloadFile.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_menuItemUpdatePackage.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemUpdatePackage.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_menuItemOpenFileLocation.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemOpenFileLocation.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_menuItemHideUpdate.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemHideUpdate.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_menuItemUnHideUpdate.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemUnHideUpdate.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_menuItemShowHidedeUpdate.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemShowHidedeUpdate.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_menuItemUnShowHidedeUpdate.Text = controller.Model.TextTranslate.GetText(
				(string)(_menuItemUnShowHidedeUpdate.Tag as Dictionary<int, object>)[3],
				Thread.CurrentThread.CurrentCulture);
			_suspendResumeLayout.ResumeAndResuspendLayoutOnce();
		}
		
		/// <summary>
		/// Language changes are handled by RetrieveText, run inside the layout helper so the many
		/// text changes don't each cause a relayout.
		/// </summary>
		private void DoSelectedLangChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
			_suspendResumeLayout.SuspendLayout(RetrieveText);
		}

		#region Help

		/// <summary>
		/// Looks for a help location under the current culture name, then under the default
		/// language. Failing both, it inserts an entry for the default language pointing at
		/// HelpFileName in the common directory. It returns null only if that insert returns null,
		/// and the file itself may still not exist.
		/// </summary>
		public SharedLibrary.IO.UriInfo GetHelpFile()
		{
			var xFile = DirectoryHelper.GetFileLocation(controller.Model).SelectLocationFromNamespaceLocalname(HelpNameSpace, Thread.CurrentThread.CurrentCulture.Name);
			if (xFile == null)
			{
				xFile = DirectoryHelper.GetFileLocation(controller.Model).SelectLocationFromNamespaceLocalname(HelpNameSpace, TextTranslations.DefaultLanguage.Name);
				if (xFile == null)
				{
					var pathRelative = new Uri(HelpFileName, UriKind.Relative);
					xFile = DirectoryHelper.GetFileLocation(controller.Model).InsertLocation(HelpNameSpace, TextTranslations.DefaultLanguage.Name, DirectoryHelper.GetXUpdateManagerCommonDirectory(controller.Model), pathRelative);
				}
			}
			return xFile == null ? null : DirectoryHelper.GetFileLocation(controller.Model).GetAbsoluteUri(xFile);
		}
		
		/// <summary>
		/// Reached both from the Help button and from F1 on panelWhiteBord. A missing location
		/// shows the bare file name, and a missing file shows its full path. Otherwise the help
		/// viewer opens the absolute URI.
		/// </summary>
		private void DoLabelHelpClick(object sender, EventArgs eventArgs)
		{
			var uriInfo = GetHelpFile();
			if (uriInfo == null)
			{
				MessageBox.Show(@"File not found:" + "\r\n" + HelpFileName, @"File not found", MessageBoxButtons.OK);
				return;
			}
			if (!uriInfo.Exists)
			{
				MessageBox.Show(@"File not found:" + "\r\n" + uriInfo.FullName, @"File not found", MessageBoxButtons.OK);
				return;
			}
			SharedLibrary.IO.Help.ShowHelp(uriInfo.Uri.AbsoluteUri);
		}
		
		#endregion help

		#region Options / About / Exit

		/// <summary>
		/// Modal, owned by this form, and disposed once closed.
		/// </summary>
		private void DoLabelSettingsClick(object sender, EventArgs eventArgs)
		{
			using(var dialogOptions = new DialogOptions2(controller))
			{
				dialogOptions.ShowDialog(this);
			}
		}
		/// <summary>
		/// Unlike the options dialog, this one is shown without passing the form as owner.
		/// </summary>
		private void DoLabelAboutClick(object sender, EventArgs e)
		{
			using(var dialogAbout = new DialogAbout(controller))
			{
				dialogAbout.ShowDialog();
			}
		}
		/// <summary>
		/// Goes through the normal close path, so DoClosing stops workers and saves the database.
		/// </summary>
		private void DoButtonExitClick(object sender, EventArgs eventArgs)
		{
			Close();
		}

		#endregion APropos / Exit

		#region ButtonUpdate / Progress Bar
		
		/// <summary>
		/// Queues one worker task per checked product with an update available, each with its own
		/// ProgressHandler keyed by the row. The buttons are disabled up front, and the callbacks
		/// re-enable them and report in labelInfo on the UI thread.
		/// </summary>
		private void OnUpdateButtonClicked(object sender, EventArgs eventArgs)
		{
			EnableButtonMenu(false);

			// Copying into a list first lets the lazy enumeration over Model finish before
			// UpdateFile starts writing status values into the same tree.
			var productTuples = new List<Tuple<uint32, Product>>();
			foreach (var tuple in EnumerateCheckedProductTuples())
			{
				var treeViewRow = tuple.Item1;
				var product = tuple.Item2;
				productTuples.Add(new Tuple<uint32, Product>(treeViewRow, product));
			}
			foreach (var productTuple in productTuples)
			{
				var nodeKey = productTuple.Item1;
				var product = productTuple.Item2;
				
				// The node key inside the handler is how progress, description and error events
				// find the row and product they belong to.
				var progressHandler = new ProgressHandler(nodeKey);
				progressHandler.Progress += ProgressHandlerOnProgress;
				progressHandler.DescriptionChanged += ProgressHandlerOnDescriptionChanged;
				progressHandler.Error += ProgressHandlerOnError;
				UpdateFile(nodeKey, product, progressHandler, 
					(tempNodeKey, tempProduct) =>
					{
						EnableButtonMenu(true);
						UpdateControlsOnSuccess(tempNodeKey, tempProduct);
						// GetSetText registers the default text under this id if missing. GetText
						// then fetches its translation for the current culture, and {0} receives
						// the product's translated name. For example "'{0}' successfully updated"
						// becomes the name in quotes followed by the message.
						var text = controller.Model.TextTranslate.GetSetText(
							"updateManager MainView.labelInfo.textUpdateSuccess",
							"UpdateManager.MainView.labelInfo.textUpdateSuccess",
							TextTranslations.DefaultLanguage,
							"'{0}' successfully updated",
							"devel",
							Thread.CurrentThread.CurrentCulture);
						string s = controller.Model.TextTranslate.GetText(
							controller.Model.TextTranslate.GetTranstextRefEntity(text), 
							Thread.CurrentThread.CurrentCulture);
						labelInfo.Text = String.Format(
							s,
							controller.Model.GetText(tempProduct.NameTranslationEntityId, Thread.CurrentThread.CurrentCulture));
						// The status column is cleared last, after the label text is set.
						Model.SetValue(tempNodeKey, ColumnStatus, null);
					}, 
					(tempNodeKey, tempProduct) =>
					{
						EnableButtonMenu(true);
						Model.SetValue(tempNodeKey, ColumnStatus, null);
					},
					(tempNodeKey, tempProduct, ex) =>
					{
						EnableButtonMenu(true);
						XElement text;
						Exception exception = ex;
						// The innermost exception decides whether to interrupt. ExternalException
						// subclasses such as Win32Exception and COMException skip the message box,
						// but every failure still gets the label text and a cleared status.
						while (exception.InnerException != null)
						{
							exception = exception.InnerException;
						}
						if (!(exception is ExternalException))
						{
							text = controller.Model.TextTranslate.GetSetText(
								"updateManager MainView.MessageBoxInternalError",
								"UpdateManager MainView.MessageBoxInternalError",
								TextTranslations.DefaultLanguage,
								"Internal Error",
								"devel",
								Thread.CurrentThread.CurrentCulture);
							MessageBox.Show(
								this,
								controller.Model.TextTranslate.GetTranstextText(text),
								controller.Model.TextTranslate.GetTranstextText(text),
								MessageBoxButtons.OK,
								MessageBoxIcon.Error);
						}
						Model.SetValue(tempNodeKey, ColumnStatus, null);
						text = controller.Model.TextTranslate.GetSetText("updateManager MainView.labelInfo.textUpdateFailed",
							"UpdateManager.MainView.labelInfo.textUpdateFailed",
							TextTranslations.DefaultLanguage,
							"Update Failed for '{0}'",
							"devel",
							Thread.CurrentThread.CurrentCulture);
						string s = controller.Model.TextTranslate.GetText(
							controller.Model.TextTranslate.GetTranstextRefEntity(text), 
							Thread.CurrentThread.CurrentCulture);
						labelInfo.Text = String.Format(
											s,
											controller.Model.GetText(tempProduct.NameTranslationEntityId, Thread.CurrentThread.CurrentCulture));
					});
			}
		}
		/// <summary>
		/// Returns false when no product type handler fits the file. It throws
		/// MissingDependencyException when the dependency check fails, and otherwise returns the
		/// handler's own update result. The progress handler is passed to both steps so they can
		/// report.
		/// </summary>
		private bool UpdateFile(string fileId, ProgressHandler progressHandler)
		{
			var xFile = controller.Model.UpdateCtrlFromServer.SelectFileFromId(fileId);
			var handler = AbstractProductTypeHandler.GetProductTypeHandler(controller.Model.UpdateCtrlFromServer, xFile);
			if (handler != null)
			{
				if (handler.CheckDependencies(controller.Model, controller.Model.UpdateCtrlFromServer, controller.Model.UpdateCtrlFromClient, xFile, progressHandler))
				{
					return handler.UpdateFile(controller.Model, controller.Model.UpdateCtrlFromServer, controller.Model.UpdateCtrlFromClient, xFile, progressHandler);
				}
				else
				{
					throw new MissingDependencyException();
				}
			}
			return false;
		}
		/// <summary>
		/// Writes a pending ProgressInfo on the calling thread, then queues the real work. Inside
		/// the task a true result reaches successAction only while the application is still
		/// running: an exit after a successful update takes the failAction path. Every callback is
		/// marshalled to the UI thread, and null callbacks are skipped.
		/// </summary>
		private void UpdateFile(uint32 nodeKey, Product product, ProgressHandler progressHandler, Action<uint32, Product> successAction, Action<uint32, Product> failAction, Action<uint32, Product, Exception> exceptionAction)
		{
			// The flag is shared across transfers, so starting an update also clears a
			// cancellation still pending from a previous transfer.
			_progressBarToCancel = false;
			var progressInfo = new ProgressInfo
			                   	{
									Name = "Update Pending...",
			                   		Progress = 0f,
			                   	};
			Model.SetValue(nodeKey, ColumnStatus, progressInfo);

			var workerTask = new WorkerTask(task =>
			{
				string fileId = product.FileId;
				try
				{
					if (UpdateFile(fileId, progressHandler) && !controller.Model.IsApplicationExited)
					{
							if (successAction != null)
							{
								UiHelpers.InvokeInMainThread(this, () => successAction(nodeKey, product));
							}
					}
					else
					{
						if (failAction != null)
						{
							UiHelpers.InvokeInMainThread(this, () => failAction(nodeKey, product));
						}
					}

				}
				catch (Exception ex)
				{
					// A dependency failure stores the task itself and runs no callback, so that
					// row keeps the "Update Pending..." status until something else rewrites it.
					if (ex is MissingDependencyException)
					{
						lock (pendingWorkerTasksLock)
						{
							if (pendingWorkerTasks == null)
							{
								pendingWorkerTasks = new List<WorkerTask>();
							}
							pendingWorkerTasks.Add(task);
						}
					}
					else
					{
						if (exceptionAction != null)
						{
							UiHelpers.InvokeInMainThread(this, () => exceptionAction(nodeKey, product, ex));
						}
					}
				}
			});
			// From here the task runs on the worker manager's thread, not on the UI thread.
			controller.WorkerManager.AddTask(workerTask);
		}
		/// <summary>
		/// Same task body as UpdateFile, but it returns the task instead of queuing it, so the
		/// caller must add it to the worker manager. The pending status is still written at
		/// creation time.
		/// </summary>
		private WorkerTask CreateUpdateFileWorkerTask(uint32 nodeKey, Product product, ProgressHandler progressHandler, Action<uint32, Product> successAction, Action<uint32, Product> failAction, Action<uint32, Product, Exception> exceptionAction)
		{
			_progressBarToCancel = false;
			var progressInfo = new ProgressInfo
			{
				Name = "Update Pending...",
				Progress = 0f,
			};
			Model.SetValue(nodeKey, ColumnStatus, progressInfo);

			var workerTask = new WorkerTask(task =>
			{
				string fileId = product.FileId;
				try
				{
					if (UpdateFile(fileId, progressHandler) && !controller.Model.IsApplicationExited)
					{
						if (successAction != null)
						{
							UiHelpers.InvokeInMainThread(this, () => successAction(nodeKey, product));
						}
					}
					else
					{
						if (failAction != null)
						{
							UiHelpers.InvokeInMainThread(this, () => failAction(nodeKey, product));
						}
					}

				}
				catch (Exception ex)
				{
					if (ex is MissingDependencyException)
					{
						lock (pendingWorkerTasksLock)
						{
							if (pendingWorkerTasks == null)
							{
								pendingWorkerTasks = new List<WorkerTask>();
							}
							pendingWorkerTasks.Add(task);
						}
					}
					else
					{
						if (exceptionAction != null)
						{
							UiHelpers.InvokeInMainThread(this, () => exceptionAction(nodeKey, product, ex));
						}
					}
				}
			});
			return workerTask;
		}
		#region Error view
		/// <summary>
		/// Only an actual change does anything. Showing the pane expands Panel2 and moves the
		/// splitter so Panel2 has its minimum height. With the designer's 393 pixel height and 150
		/// minimum, the splitter lands at 243. Hiding simply collapses Panel2.
		/// </summary>
		private bool ErrorViewVisible
		{
			get { return errorViewVisible; }
			set
			{
				if (value != errorViewVisible)
				{
					lock (errorViewLock)
					{
						errorViewVisible = value;
						if (errorViewVisible)
						{
							mainSplitContainer.Panel2Collapsed = false;
							mainSplitContainer.SplitterDistance = mainSplitContainer.Height - mainSplitContainer.Panel2MinSize;
						}
						else
						{
							mainSplitContainer.Panel2Collapsed = true;
						}
					}
				}
			}
		}
		#endregion Error view
		/// <summary>
		/// Invoke keeps the worker waiting until the entry is in errorTree. On the UI thread
		/// AddNode raises NodesAdded directly, which flags the product and opens the pane.
		/// </summary>
		private void ProgressHandlerOnError(ProgressHandler handler, uint32 nodeKey, string errorMessage)
		{
			if (InvokeRequired)
			{
				Invoke((Action)(() => ProgressHandlerOnError(handler, nodeKey, errorMessage)));
			}
			else
			{
				var errorEntry = new ErrorEntry(ErrorType.Error, nodeKey, errorMessage);
				errorTree.AddNode(errorEntry);
			}
		}
		/// <summary>
		/// Renames the row's existing ProgressInfo in place. A row whose status is already null,
		/// because it finished, is left alone.
		/// </summary>
		private void ProgressHandlerOnDescriptionChanged(ProgressHandler handler, uint32 nodeKey)
		{
			if (InvokeRequired)
			{
				Invoke((Action)(() => ProgressHandlerOnDescriptionChanged(handler, nodeKey)));
			}
			else
			{
				var progressInfo = Model.GetValue(nodeKey, ColumnStatus) as ProgressInfo;
				if (progressInfo != null)
				{
					progressInfo.Name = handler.Description;
					UiHelpers.InvokeInMainThread(this, () => Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey)));
				}
			}
		}
		#endregion Button Update

		#region ClickOnPanel

		/// <summary>
		/// Uses the clicked control's parent panel. If the panel's second child is a CheckBox or
		/// Button, that child just gets the focus. Otherwise the panel's tag key 2 names the file
		/// whose description is shown.
		/// </summary>
		private void DoFileClick(object sender, EventArgs eventArgs)
		{
			Control senderControl = (Control)(sender);
			Control panel = senderControl.Parent;
			if ((panel.Controls[1] is CheckBox) || (panel.Controls[1] is Button))
			{
				panel.Controls[1].Focus();
				return;
			}
			FileShowDescription(panel);
		}
		/// <summary>
		/// Shows the translated description of a file in the browser pane. An unknown file, or one
		/// without a translation entity, unregisters the browser from _lCtrlWithText and shows an
		/// empty page. The first real description registers it with key 0 set to 4, so RetrieveText
		/// rewrites it through case 4. Asking again for the entity already shown returns early
		/// without reloading.
		/// </summary>
		private void FileShowDescription(string sFileId)
		{
			string sText = null;
			XElement xFile = controller.Model.UpdateCtrlFromServer.SelectFileFromId(sFileId);
			if (xFile == null)
			{
				webBrowserFileInformation.Tag = null;
				_lCtrlWithText.Remove(webBrowserFileInformation);
				webBrowserFileInformation.Disposed -= DoControlTextDisposed;
			}
			else
			{
				XElement xTranstentity = controller.Model.UpdateCtrlFromServer.GetTransentityFromFileRefEntity(xFile);
				if (xTranstentity == null)
				{
					webBrowserFileInformation.Tag = null;
					_lCtrlWithText.Remove(webBrowserFileInformation);
					webBrowserFileInformation.Disposed -= DoControlTextDisposed;
				}
				else
				{
					string idTranstentity = controller.Model.UpdateCtrlFromServer.GetTransentityId(xTranstentity);
					sText = controller.Model.GetText(idTranstentity, Thread.CurrentThread.CurrentCulture);
					if (webBrowserFileInformation.Tag == null)
					{
						webBrowserFileInformation.Tag = new Dictionary<int, object>();
						(webBrowserFileInformation.Tag as Dictionary<int, object>).Add(0, 4);
						(webBrowserFileInformation.Tag as Dictionary<int, object>).Add(3, idTranstentity);
						(webBrowserFileInformation.Tag as Dictionary<int, object>).Add(4, 0);
						_lCtrlWithText.Add(webBrowserFileInformation);
						webBrowserFileInformation.Disposed += DoControlTextDisposed;
					}
					else
					{
						// Comparing the stored entity id makes repeated selections of the same
						// product cost nothing.
						if (idTranstentity == (webBrowserFileInformation.Tag as Dictionary<int, object>)[3] as string)
						{
							return;
						}
					}
					(webBrowserFileInformation.Tag as Dictionary<int, object>)[3] = idTranstentity;
				}
			}
			if (sText == null)
			{
				// Minimal empty page used when there is no file or no translation entity to show.
				sText = "<html><title></title><body></body></html>";
			}
			UpdateWebBrowser(sText);
		}
		/// <summary>
		/// Null panels are ignored. The file id comes from key 2 of the panel's tag dictionary.
		/// </summary>
		private void FileShowDescription(Control panel)
		{
			if (panel == null) return;
			string sFileId = (panel.Tag as Dictionary<int, object>)[2] as string;
			FileShowDescription(sFileId);
		}
		/// <summary>
		/// Once the browser holds a document, it is replaced by a new WebBrowser with the same
		/// settings and tag. The Panel2 slot, the _lCtrlWithText entry and the Disposed handler
		/// move to the new one, and the old one is disposed. The text is then loaded into whichever
		/// browser is current.
		/// </summary>
		private void UpdateWebBrowser(string sText)
		{
			if (webBrowserFileInformation.Document != null)
			{
				// Each chained assignment sets the property on the old browser and copies it to
				// the new one. The new control is named "webBrowser", and Dock Fill overrides its
				// fixed size. The tag dictionary is shared, not copied.
				WebBrowser newWebBrowser = new WebBrowser
				                           	{
				                           		AllowNavigation = webBrowserFileInformation.AllowNavigation = false,
				                           		AllowWebBrowserDrop = webBrowserFileInformation.AllowWebBrowserDrop = false,
				                           		Dock = webBrowserFileInformation.Dock = DockStyle.Fill,
				                           		IsWebBrowserContextMenuEnabled = webBrowserFileInformation.IsWebBrowserContextMenuEnabled = false,
				                           		Location = webBrowserFileInformation.Location = new Point(0, 0),
				                           		MinimumSize = webBrowserFileInformation.MinimumSize = new Size(20, 20),
				                           		Name = webBrowserFileInformation.Name = "webBrowser",
				                           		Size = webBrowserFileInformation.Size = new Size(503, 683),
				                           		TabIndex = webBrowserFileInformation.TabIndex = 10,
				                           		WebBrowserShortcutsEnabled = webBrowserFileInformation.WebBrowserShortcutsEnabled = false,
				                           		Tag = webBrowserFileInformation.Tag
				                           	};
				WebBrowser webBrowserOld = webBrowserFileInformation;

				this.splitContainerMain.Panel2.Controls.Remove(webBrowserOld);
				webBrowserFileInformation = newWebBrowser;
				this.splitContainerMain.Panel2.Controls.Add(webBrowserFileInformation);
				// Registration moves only if the old browser was registered, so an unregistered
				// browser stays unregistered after the swap.
				if (_lCtrlWithText.Remove(webBrowserOld))
				{
					webBrowserOld.Disposed -= DoControlTextDisposed;
					_lCtrlWithText.Add(webBrowserFileInformation);
					webBrowserFileInformation.Disposed += DoControlTextDisposed;
				}
				webBrowserOld.Dispose();
			}
			webBrowserFileInformation.DocumentText = sText;
		}
		/// <summary>
		/// Pumps pending messages first, then shows the description for the file of the focused
		/// control's parent panel.
		/// </summary>
		private void DoCheckBoxGotFocus(object sender, EventArgs eventArgs)
		{
			Application.DoEvents();
			FileShowDescription((sender as Control).Parent);
		}
		// Right Click
		private void DoMenuItemDownloadFileClick(object sender, EventArgs eventArgs)
		{
			bool downloadStart = false;
			try
			{
				EnableButtonMenu(false);

				// Tuples compare by value, so the set collapses a selection that lists the same
				// key and product twice. More than one distinct product falls to default and does
				// nothing.
				var selectedProducts = new HashSet<Tuple<uint32, Product>>(EnumerateSelectedProductTuples());
				switch (selectedProducts.Count)
				{
					case 0:
						Logger.Error("Product selection is empty. The menu item should have been disabled in that case.");
						return;
					case 1:
				    var tuple = selectedProducts.First();
				    uint32 selectedProductKey = tuple.Item1;
				    Product selectedProduct = tuple.Item2;
				    XElement xFile = controller.Model.UpdateCtrlFromServer.SelectFileFromId(selectedProduct.FileId);
				    if (xFile != null)
				    {
				    	AbstractProductTypeHandler ph = AbstractProductTypeHandler.GetProductTypeHandler(controller.Model.UpdateCtrlFromServer, xFile);
				    	if (ph != null)
				    	{
				    		// The file's URL name stands in when no file name is stored.
				    		String sFilename = controller.Model.UpdateCtrlFromServer.GetFileFilename(xFile);
				    		if (sFilename == null)
				    		{
				    			sFilename = controller.Model.UpdateCtrlFromServer.GetFileUrlfile(xFile);
				    		}
				    		String sSaveFileDefaultExt;
				    		String sSaveFileFilter;
				    		FileInfo uriInfoDest;
				    		// The handler supplies the default extension, filter and destination.
				    		// When it returns false, no dialog is shown.
				    		if (ph.GetOpenFileDialogInfo(controller.Model, xFile, sFilename, out sSaveFileDefaultExt, out sSaveFileFilter, out uriInfoDest))
				    		{
				    			using (SaveFileDialog dialog = new SaveFileDialog {AddExtension = true, CheckPathExists = false, CheckFileExists = false})
				    			{
				    				if (!String.IsNullOrEmpty(sSaveFileDefaultExt))
				    				{
				    					dialog.DefaultExt = sSaveFileDefaultExt;
				    				}
				    				if (!String.IsNullOrEmpty(sSaveFileFilter))
				    				{
				    					dialog.Filter = sSaveFileFilter;
				    				}
				    				// FileName is set to the full path and then to the bare name,
				    				// with InitialDirectory set in between. The dialog ends up
				    				// opening in the destination folder with only the name filled
				    				// in.
				    				dialog.FileName = uriInfoDest.FullName;
				    				dialog.InitialDirectory = uriInfoDest.Directory != null ? uriInfoDest.Directory.FullName : string.Empty;
				    				dialog.FileName = uriInfoDest.Name;
				    				// The destination folder is created before the dialog opens,
				    				// so the dialog can start inside it.
				    				if (!uriInfoDest.Directory.Exists)
				    				{
				    					uriInfoDest.Directory.Create();
				    				}
				    				var dialogResult = dialog.ShowDialog(this);
				    				if (dialogResult == DialogResult.OK)
				    				{
				    					string filePath = dialog.FileName;
				    					var task = new WorkerTask(downloadTask =>
				    						{
				    							ProgressHandler progressHandler = new ProgressHandler(selectedProductKey);
				    							progressHandler.Progress += ProgressHandlerOnProgress;
				    							progressHandler.Exception += ProgressHandlerOnException;
				    							progressHandler.Error += ProgressHandlerOnError;
				    							_progressBarToCancel = false;
				    							// The overwrite argument is true when the chosen
				    							// path exists at the moment the task runs. The
				    							// progress handlers are removed again once SaveFile
				    							// returns.
				    							controller.Model.SaveFile(selectedProduct.FileId, filePath, File.Exists(filePath), progressHandler);
				    							progressHandler.Progress -= ProgressHandlerOnProgress;
				    							progressHandler.Exception -= ProgressHandlerOnException;
				    							progressHandler.Error -= ProgressHandlerOnError;
				    						})
				    							{
				    								// Every error in this task is answered with
				    								// TaskErrorResponse.Retry.
				    								OnError = (downloadTask, exception) => TaskErrorResponse.Retry
				    							};
				    					// This is the only path that re-enables the buttons after
				    					// a started download, and it is marshalled to the UI
				    					// thread.
				    					task.Finished += (downloadTaskObject, downloadTaskFinishedEventArgs) =>
				    						{
				    							UiHelpers.InvokeInMainThread(this, () => EnableButtonMenu(true));
				    						};
				    					downloadStart = true;
				    					controller.WorkerManager.AddTask(task);
				    				}
				    			}
				    		}
				    	}
				    }
				    break;
					default:
						break;
				}
				
			}
			catch (Exception)
			{
				// Any exception while preparing the download, including from the dialog or the
				// handler lookup, ends in a generic internal-error box.
				XElement e = controller.Model.TextTranslate.GetSetText(
					"updateManager MainView.MessageBoxInternalError",
					"UpdateManager MainView.MessageBoxInternalError",
					TextTranslations.DefaultLanguage,
					"Internal error",
					"devel",
					Thread.CurrentThread.CurrentCulture);
				MessageBox.Show(
					this,
					controller.Model.TextTranslate.GetTranstextText(e),
					controller.Model.TextTranslate.GetTranstextText(e),
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			finally
			{
				if (!downloadStart)
				{
					EnableButtonMenu(true);
				}
			}
		}

		/// <summary>
		/// Invoke keeps the worker thread blocked until this runs, so the SkipCancel value written
		/// at the end is seen by the transfer before it continues. Start replaces the row's status
		/// with a "connect" text, and InProgress renames it and moves the progress. Skipped, Ended,
		/// Canceled and Interrupted all clear the status.
		/// </summary>
		private void ProgressHandlerOnProgress(ProgressHandler handler, uint32 nodeKey, UriInfo.ProcessEventArgs processEventArgs)
		{
			if (InvokeRequired)
			{
				Invoke((Action)(() =>  ProgressHandlerOnProgress(handler, nodeKey, processEventArgs)));
			}
			else
			{
				bool treeViewNodesLayoutUpdated = false;
				switch (processEventArgs.CurrentStat)
				{
					case UriInfo.ProcessStat.Start:
						var connectServer = controller.Model.TextTranslate.GetSetText(
							"updateManager MainView.labelInfo Connect Server",
							"UpdateManager.MainView.panelWhiteBord.labelInfo",
							TextTranslations.DefaultLanguage,
							"Connect the server to download '{0}'.",
							"devel",
							Thread.CurrentThread.CurrentCulture);
						var progressInfo = new ProgressInfo
						                   	{
						                   		Name = String.Format(
						                   			controller.Model.TextTranslate.GetText(controller.Model.TextTranslate.GetTranstextRefEntity(connectServer), Thread.CurrentThread.CurrentCulture),
						                   			processEventArgs.CurrentSource.Name)
						                   	};
						// A fresh ProgressInfo replaces whatever was there, such as "Update
						// Pending...", so progress starts again at its default value.
						Model.SetValue(nodeKey, ColumnStatus, progressInfo);
						Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey));
						treeViewNodesLayoutUpdated = true;
						break;
					case UriInfo.ProcessStat.InProgress:
						var downloadInProgressName = controller.Model.TextTranslate.GetSetText(
							"updateManager MainView.labelInfo Download In Progress",
							"UpdateManager.MainView.panelWhiteBord.labelInfo",
							TextTranslations.DefaultLanguage,
							"Download '{0}' in progress.",
							"devel",
                            Thread.CurrentThread.CurrentCulture);
						progressInfo = Model.GetValue(nodeKey, ColumnStatus) as ProgressInfo;
						if (progressInfo != null)
						{
							string downloadInProgressNameText = controller.Model.TextTranslate.GetText(controller.Model.TextTranslate.GetTranstextRefEntity(downloadInProgressName), Thread.CurrentThread.CurrentCulture);
							progressInfo.Name = String.Format(downloadInProgressNameText, processEventArgs.CurrentSource.Name);
							// Redraws only when progress has grown by at least 0.01. From a stored
							// 0.50, a new 0.505 is skipped and 0.51 is written and shown. The name
							// text is updated on every event either way.
							if ((handler.ProgressPercentage - progressInfo.Progress) >= 0.01)
							{
								progressInfo.Progress = handler.ProgressPercentage;
								treeViewNodesLayoutUpdated = true;
								Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey));
							}
						}
						break;
					case UriInfo.ProcessStat.Skipped:
						Model.SetValue(nodeKey, ColumnStatus, null);
						Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey));
						treeViewNodesLayoutUpdated = true;
						break;
					case UriInfo.ProcessStat.Ended:
						Model.SetValue(nodeKey, ColumnStatus, null);
						Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey));
						treeViewNodesLayoutUpdated = true;
						break;
					case UriInfo.ProcessStat.Canceled:
						Model.SetValue(nodeKey, ColumnStatus, null);
						Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey));
						treeViewNodesLayoutUpdated = true;
						break;
					case UriInfo.ProcessStat.Interrupted:
						Model.SetValue(nodeKey, ColumnStatus, null);
						Model.EmitNodesModified(EnumeratorHelper.Enumerate(nodeKey));
						treeViewNodesLayoutUpdated = true;
						break;
				}
				if (treeViewNodesLayoutUpdated)
				{
					// Lets the tree repaint while the worker is still held by Invoke.
					Application.DoEvents();
				}
				if (_progressBarToCancel)
				{
					// Checked on every progress event, so a cancel request takes effect at the
					// next one.
					processEventArgs.SkipCancel = UriInfo.ProcessAction.Cancel;
				}
			}
		}
		
		/// <summary>
		/// Builds the exception chain innermost first, then maps it to a state. Source-read errors
		/// become 7 if the innermost exception is a missing file or directory, and otherwise go
		/// through AnalyseCommunicationException. Target-write errors become 8 if access is
		/// unauthorized and 9 otherwise. The state picks a message, and Retry or Cancel sets the
		/// action. Invoke keeps the worker waiting for that answer.
		/// </summary>
		private void ProgressHandlerOnException(ProgressHandler handler, uint32 nodeKey, UriInfo.ProcessExceptionEventArgs args)
		{
			if (InvokeRequired)
			{
				Invoke((Action)(() => ProgressHandlerOnException(handler, nodeKey, args)));
			}
			else
			{
				// Each pass puts the inner exception at index 0. A CopyException wrapping a
				// WebException that wraps a SocketException ends as [SocketException,
				// WebException, CopyException], innermost first and outermost last.
				var inner = new List<Exception> { args.Exception };
				while (inner[0].InnerException != null)
				{
					inner.Insert(0, inner[0].InnerException);
				}
				int state = 0;

				if (args.Exception is UriInfo.SourceFileOpenReadException)
				{
					if (inner[0] is System.IO.DirectoryNotFoundException || inner[0] is FileNotFoundException)
					{
						state = 7;
					}
					else
					{
						state = AnalyseCommunicationException(inner);
					}
				}
				else if (args.Exception is UriInfo.TargetOpenWriteException)
				{
					if (inner[0] is UnauthorizedAccessException)
					{
						state = 8;
					}
					else
					{
						state = 9;
					}
				}

				// titleId is actually the translation id of the message text, and messageId is its
				// default English text. State 6 from AnalyseCommunicationException has no case, so
				// it ends in the default message.
				string titleId, messageId;
				switch (state)
				{
					case 1: // Server unreachable
						DirectoryHelper.GetFileLocation(controller.Model).SelectLocationFromNamespaceLocalname("UpdateWebServiceSoap", MainView.LocalName);
						titleId = "updateManager MainView.MessageBox.Text Exception Wrong server URI 1 B";
						messageId = "Can't connect to the server.\r\nCheck your connection to the server.\r\nUri used: '{0}'";
						break;
					case 2: // Proxy unreachable
						titleId = "updateManager MainView.MessageBox.Text Exception Wrong Proxy Setting B";
						messageId = "Can't connect to the proxy.\r\nCheck your proxy settings.";
						break;
					case 3:
					case 7: // File unreachable
						titleId = "updateManager MainView.MessageBox.Text Exception Server File Not Found";
						messageId = "File not found.\r\nUri used: '{0}'\r\nTry again and if the error persists, contact ZALRIVO-Support.";
						break;
					case 4: // Access refused
						titleId = "updateManager MainView.MessageBox.Text Exception Security B";
						messageId = "For security reasons, the connection has been refused.\r\nUri used: '{0}'\r\nCheck any device/software that can refuse the connection like 'Proxy', 'Firewall', 'Anti-Virus'...\r\nThose device/software have to accept connection to URI '{1}' port 80";
						break;
					case 5:
						titleId = "updateManager MainView.MessageBox.Text Exception Connection timeout B";
						messageId = "Connection timeout. Occur when internet is very slow or when using wrong proxy setting.\r\nCheck your connection or increase the timeout limitation.";
						break;
					case 8:
					case 9:
						titleId = "updateManager MainView.MessageBox.Text Exception Target Unauthorized Access";
						messageId = "Local file unauthorized write access. Path: '{2}'";
						break;
					default: // Unknown exception
						titleId = "updateManager MainView.MessageBox.Text Exception Unknown connection exception";
						messageId = "An error occurred during the connection to the server.\r\nTry again and if the error persists, contact ZALRIVO-Support.";
						break;
				}
				XElement xTitle = controller.Model.TextTranslate.GetSetText(
					"updateManager MainView.MessageBox.Title Exception",
					"UpdateManager.MainView.MessageBox.Title Exception",
					TextTranslations.DefaultLanguage,
					Text,
					"devel",
					Thread.CurrentThread.CurrentCulture);
				XElement xText = controller.Model.TextTranslate.GetSetText(
					titleId,
					"UpdateManager.MainView.MessageBox.Text Exception",
					TextTranslations.DefaultLanguage,
					messageId,
					"devel",
					Thread.CurrentThread.CurrentCulture);

				// The casts require a UriInfo.CopyException. The message can use {0} for the
				// source's full name, {1} for the source host and {2} for the target's full name.
				var message = String.Format(controller.Model.TextTranslate.GetTranstextText(xText),
				                         ((UriInfo.CopyException)args.Exception).CurrentSource.FullName,
				                         ((UriInfo.CopyException)args.Exception).CurrentSource.Uri.Host,
				                         ((UriInfo.CopyException)args.Exception).CurrentTarget.FullName);
				Logger.Debug(message, args.Exception);
				string errorMessage = message;
				// The raw exception message is appended below the translated text in the box, but
				// not in the logged message.
				if (args.Exception != null)
				{
					errorMessage += "\n\n" + args.Exception.Message;
				}
				DialogResult dialogResult = MessageBox.Show(this, errorMessage, controller.Model.TextTranslate.GetTranstextText(xTitle),
				                                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
				// Retry maps to Overwrite, which tries the transfer again. Any other answer cancels it.
				if (dialogResult == DialogResult.Retry)
				{
					args.Action = UriInfo.ProcessExceptionOption.Overwrite;
				}
				else
				{
					args.Action = UriInfo.ProcessExceptionOption.Cancel;
				}
			}
		}
		
		/// <summary>
		/// Updates the single selected product through the same UpdateFile path as the Update
		/// button. The finally block re-enables the buttons as soon as the task is queued, while
		/// the update itself is still running, and any exception while queuing is swallowed.
		/// </summary>
		private void DoMenuItemUpdatePackageClick(object sender, EventArgs eventArgs)
		{
			try
			{
				EnableButtonMenu(false);

				uint32 rowNodeKey;
				if (productTableTreeView.Selection.GetSingleSelection(out rowNodeKey))
				{
					Product product = Model.GetValue(rowNodeKey, 0) as Product;
					if (product != null)
					{
						ProgressHandler progressHandler = new ProgressHandler(rowNodeKey);
						progressHandler.Progress += ProgressHandlerOnProgress;
						progressHandler.DescriptionChanged += ProgressHandlerOnDescriptionChanged;
						progressHandler.Error += ProgressHandlerOnError;
						UpdateFile(rowNodeKey, product, progressHandler, 
							(tempNodeKey, tempProduct) =>
							{
								UpdateControlsOnSuccess(tempNodeKey, tempProduct);
								var text = controller.Model.TextTranslate.GetSetText(
									"updateManager MainView.labelInfo.textUpdateSuccess",
									"UpdateManager.MainView.labelInfo.textUpdateSuccess",
									TextTranslations.DefaultLanguage,
									"'{0}' successfully updated",
									"devel",
									Thread.CurrentThread.CurrentCulture);
								string s = controller.Model.TextTranslate.GetText(
									controller.Model.TextTranslate.GetTranstextRefEntity(text), 
									Thread.CurrentThread.CurrentCulture);
								labelInfo.Text = String.Format(
									s,
									controller.Model.GetText(tempProduct.NameTranslationEntityId, Thread.CurrentThread.CurrentCulture));
								Model.SetValue(tempNodeKey, ColumnStatus, null);
							},
							(tempNodeKey, tempProduct) =>
							{
								Model.SetValue(tempNodeKey, ColumnStatus, null);
							},
							(tempNodeKey, tempProduct, ex) =>
							{
								XElement text;
								Exception exception = ex;
								while (exception.InnerException != null)
								{
									exception = exception.InnerException;
								}
								if (!(exception is ExternalException))
								{
									text = controller.Model.TextTranslate.GetSetText(
										"updateManager MainView.MessageBoxInternalError",
										"UpdateManager MainView.MessageBoxInternalError",
										TextTranslations.DefaultLanguage,
										"Internal Error",
										"devel",
										Thread.CurrentThread.CurrentCulture);
									MessageBox.Show(
										this,
										controller.Model.TextTranslate.GetTranstextText(text),
										controller.Model.TextTranslate.GetTranstextText(text),
										MessageBoxButtons.OK,
										MessageBoxIcon.Error);
								}
								Model.SetValue(tempNodeKey, ColumnStatus, null);
								text = controller.Model.TextTranslate.GetSetText(
									"updateManager MainView.labelInfo.textUpdateFailed",
									"UpdateManager.MainView.labelInfo.textUpdateFailed",
									TextTranslations.DefaultLanguage,
									"Update Failed for '{0}'",
									"devel",
									Thread.CurrentThread.CurrentCulture);
								string s = controller.Model.TextTranslate.GetText(
									controller.Model.TextTranslate.GetTranstextRefEntity(text), 
									Thread.CurrentThread.CurrentCulture);
								labelInfo.Text = String.Format(
													s,
													controller.Model.TextTranslate.GetText(tempProduct.NameTranslationEntityId, Thread.CurrentThread.CurrentCulture));
							});
					}
				}
			}
			catch (Exception)
			{}
			finally
			{
				EnableButtonMenu(true);
			}
		}
		/// <summary>
		/// Collects the destination folders of all selected products into a set, so each folder
		/// opens only once. Missing folders are created first. Products without a handler or
		/// without a destination path are skipped.
		/// </summary>
		private void DoMenuItemOpenFileLocationClick(object sender, EventArgs eventArgs)
		{
			var openFolders = new HashSet<string>();
			foreach (var product in EnumerateSelectedProducts())
			{
				var xFile = controller.Model.UpdateCtrlFromServer.SelectFileFromId(product.FileId);
				string filename = controller.Model.UpdateCtrlFromServer.GetFileFilename(xFile);
				if (filename == null)
				{
					filename = controller.Model.UpdateCtrlFromServer.GetFileUrlfile(xFile);
				}
				var handler = AbstractProductTypeHandler.GetProductTypeHandler(controller.Model.UpdateCtrlFromServer, xFile);
				if (handler != null)
				{
					var destinationPath = handler.GetDownloadDestinationPath(controller.Model, xFile, filename);
					if (destinationPath != null)
					{
						var fileInfo = new FileInfo(destinationPath);
						var folderInfo = fileInfo.Directory;
						if (folderInfo != null)
						{
							// The inner loop climbs to the highest missing ancestor whose parent
							// exists, and that one is created before starting over from the target
							// folder. With C:\a present and C:\a\b\c wanted, the first pass
							// creates C:\a\b and the second creates C:\a\b\c.
							while (!folderInfo.Exists)
							{
								while (!folderInfo.Parent.Exists)
								{
									folderInfo = folderInfo.Parent;
								}
								folderInfo.Create();
								folderInfo = fileInfo.Directory;
							}
							openFolders.Add(folderInfo.FullName);
						}
					}
				}
			}
			foreach (var folder in openFolders)
			{
				// Each distinct folder is handed to Process.Start, which opens it through the
				// shell.
				Process.Start(folder);
			}
		}
		/// <summary>
		/// Finds the row by searching column 0 for this product instance and raises a modified
		/// event for it. Optionally it pumps messages so the row repaints immediately. Nothing
		/// happens if the product is not in the tree.
		/// </summary>
		private void InvalidateProductNode(Product product, bool doUiEvents)
		{
			uint32 nodeKey;
			if (Model.GetNodeKey(product, 0, out nodeKey))
			{
				Model.EmitNodesModified(new[] { nodeKey });
				if (doUiEvents)
				{
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Marks the product as current with no severity and raises a modified event, which also
		/// reruns visibility and the Update button check.
		/// </summary>
		private void UpdateControlsOnSuccess(uint32 nodeKey, Product product)
		{
			product.Status = UpdateStatus.Actual;
			product.Severity = UpdateSeverity.None;
			Model.EmitNodesModified(new[] { nodeKey });
		}
		
		private void DoMenuItemHideUnHideUpdateClick(object sender, EventArgs eventArgs)
		{
		}

		/// <summary>
		/// Does nothing once the application has exited. Otherwise Update and Cancel swap places,
		/// since the designer puts both at the same spot. The header links and the three context
		/// menu items follow the enable flag, and the progress bar panel is always hidden.
		/// </summary>
		private void EnableButtonMenu(bool enable)
		{
			if (controller.Model.IsApplicationExited)
				return;
			buttonUpdate.Enabled = false;
			buttonUpdate.Enabled = enable;
			buttonUpdate.Visible = enable;
			buttonCancel.Enabled = !enable;
			buttonCancel.Visible = !enable;
			buttonOptions.Enabled = enable;
			buttonHelp.Enabled = enable;
			buttonAbout.Enabled = enable;
			_menuItemDownloadFile.Enabled = enable;
			_menuItemUpdatePackage.Enabled = enable;
			_menuItemOpenFileLocation.Enabled = enable;
			_progressBarPanel.Visible = false;
		}
		private void HideUnHideRow(int iRow, bool makeVisible)
		{
		}
		#endregion ClickOnPanel

		private void DoMenuItemShowUnShowHidedeUpdateClick(object sender, EventArgs eventArgs)
		{
		}
		#region Main Ctrl Event
		
		/// <summary>
		/// Asks the user for an installation directory. With no candidates, a file dialog looks for
		/// the executable. Its FileOk handler keeps the dialog open while args.DirectoryValidation
		/// rejects the chosen file's folder, and the result is that folder as a directory URI. With
		/// candidates, a list dialog chooses among them.
		/// </summary>
		private void DoMainCtrlMessageInstallationDirectoryRequest(DirectoryHelper.InstallationDirectoryRequestEventArgs args)
		{
			CancelEventHandler validating = (s, e) => 
                        e.Cancel = !args.DirectoryValidation(new UriInfo(((FileDialog) s).FileName).Parent);
			if (args.DirectoryCandidats.Count == 0)
			{
				var dialogFileOpen = new OpenFileDialog();
				var text = controller.Model.TextTranslate.GetSetText(
					"updateManager MainView.OpenFileDialogInteractInstallationDirectoryRequest.Title",
					"UpdateManager.MainView..OpenFileDialogInteractInstallationDirectoryReques.Title",
					TextTranslations.DefaultLanguage,
					"PG5 Application Directory",
					"devel", 
                    Thread.CurrentThread.CurrentCulture);
				dialogFileOpen.Title = controller.Model.TextTranslate.GetTranstextText(text);
				dialogFileOpen.DefaultExt = "exe";
				text = controller.Model.TextTranslate.GetSetText(
					"updateManager MainView.OpenFileDialogInteractInstallationDirectoryRequest.Filter",
					"UpdateManager.MainView..OpenFileDialogInteractInstallationDirectoryReques.Filter",
					TextTranslations.DefaultLanguage,
					"Executable",
					"devel", 
                    Thread.CurrentThread.CurrentCulture);
				// A filter is a description and a pattern joined by "|", so the translated
				// description is followed by the fixed Spm*.exe pattern.
				dialogFileOpen.Filter = controller.Model.TextTranslate.GetTranstextText(text) + "|Spm*.exe";
				dialogFileOpen.FileOk += validating;
				if (!String.IsNullOrEmpty(args.InitialDirectory))
				{
					dialogFileOpen.InitialDirectory = args.InitialDirectory;	
				}
				args.DialogResult = dialogFileOpen.ShowDialog();
				// The validation handler is removed after the dialog closes. The dialog itself is
				// not disposed here.
				dialogFileOpen.FileOk -= validating;
				if (args.DialogResult == DialogResult.OK)
				{
					args.DirectoryResult = new UriInfo(UriInfo.SetAsDirectory(Path.GetDirectoryName(dialogFileOpen.FileName), UriInfo.Scheme.File));
				}
			}
			else
			{
				using(var dialogOpenDirectory = new DialogPg5DirectoryRequest2(controller, args.DirectoryCandidats))
				{
					args.DialogResult = dialogOpenDirectory.ShowDialog();
					if (dialogOpenDirectory.DialogResult == DialogResult.OK)
					{
						args.DirectoryResult = dialogOpenDirectory.DirectoryResult;
					}
				}
			}
		}
		/// <summary>
		/// Only OK lets the installation go ahead: Cancel sets args.Cancel, and so does closing the
		/// box, which returns Cancel too.
		/// </summary>
		private void DoMainCtrlNewUpdateManagerToInstall(object sender, CancelEventArgs args)
		{
			var text = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBoxInteractNewUpdateManagerToInstall.Title",
				"UpdateManager.MainView..MessageBoxInteractNewUpdateManagerToInstall.Title",
				TextTranslations.DefaultLanguage,
				"Update Manager - New version available",
				"devel", 
                Thread.CurrentThread.CurrentCulture);
			var titleMessageBox = controller.Model.TextTranslate.GetTranstextText(text);
			text = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBoxInteractNewUpdateManagerToInstall.Text",
				"UpdateManager.MainView..MessageBoxInteractNewUpdateManagerToInstall.Text",
				TextTranslations.DefaultLanguage,
				"A new version of Update Manager is available.\r\nDo you want to install it now?",
				"devel", 
                Thread.CurrentThread.CurrentCulture);
			var dialogResult = MessageBox.Show(controller.Model.TextTranslate.GetTranstextText(text), titleMessageBox, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			args.Cancel = dialogResult == DialogResult.Cancel;
		}
		/// <summary>
		/// Informational only. The box has a single OK button and nothing is returned to the
		/// caller.
		/// </summary>
		private void DoMainCtrlUnofficialDistributionUpdateManagerUsed(object sender, EventArgs args)
		{
			var text = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBoxInteractUnofficialDistributionUpdateManagerUsed.Title",
				"UpdateManager.MainView..MessageBoxInteractUnofficialDistributionUpdateManagerUsed.Title",
				TextTranslations.DefaultLanguage,
				"Update Manager - Unofficial version",
				"devel", 
                Thread.CurrentThread.CurrentCulture);
			var titleMessageBox = controller.Model.TextTranslate.GetTranstextText(text);
			text = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBoxInteractUnofficialDistributionUpdateManagerUsed.Text",
				"UpdateManager.MainView..MessageBoxInteractUnofficialDistributionUpdateManagerUsed.Text",
				TextTranslations.DefaultLanguage,
				"You are using an Update Manager unofficial distributed version.\r\nThence, it may contain compatibility issue with the server.\r\n\r\nYou will be notified when an official version is available, or the message will disappear if this version becomes official.",
				"devel", 
                Thread.CurrentThread.CurrentCulture);
			MessageBox.Show(controller.Model.TextTranslate.GetTranstextText(text), titleMessageBox, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// args.Close becomes true only for Yes. Every other answer leaves the application open.
		/// </summary>
		private void DoMainCtrlCloseUpdateManager(object sender, MainCtrl.CloseUpdateManagerEventArgs args)
		{
			var text = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBoxCloseUpdateManager.Title",
				"UpdateManager.MainView..MessageBoxCloseUpdateManager.Title",
				TextTranslations.DefaultLanguage,
				"Close PG5 Update Manager?",
				"devel", 
                Thread.CurrentThread.CurrentCulture);
			var titleMessageBox=controller.Model.TextTranslate.GetTranstextText(text);
			text = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBoxCloseUpdateManager.Text",
				"UpdateManager.MainView..MessageBoxCloseUpdateManager.Text",
				TextTranslations.DefaultLanguage,
				"Before installing PG5, the Update Manager needs to be closed.\r\nWould you like to continue(Y/N)?",
				"devel", 
                Thread.CurrentThread.CurrentCulture);
			if (MessageBox.Show(controller.Model.TextTranslate.GetTranstextText(text), titleMessageBox, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				args.Close = true;
			}
			else
			{
				args.Close = false;
			}
		}

		#endregion Main Ctrl Event
		
		/// <summary>
		/// Configures the file items for the single selected product. With no single product
		/// selected, the method returns and the items keep the state from the last popup. A file
		/// without an "UpdateStatus" parameter hides all three items.
		/// </summary>
		private void DoContextMenuPopup(object sender, EventArgs eventArgs)
		{
			if (_progressBarInRun)
			{ 
				_menuItemUpdatePackage.Visible = false;
				_menuItemDownloadFile.Visible = false;
				_menuItemOpenFileLocation.Visible = false;
				return;
			}
			string fileId = null;
			uint32 rowNodeKey;
			if (productTableTreeView.Selection.GetSingleSelection(out rowNodeKey))
			{
				Product product = Model.GetValue(rowNodeKey, 0) as Product;
				if (product != null)
				{
					fileId = product.FileId;
				}
			}
			if (fileId == null)
			{
				return;
			}
			XElement xFile = controller.Model.UpdateCtrlFromServer.SelectFileFromId(fileId);
			// typeof(UpdateStatus).Name yields "UpdateStatus", the key looked up in the file's
			// parameter string.
			string sStatusName = typeof(UpdateStatus).Name;
			var d = KeyValueStringConverter.ConvertStringToKeyValue(controller.Model.UpdateCtrlFromServer.GetFileParams(xFile));
			if (d.ContainsKey(sStatusName))
			{
				_menuItemUpdatePackage.Visible = true;
				_menuItemDownloadFile.Visible = true;
				_menuItemOpenFileLocation.Visible = true;
				XElement xProduct = controller.Model.UpdateCtrlFromServer.SelectProductFromId(controller.Model.UpdateCtrlFromServer.GetFileRefProd(xFile));
				bool? b = null;
				string sRefProdext = controller.Model.UpdateCtrlFromServer.GetProductRefExt(xProduct);
				AbstractProductTypeHandler phProd = AbstractProductTypeHandler.GetProductTypeHandler(sRefProdext);
				// A handler found for the product's ref-ext string that reports a download path
				// enables open-location directly. Otherwise the ref-ext keys decide below, and the
				// first matching key wins.
				if ((phProd != null) && (phProd.GetPg5DownloadPath() != null))
				{
					b = true;
				}
				if (b.HasValue)
				{
					_menuItemOpenFileLocation.Enabled = b.Value;
				}
				else
				{
					var d0 = KeyValueStringConverter.ConvertStringToKeyValue(sRefProdext);
					if (d0.ContainsKey("ishield"))
					{
						_menuItemOpenFileLocation.Enabled = true;
					}
					else if (d0.ContainsKey("fboxid"))
					{
						_menuItemOpenFileLocation.Enabled = (DirectoryHelper.LibraryArchiveDirectory != null);
					}
					else if (d0.ContainsKey("moduleid"))
					{
						_menuItemOpenFileLocation.Enabled = (DirectoryHelper.FirmwareDirectory != null);
					}
					else if (d0.ContainsKey("docid"))
					{
						_menuItemOpenFileLocation.Enabled = true;
					}
					else
					{
						_menuItemOpenFileLocation.Enabled = false;
					}
				}
				// Enum.Parse throws for a status name that is not an UpdateStatus member.
				UpdateStatus status = (UpdateStatus)Enum.Parse(typeof(UpdateStatus), d[sStatusName]);
				// Update needs open-location enabled and a status that is neither Actual nor
				// Obsolete, while download only excludes Obsolete. For example, Actual leaves
				// download enabled and update disabled.
				_menuItemUpdatePackage.Enabled = _menuItemOpenFileLocation.Enabled && status != UpdateStatus.Actual && status != UpdateStatus.Obsolete;
				_menuItemDownloadFile.Enabled = status != UpdateStatus.Obsolete;
			}
			else
			{
				_menuItemUpdatePackage.Visible = false;
				_menuItemDownloadFile.Visible = false;
				_menuItemOpenFileLocation.Visible = false;
			}
		}
		
		#region Language

		/// <summary>
		/// SelectedLangChanging can veto a switch by setting Cancel. SelectedLangChanged fires
		/// after the switch with the previous culture, and this form's own handler reruns
		/// RetrieveText.
		/// </summary>
		public event PropertyChangingCancelEventHandler SelectedLangChanging;
		public event PropertyChangedEventHandler SelectedLangChanged;
		/// <summary>
		/// Reads and writes the UI thread's culture. A new value must exist as a language code in
		/// the translation store, or a plain Exception is thrown. It then becomes the default for
		/// new threads too, and is persisted in the "CultureInfo" constant.
		/// </summary>
		public CultureInfo SelectedLang
		{
			get
			{
				return Thread.CurrentThread.CurrentCulture;
			}
			set
			{
				// The check compares references, so a different CultureInfo object with the same
				// name still runs the whole switch again.
				if (ReferenceEquals(value, Thread.CurrentThread.CurrentCulture))
				{
					return;
				}
				if (!controller.Model.TextTranslate.SelectTranslang(controller.Model.TextTranslate.TabTranslangColCode, value.Name).Any())
				{
					throw new Exception();
				}
				if (SelectedLangChanging != null)
				{
					var eTanslating = new PropertyChangingCancelEventArgs(value);
					SelectedLangChanging(this, eTanslating);
					if (eTanslating.Cancel)
					{
						return;
					}
				}
				// The event arguments capture the old culture before it is replaced.
				var eTanslanged = new PropertyChangedEventArgs(Thread.CurrentThread.CurrentCulture);
				Thread.CurrentThread.CurrentCulture = value;
				CultureInfo.DefaultThreadCurrentCulture = value;
				var xCulture = SelectConstantFromName("CultureInfo");
				// The constructor guarantees this row exists, so the update always has an element
				// to change.
				UpdateConstant(xCulture, value.Name);
				if (SelectedLangChanged != null)
				{
					SelectedLangChanged(this, eTanslanged);
				}
			}
		}

		#endregion Language

		#region Logger

		private void DoProgressEvent(object sender, UriInfo.ProcessEventArgs args)
		{
			
		}
		/// <summary>
		/// Same classification and message as ProgressHandlerOnException, but without marshalling
		/// to the UI thread and without the raw exception text appended. The user's answer sets the
		/// action in the same way.
		/// </summary>
		private void DoProgressExceptionEvent(object sender, UriInfo.ProcessExceptionEventArgs args)
		{
			var inner = new List<Exception> { args.Exception };
			while (inner[0].InnerException != null)
			{
				inner.Insert(0, inner[0].InnerException);
			}
			int state = 0;

			if (args.Exception is UriInfo.SourceFileOpenReadException)
			{
				if (inner[0] is DirectoryNotFoundException || inner[0] is FileNotFoundException)
				{
					state = 7;
				}
				else
				{
					state = AnalyseCommunicationException(inner);
				}
			}
			else if (args.Exception is UriInfo.TargetOpenWriteException)
			{
				if (inner[0] is UnauthorizedAccessException)
				{
					state = 8;
				}
				else
				{
					state = 9;
				}
			}

			string titleId, messageId;
			switch (state)
			{
				case 1: // Server unreachable
					DirectoryHelper.GetFileLocation(controller.Model).SelectLocationFromNamespaceLocalname("UpdateWebServiceSoap", MainView.LocalName);
					titleId = "updateManager MainView.MessageBox.Text Exception Wrong server URI 1 B";
					messageId = "Can't connect to the server.\r\nCheck your connection to the server.\r\nUri used: '{0}'";
					break;
				case 2: // Proxy unreachable
					titleId = "updateManager MainView.MessageBox.Text Exception Wrong Proxy Setting B";
					messageId = "Can't connect to the proxy.\r\nCheck your proxy settings.";
					break;
				case 3:
				case 7: // File unreachable
					titleId = "updateManager MainView.MessageBox.Text Exception Server File Not Found";
					messageId = "File not found.\r\nUri used: '{0}'\r\nTry again and if the error persists, contact ZALRIVO-Support.";
					break;
				case 4: // Access refused
					titleId = "updateManager MainView.MessageBox.Text Exception Security B";
					messageId = "For security reasons, the connection has been refused.\r\nUri used: '{0}'\r\nCheck any device/software that can refuse the connection like 'Proxy', 'Firewall', 'Anti-Virus'...\r\nThose device/software have to accept connection to URI '{1}' port 80";
					break;
				case 5:
					titleId = "updateManager MainView.MessageBox.Text Exception Connection timeout B";
					messageId = "Connection timeout. Occur when internet is very slow or when using wrong proxy setting.\r\nCheck your connection or increase the timeout limitation.";
					break;
				case 8:
				case 9:
					titleId = "updateManager MainView.MessageBox.Text Exception Target Unauthorized Access";
					messageId = "Local file unauthorized write access. Path: '{2}'";
					break;
				default: // Unknown exception
					titleId = "updateManager MainView.MessageBox.Text Exception Unknown connection exception";
					messageId = "An error occurred during the connection to the server.\r\nTry again and if the error persists, contact ZALRIVO-Support.";
					break;
			}
			XElement xTitle = controller.Model.TextTranslate.GetSetText(
				"updateManager MainView.MessageBox.Title Exception",
				"UpdateManager.MainView.MessageBox.Title Exception",
				TextTranslations.DefaultLanguage,
				Text,
				"devel",
				Thread.CurrentThread.CurrentCulture);
			XElement xText = controller.Model.TextTranslate.GetSetText(
				titleId,
				"UpdateManager.MainView.MessageBox.Text Exception",
				TextTranslations.DefaultLanguage,
				messageId,
				"devel",
				Thread.CurrentThread.CurrentCulture);

			var message = String.Format(controller.Model.TextTranslate.GetTranstextText(xText),
			                         ((UriInfo.CopyException) args.Exception).CurrentSource.FullName,
			                         ((UriInfo.CopyException) args.Exception).CurrentSource.Uri.Host,
									 ((UriInfo.CopyException)args.Exception).CurrentTarget.FullName);
			Logger.Debug(message, args.Exception);
			if (MessageBox.Show(this,
			                    message,
								controller.Model.TextTranslate.GetTranstextText(xTitle),
			                    MessageBoxButtons.RetryCancel,
			                    MessageBoxIcon.Error) == DialogResult.Retry)
			{
				args.Action = UriInfo.ProcessExceptionOption.Overwrite;
			}
		    else
		    {
		    	args.Action = UriInfo.ProcessExceptionOption.Cancel;
		    }
		}
		/// <summary>
		/// Maps the innermost exception of a chain to a code: 1 server unreachable, 2 proxy, 3
		/// file, 4 refused, 5 timeout, 6 server error, 0 unknown. Unmapped socket errors, HTTP
		/// statuses and exception types are logged and return 0.
		/// </summary>
		public static int AnalyseCommunicationException(List<Exception> lException)
		{
			int state = 0;
			if (lException[0] is SocketException)
			{
				switch (((SocketException)lException[0]).SocketErrorCode)
				{
					case SocketError.AccessDenied :
						state = 4; // Access refused
						break;
					case SocketError.HostUnreachable:
						state = 1; // Server unreachable
						break;
					case SocketError.TimedOut:
						state = 5; // Connection time out
						break;
					default:
						Logger.Debug(CommunicationExceptionUnmanaged(lException), lException[lException.Count-1]);
						break;
				}
			}
			else if (lException[0] is WebException)
			{
				switch (((WebException)lException[0]).Status)
				{
					case WebExceptionStatus.NameResolutionFailure:
						state = 1; // Server unreachable
						break;
					case WebExceptionStatus.ProtocolError:
						// A protocol error casts Response to HttpWebResponse and switches on its
						// status code. For example, 404 maps to 3 and 407 maps to 2.
						switch (((HttpWebResponse)((WebException)lException[0]).Response).StatusCode)
						{
							case HttpStatusCode.Forbidden:
								state = 4; // Access refused
								break;
							case HttpStatusCode.NotFound:
								state = 3; // File unreachable
								break;
							case HttpStatusCode.ProxyAuthenticationRequired:
								state = 2; // Proxy unreachable
								break;
							case HttpStatusCode.RequestTimeout:
								state = 5; // Connection time out
								break;
							// The display switch in both exception handlers has no case for 6, so
							// this code shows the unknown-connection message.
							case HttpStatusCode.InternalServerError:
								state = 6; // Internal exception occur on server side
								break;
							case HttpStatusCode.BadGateway:
								state = 1; // Server unreachable
								break;
							case HttpStatusCode.GatewayTimeout:
								state = 5; // Gateway timeout
								break;
							default:
								Logger.Debug(CommunicationExceptionUnmanaged(lException), lException[lException.Count-1]);
								break;
						}
						break;
					case WebExceptionStatus.ProxyNameResolutionFailure:
						state = 2; // Proxy unreachable
						break;
					case WebExceptionStatus.ReceiveFailure:
						state = 1; // Server unreachable
						break;
					case WebExceptionStatus.RequestProhibitedByProxy:
						state = 3; //File unreachable
						break;
					case WebExceptionStatus.Timeout:
						state = 5; // Connection time out
						break;
					default:
						Logger.Debug(CommunicationExceptionUnmanaged(lException), lException[lException.Count-1]);
						break;
				}
			}
			else if (lException[0] is TimeoutException)
			{
				state = 5; // Connection time out
			}
			else if (lException[0] is NullReferenceException)
			{
				// Internal microsoft bug if the host name is not correct.
				if (!lException[0].StackTrace.Contains("System.DomainNameHelper.IdnEquivalent(String hostname)"))
				{
					// The state stays 0 here too, so this exception always shows the
					// unknown-connection message.
					Logger.Debug(CommunicationExceptionUnmanaged(lException), lException[lException.Count-1]);
				}
			}
			else
			{
				Logger.Debug(CommunicationExceptionUnmanaged(lException), lException[lException.Count-1]);
			}
			return state;
		}

		/// <summary>
		/// Builds a multi-line report of the chain, outermost first, with the status or socket
		/// error code of each WebException and SocketException. It logs the report itself and
		/// returns an empty string, so callers' Logger.Debug lines log only the attached exception.
		/// </summary>
		public static string CommunicationExceptionUnmanaged(List<Exception> lException)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Communication Exception Unmanaged.");
			StringBuilder sbInner = new StringBuilder();

			// The path grows by ".InnerException" per step. For a three-level chain, the lines
			// name e, then e.InnerException, then e.InnerException.InnerException.
			for (int i = lException.Count - 1; i >= 0; i--)
			{
				Type t = lException[i].GetType();
				sb.AppendFormat("+\t[{0}]\t{{\"{1}\"}}\r\n", t.Name, lException[i].Message);
				if (lException[i] is WebException)
				{
					sb.AppendFormat("\t((System.Net.WebException)e{0}).Status\t{1}\tSystem.Net.WebExceptionStatus\r\n", sbInner, ((WebException)lException[i]).Status);
					if (((WebException)lException[i]).Response == null)
					{
						sb.AppendFormat("\t((System.Net.HttpWebResponse)(((System.Net.WebException)(e.{0})).Response)) is null\r\n", sbInner);
					}
					else
					{
						sb.AppendFormat("\t((System.Net.HttpWebResponse)(((System.Net.WebException)(e.{0})).Response)).StatusCode\t{1}\tSystem.Net.HttpStatusCode\r\n", sbInner, ((HttpWebResponse)((WebException)lException[i]).Response).StatusCode);
					}
				}
				else if (lException[i] is SocketException)
				{
					sb.AppendFormat("\t((System.Net.Sockets.SocketException)e{0}).SocketErrorCode\t{1}\tSystem.Net.Sockets.SocketError\r\n", sbInner, ((SocketException)lException[i]).SocketErrorCode);
				}
				sbInner.Append(".InnerException");
			}
			sb.AppendLine();
			Logger.Debug(sb.ToString(), lException[lException.Count-1]);

			return String.Empty;
		}

		/// <summary>
		/// Draws a translated text in black 8.25 pt Arial at the centre of the progress bar panel,
		/// directly onto the bar's surface. The next repaint of the bar covers it.
		/// </summary>
		private void DrawTextOnProgressBar(string transEntity)
		{
			string text = controller.Model.TextTranslate.GetText(
				transEntity,
				Thread.CurrentThread.CurrentCulture);
			Font myFont = new Font("Arial", 8.25f, FontStyle.Regular);
			Graphics graphT = _progressBar.CreateGraphics();
			SizeF stringSize = graphT.MeasureString(text, myFont);
			// Centres by panel size. A 200 x 23 panel and an 80 x 13 text give a draw point of
			// (60, 5).
			PointF drawPoint = new PointF((_progressBarPanel.Width / 2) - (stringSize.Width / 2), (_progressBarPanel.Height / 2) - (stringSize.Height / 2));
			graphT.DrawString(text, myFont, Brushes.Black, drawPoint);
		}

		/// <summary>
		/// Only sets the flag; the running transfer sees it at its next progress event.
		/// </summary>
		private void DoProgressBarCancelClick(object sender, EventArgs e)
		{
			_progressBarToCancel = true;
		}


		/// <summary>
		/// Lazily walks the whole tree root to leaves. It yields the key and product of every
		/// product that has an update available and is checked, so the caller must not modify Model
		/// while enumerating.
		/// </summary>
		private IEnumerable<Tuple<uint32, Product>> EnumerateCheckedProductTuples()
		{
			var rootKey = Model.NullKey;
			foreach (var nodeKey in TableTreeHelper.EnumerateKeysRecursiveRootToLeaves(Model, rootKey))
			{
				var product = Model.GetValue(nodeKey, 0) as Product;
				if (product != null && product.IsUpdateAvailable && product.Checked)
				{
					yield return new Tuple<uint32, Product>(nodeKey, product);
				}
			}
		}
		/// <summary>
		/// Same walk and filter as EnumerateCheckedProductTuples, yielding only the products.
		/// </summary>
		private IEnumerable<Product> EnumerateCheckedProducts()
		{
			var rootKey = Model.NullKey;
			foreach (var nodeKey in TableTreeHelper.EnumerateKeysRecursiveRootToLeaves(Model, rootKey))
			{
				var product = Model.GetValue(nodeKey, 0) as Product;
				if (product != null && product.IsUpdateAvailable && product.Checked)
				{
					yield return product;
				}
			}
		}
		/// <summary>
		/// Maps the view's selected keys to products in the unfiltered Model. Category rows and
		/// other non-product nodes are skipped, and an unset Model yields nothing.
		/// </summary>
		private IEnumerable<Product> EnumerateSelectedProducts()
		{
			if (Model != null)
			{
				foreach (var productKey in productTableTreeView.Selection)
				{
					var product = Model.GetValue(productKey, 0) as Product;
					if (product != null)
					{
						yield return product;
					}
				}
			}
		}
		
		/// <summary>
		/// Like EnumerateSelectedProducts, but each product is paired with its node key.
		/// </summary>
		private IEnumerable<Tuple<uint32, Product>> EnumerateSelectedProductTuples()
		{
			if (Model != null)
			{
				foreach (var productKey in productTableTreeView.Selection)
				{
					var product = Model.GetValue(productKey, 0) as Product;
					if (product != null)
					{
						yield return new Tuple<uint32, Product>(productKey, product);
					}
				}
			}
		}

		#endregion ProgressBar

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer-created controls. mainSplitContainer holds the product and description area in
		/// Panel1 and the error view in Panel2, which starts collapsed.
		/// </summary>
		private IContainer components;
		private Panel panelWhiteBord;
		private Label labelTitle;
		private SplitContainer splitContainerMain;
		private Panel panelVerticalBar0;
		private Button buttonUpdate;
		private Button buttonExit;
		private Label labelInfo;
		private WebBrowser webBrowserFileInformation;
		private Panel panelVerticalBar1;
		private Button buttonOptions;
		private Button buttonAbout;
		private Button buttonHelp;
		private Panel panelButtonUpdateCancel;
		private Button buttonCancel;
		private WorkaroundPanel tableContainerPanel;
		private WorkaroundPanel productTableHeaderContainerPanel;
		private Label stateDescriptionLabel;
		private FlowLayoutPanel flowLayoutPanel1;
		private Panel panel1;
		private SplitContainer mainSplitContainer;

		/// <summary>
		/// Disposes the designer components container before the base form disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Update and Cancel share one position, so EnableButtonMenu swaps them by
		/// visibility, and the header links flow right to left. Escape maps to Exit through
		/// CancelButton, and F1 on the main panel opens help. The error pane stays collapsed until
		/// ErrorViewVisible opens it.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainView));
			this.splitContainerMain = new SplitContainer();
			this.panel1 = new Panel();
			this.tableContainerPanel = new WorkaroundPanel();
			this.productTableHeaderContainerPanel = new WorkaroundPanel();
			this.webBrowserFileInformation = new WebBrowser();
			this.panelWhiteBord = new Panel();
			this.mainSplitContainer = new SplitContainer();
			this.buttonCancel = new Button();
			this.buttonUpdate = new Button();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.buttonAbout = new Button();
			this.panelVerticalBar0 = new Panel();
			this.buttonHelp = new Button();
			this.panelVerticalBar1 = new Panel();
			this.buttonOptions = new Button();
			this.stateDescriptionLabel = new Label();
			this.buttonExit = new Button();
			this.panelButtonUpdateCancel = new Panel();
			this.labelTitle = new Label();
			this.labelInfo = new Label();
			((ISupportInitialize)(this.splitContainerMain)).BeginInit();
			this.splitContainerMain.Panel1.SuspendLayout();
			this.splitContainerMain.Panel2.SuspendLayout();
			this.splitContainerMain.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panelWhiteBord.SuspendLayout();
			((ISupportInitialize)(this.mainSplitContainer)).BeginInit();
			this.mainSplitContainer.Panel1.SuspendLayout();
			this.mainSplitContainer.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainerMain
			// 
			this.splitContainerMain.BorderStyle = BorderStyle.FixedSingle;
			this.splitContainerMain.Dock = DockStyle.Fill;
			this.splitContainerMain.Location = new Point(0, 0);
			this.splitContainerMain.Margin = new Padding(0);
			this.splitContainerMain.Name = "splitContainerMain";
			this.splitContainerMain.Panel1.BackColor = Color.White;
			this.splitContainerMain.Panel1.Controls.Add(this.panel1);
			this.splitContainerMain.Panel2.BackColor = Color.White;
			this.splitContainerMain.Panel2.Controls.Add(this.webBrowserFileInformation);
			this.splitContainerMain.Size = new Size(768, 393);
			this.splitContainerMain.SplitterDistance = 476;
			this.splitContainerMain.SplitterWidth = 2;
			this.splitContainerMain.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tableContainerPanel);
			this.panel1.Controls.Add(this.productTableHeaderContainerPanel);
			this.panel1.Dock = DockStyle.Fill;
			this.panel1.Location = new Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(474, 391);
			this.panel1.TabIndex = 3;
			// 
			// tableContainerPanel
			// 
			this.tableContainerPanel.AutoScroll = true;
			this.tableContainerPanel.Dock = DockStyle.Fill;
			this.tableContainerPanel.Location = new Point(0, 23);
			this.tableContainerPanel.Name = "tableContainerPanel";
			this.tableContainerPanel.Size = new Size(474, 368);
			this.tableContainerPanel.TabIndex = 1;
			// 
			// productTableHeaderContainerPanel
			// 
			this.productTableHeaderContainerPanel.BackColor = Color.Transparent;
			this.productTableHeaderContainerPanel.Dock = DockStyle.Top;
			this.productTableHeaderContainerPanel.Location = new Point(0, 0);
			this.productTableHeaderContainerPanel.Name = "productTableHeaderContainerPanel";
			this.productTableHeaderContainerPanel.Size = new Size(474, 23);
			this.productTableHeaderContainerPanel.TabIndex = 2;
			// 
			// webBrowserFileInformation
			// 
			this.webBrowserFileInformation.AllowNavigation = false;
			this.webBrowserFileInformation.AllowWebBrowserDrop = false;
			this.webBrowserFileInformation.Dock = DockStyle.Fill;
			this.webBrowserFileInformation.IsWebBrowserContextMenuEnabled = false;
			this.webBrowserFileInformation.Location = new Point(0, 0);
			this.webBrowserFileInformation.MinimumSize = new Size(20, 20);
			this.webBrowserFileInformation.Name = "webBrowserFileInformation";
			this.webBrowserFileInformation.Size = new Size(288, 391);
			this.webBrowserFileInformation.TabIndex = 0;
			this.webBrowserFileInformation.WebBrowserShortcutsEnabled = false;
			// 
			// panelWhiteBord
			// 
			this.panelWhiteBord.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.panelWhiteBord.BackColor = Color.AliceBlue;
			this.panelWhiteBord.Controls.Add(this.mainSplitContainer);
			this.panelWhiteBord.Controls.Add(this.buttonCancel);
			this.panelWhiteBord.Controls.Add(this.buttonUpdate);
			this.panelWhiteBord.Controls.Add(this.flowLayoutPanel1);
			this.panelWhiteBord.Controls.Add(this.stateDescriptionLabel);
			this.panelWhiteBord.Controls.Add(this.buttonExit);
			this.panelWhiteBord.Controls.Add(this.panelButtonUpdateCancel);
			this.panelWhiteBord.Controls.Add(this.labelTitle);
			this.panelWhiteBord.Controls.Add(this.labelInfo);
			this.panelWhiteBord.Location = new Point(0, 0);
			this.panelWhiteBord.Name = "panelWhiteBord";
			this.panelWhiteBord.Size = new Size(792, 502);
			this.panelWhiteBord.TabIndex = 0;
			this.panelWhiteBord.HelpRequested += new HelpEventHandler(this.DoLabelHelpClick);
			// 
			// mainSplitContainer
			// 
			this.mainSplitContainer.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.mainSplitContainer.Location = new Point(12, 54);
			this.mainSplitContainer.Name = "mainSplitContainer";
			this.mainSplitContainer.Orientation = Orientation.Horizontal;
			this.mainSplitContainer.Panel1.Controls.Add(this.splitContainerMain);
			this.mainSplitContainer.Panel1MinSize = 200;
			this.mainSplitContainer.Panel2Collapsed = true;
			this.mainSplitContainer.Panel2MinSize = 150;
			this.mainSplitContainer.Size = new Size(768, 393);
			this.mainSplitContainer.SplitterDistance = 200;
			this.mainSplitContainer.TabIndex = 4;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.buttonCancel.BackColor = SystemColors.ButtonFace;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Enabled = false;
			this.buttonCancel.Location = new Point(626, 470);
			this.buttonCancel.Margin = new Padding(0);
			this.buttonCancel.MinimumSize = new Size(75, 0);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = false;
			this.buttonCancel.Visible = false;
			this.buttonCancel.Click += new EventHandler(this.DoProgressBarCancelClick);
			// 
			// buttonUpdate
			// 
			this.buttonUpdate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.buttonUpdate.AutoSize = true;
			this.buttonUpdate.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.buttonUpdate.BackColor = SystemColors.ButtonFace;
			this.buttonUpdate.Enabled = false;
			this.buttonUpdate.Location = new Point(626, 470);
			this.buttonUpdate.Margin = new Padding(0);
			this.buttonUpdate.MinimumSize = new Size(75, 0);
			this.buttonUpdate.Name = "buttonUpdate";
			this.buttonUpdate.Size = new Size(75, 23);
			this.buttonUpdate.TabIndex = 0;
			this.buttonUpdate.Text = "Update";
			this.buttonUpdate.UseVisualStyleBackColor = false;
			this.buttonUpdate.Click += new EventHandler(this.OnUpdateButtonClicked);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.flowLayoutPanel1.Controls.Add(this.buttonAbout);
			this.flowLayoutPanel1.Controls.Add(this.panelVerticalBar0);
			this.flowLayoutPanel1.Controls.Add(this.buttonHelp);
			this.flowLayoutPanel1.Controls.Add(this.panelVerticalBar1);
			this.flowLayoutPanel1.Controls.Add(this.buttonOptions);
			this.flowLayoutPanel1.Location = new Point(3, 4);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.RightToLeft = RightToLeft.Yes;
			this.flowLayoutPanel1.Size = new Size(786, 26);
			this.flowLayoutPanel1.TabIndex = 3;
			this.flowLayoutPanel1.WrapContents = false;
			// 
			// buttonAbout
			// 
			this.buttonAbout.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.buttonAbout.AutoSize = true;
			this.buttonAbout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.buttonAbout.BackColor = Color.Transparent;
			this.buttonAbout.Cursor = Cursors.Hand;
			this.buttonAbout.FlatAppearance.BorderSize = 0;
			this.buttonAbout.FlatAppearance.MouseDownBackColor = Color.Transparent;
			this.buttonAbout.FlatAppearance.MouseOverBackColor = Color.Transparent;
			this.buttonAbout.FlatStyle = FlatStyle.Flat;
			this.buttonAbout.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
			this.buttonAbout.ForeColor = Color.FromArgb(0, 0, 192);
			this.buttonAbout.Location = new Point(725, 0);
			this.buttonAbout.Margin = new Padding(3, 0, 3, 0);
			this.buttonAbout.Name = "buttonAbout";
			this.buttonAbout.Size = new Size(58, 26);
			this.buttonAbout.TabIndex = 0;
			this.buttonAbout.Text = "About";
			this.buttonAbout.UseVisualStyleBackColor = false;
			this.buttonAbout.Click += new EventHandler(this.DoLabelAboutClick);
			// 
			// panelVerticalBar0
			// 
			this.panelVerticalBar0.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.panelVerticalBar0.BackColor = SystemColors.WindowFrame;
			this.panelVerticalBar0.Location = new Point(717, 3);
			this.panelVerticalBar0.MinimumSize = new Size(2, 18);
			this.panelVerticalBar0.Name = "panelVerticalBar0";
			this.panelVerticalBar0.Size = new Size(2, 18);
			this.panelVerticalBar0.TabIndex = 0;
			// 
			// buttonHelp
			// 
			this.buttonHelp.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.buttonHelp.AutoSize = true;
			this.buttonHelp.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.buttonHelp.BackColor = Color.Transparent;
			this.buttonHelp.Cursor = Cursors.Hand;
			this.buttonHelp.FlatAppearance.BorderSize = 0;
			this.buttonHelp.FlatAppearance.MouseDownBackColor = Color.Transparent;
			this.buttonHelp.FlatAppearance.MouseOverBackColor = Color.Transparent;
			this.buttonHelp.FlatStyle = FlatStyle.Flat;
			this.buttonHelp.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
			this.buttonHelp.ForeColor = Color.FromArgb(0, 0, 192);
			this.buttonHelp.Location = new Point(660, 0);
			this.buttonHelp.Margin = new Padding(3, 0, 3, 0);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new Size(51, 26);
			this.buttonHelp.TabIndex = 0;
			this.buttonHelp.Text = "Help";
			this.buttonHelp.UseVisualStyleBackColor = false;
			this.buttonHelp.Click += new EventHandler(this.DoLabelHelpClick);
			// 
			// panelVerticalBar1
			// 
			this.panelVerticalBar1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.panelVerticalBar1.BackColor = SystemColors.WindowFrame;
			this.panelVerticalBar1.Location = new Point(652, 3);
			this.panelVerticalBar1.MinimumSize = new Size(2, 18);
			this.panelVerticalBar1.Name = "panelVerticalBar1";
			this.panelVerticalBar1.Size = new Size(2, 18);
			this.panelVerticalBar1.TabIndex = 0;
			// 
			// buttonOptions
			// 
			this.buttonOptions.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.buttonOptions.AutoSize = true;
			this.buttonOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.buttonOptions.BackColor = Color.Transparent;
			this.buttonOptions.Cursor = Cursors.Hand;
			this.buttonOptions.FlatAppearance.BorderSize = 0;
			this.buttonOptions.FlatAppearance.MouseDownBackColor = Color.Transparent;
			this.buttonOptions.FlatAppearance.MouseOverBackColor = Color.Transparent;
			this.buttonOptions.FlatStyle = FlatStyle.Flat;
			this.buttonOptions.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
			this.buttonOptions.ForeColor = Color.FromArgb(0, 0, 192);
			this.buttonOptions.Location = new Point(575, 0);
			this.buttonOptions.Margin = new Padding(3, 0, 3, 0);
			this.buttonOptions.Name = "buttonOptions";
			this.buttonOptions.Size = new Size(71, 26);
			this.buttonOptions.TabIndex = 0;
			this.buttonOptions.Text = "Options";
			this.buttonOptions.UseVisualStyleBackColor = false;
			this.buttonOptions.Click += new EventHandler(this.DoLabelSettingsClick);
			// 
			// stateDescriptionLabel
			// 
			this.stateDescriptionLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
			this.stateDescriptionLabel.Location = new Point(12, 463);
			this.stateDescriptionLabel.Name = "stateDescriptionLabel";
			this.stateDescriptionLabel.Size = new Size(499, 23);
			this.stateDescriptionLabel.TabIndex = 2;
			// 
			// buttonExit
			// 
			this.buttonExit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.buttonExit.AutoSize = true;
			this.buttonExit.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.buttonExit.BackColor = SystemColors.ButtonFace;
			this.buttonExit.DialogResult = DialogResult.Cancel;
			this.buttonExit.Location = new Point(708, 470);
			this.buttonExit.Margin = new Padding(0);
			this.buttonExit.MinimumSize = new Size(75, 0);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new Size(75, 23);
			this.buttonExit.TabIndex = 0;
			this.buttonExit.Text = "Exit";
			this.buttonExit.UseVisualStyleBackColor = false;
			this.buttonExit.Click += new EventHandler(this.DoButtonExitClick);
			// 
			// panelButtonUpdateCancel
			// 
			this.panelButtonUpdateCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.panelButtonUpdateCancel.AutoSize = true;
			this.panelButtonUpdateCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.panelButtonUpdateCancel.Location = new Point(589, 486);
			this.panelButtonUpdateCancel.Margin = new Padding(0);
			this.panelButtonUpdateCancel.Name = "panelButtonUpdateCancel";
			this.panelButtonUpdateCancel.Size = new Size(0, 0);
			this.panelButtonUpdateCancel.TabIndex = 1;
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.labelTitle.Location = new Point(12, 33);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new Size(138, 18);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "Available updates";
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
			this.labelInfo.Location = new Point(12, 450);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new Size(768, 20);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "Right click on content to access context menu";
			// 
			// MainView
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonExit;
			this.ClientSize = new Size(792, 502);
			this.Controls.Add(this.panelWhiteBord);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new Size(480, 360);
			this.Name = "MainView";
			this.Text = "Lanverex PG5 Update Manager";
			this.splitContainerMain.Panel1.ResumeLayout(false);
			this.splitContainerMain.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.splitContainerMain)).EndInit();
			this.splitContainerMain.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panelWhiteBord.ResumeLayout(false);
			this.panelWhiteBord.PerformLayout();
			this.mainSplitContainer.Panel1.ResumeLayout(false);
			((ISupportInitialize)(this.mainSplitContainer)).EndInit();
			this.mainSplitContainer.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
