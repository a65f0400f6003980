/*
 * Runs the update manager's background update check. CheckForUpdates chains queued work in stages.
 * First it checks the version against the server. Then it searches local executable, library,
 * firmware, template and sample-project files in parallel. Then it processes the results serially
 * into the client model, exchanges data with the server and refreshes the view model. Each stage
 * is built in the Finished handler of the stage before it and sets the matching machine state,
 * returning to Idle when a stage is canceled. UpdateRemote sends a trimmed copy of the client data
 * to the web service and loads the reply into the server-side model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using FileInformation;
using ZALRIVO.Common.Exceptions;
using ZALRIVO.Common.Threading;
using SharedLibrary;
using SharedLibrary.IO;
using SharedLibrary.Tool;
using UpdateManager.FileFormats;
using UpdateManager.FileFormats.FuplaTemplate;
using UpdateManager.FileFormats.Pg5Project;
using UpdateManager.Logging;
using UpdateManagerCtrl;
using UpdateManagerCtrl.Tasks;
using UpdateManagerView_Forms;
using UpdateManagerView_Forms.StateMachines.Background.Transitions;

namespace UpdateManager.StateMachines.Background.States
{
	/// <summary>
	/// Background state the machine returns to after a check stage ends; CheckForUpdates starts a
	/// new check from here.
	/// </summary>
	public class IdleBackgroundState : AbstractBackgroundState
	{
		/// <summary>
		/// The controller is notified only when the machine is a BackgroundStateMachine, and before
		/// the base activation runs.
		/// </summary>
		public override void OnActivated(ZALRIVO.Common.StateMachine.StateMachine<AbstractBackgroundState, BackgroundTransition> stateMachine)
		{
			BackgroundStateMachine backgroundStateMachine = stateMachine as BackgroundStateMachine;
			if (backgroundStateMachine != null)
			{
				backgroundStateMachine.Controller.OnBackgroundIdleStateActivated();
			}
			base.OnActivated(stateMachine);
		}

		/// <summary>
		/// Queues the version-check task and returns at once; later stages are created only when
		/// the previous one finishes uncanceled. Handlers in exceptionHandlers are matched on the
		/// exact runtime exception type, so a subclass of a registered type finds none; the
		/// dictionary may be null.
		/// </summary>
		public override void CheckForUpdates(UpdateManagerController controller, Dictionary<Type, Action<Exception>> exceptionHandlers)
		{

			var checkUpdateManagerVersionTask =
				new WorkerTask(
					(task) =>
					{
						controller.Model.GetWebServiceUriFromDatabase();
						var updateVersionString = controller.Model.GetUpdateManagerCurrentVersionFromServer();
						var updateVersionDico = controller.Model.ConvertCurrentVersionFromServer2Dico(updateVersionString);
						controller.Model.UpdateWebServiceSoapAddressWhenServerUriChange(updateVersionDico, updateVersionString);
						// A false comparison cancels the task, so its Finished handler returns to
						// Idle and no local search is queued.
						if (!controller.Model.CompareUpdateUpdateManagerVersionAccordingToServer(updateVersionDico, updateVersionString))
							task.Cancel();
					})
				{
					// On an exception, the handler registered for that type, if any, runs before
					// the state is reset.
					OnError = (ITask task, Exception exception) =>
						{
							Action<Exception> exceptionHandler;
							if (exceptionHandlers != null &&
								exception != null &&
									exceptionHandlers.TryGetValue(exception.GetType(), out exceptionHandler))
								exceptionHandler(exception);
							controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.Idle);
							// Cancel stops the rest of the queued work once the state has been
							// reset to Idle.
							return TaskErrorResponse.Cancel;
						},
				};

			checkUpdateManagerVersionTask.Finished +=
				(object checkUpdateManagerVersionTaskObject, WorkerTaskFinishedEventArgs checkUpdateManagerVersionTaskFinishedEventArgs) =>
				{
					// A canceled version check ends the run here, back in Idle.
					if (checkUpdateManagerVersionTaskFinishedEventArgs.Canceled)
					{
						controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.Idle);
						return;
					}

					// Each search task's Finished handler copies its results into the locals
					// below; the processing tasks capture the same locals, so results pass between
					// stages through these closures.
					var searchFilesTasks = new List<ITask>();

					// Both stay null if the executable search is canceled, and are then passed as
					// null to ProcessExeFileInfos.
					Exe spglibFileInfo = null;
					Exe sfupFileInfo = null;
					var searchExeFilesTask = new SearchExeFilesTask(new FileFormatLogger());
					searchExeFilesTask.Finished +=
						(object searchExeFilesTaskObject, WorkerTaskFinishedEventArgs searchExeFilesTaskFinishedEventArgs) =>
						{
							if (!searchExeFilesTaskFinishedEventArgs.Canceled)
							{
								spglibFileInfo = ((SearchExeFilesTask) searchExeFilesTaskObject).SpglibFileInfo;
								sfupFileInfo = ((SearchExeFilesTask)searchExeFilesTaskObject).SfupFileInfo;
							}
						};
					searchFilesTasks.Add(searchExeFilesTask);

					List<LanverexLin> fBoxFileInfos = new List<LanverexLin>();
					FileFormatLogger fboxLoger = new FileFormatLogger();
					UriInfo libPath = DirectoryHelper.LibraryDirectory;

					// A directory search is added only when its directory is set; otherwise its
					// list stays empty and the matching processing task still runs with that empty
					// list.
					if (libPath != null)
					{
						var searchFBoxFilesTask = new SearchFBoxFilesTask(libPath, fboxLoger);
						searchFBoxFilesTask.Finished +=
							(object searchFBoxFilesTaskObject, WorkerTaskFinishedEventArgs searchFBoxFilesTaskFinishedEventArgs) =>
							{
								if (!searchFBoxFilesTaskFinishedEventArgs.Canceled)
									fBoxFileInfos.AddRange(((SearchFBoxFilesTask) searchFBoxFilesTaskObject).EnumerateFileInfos());
							};
						searchFilesTasks.Add(searchFBoxFilesTask);
					}

					var firmwareFileInfos = new List<Blk>();
					FileFormatLogger firmwareLogger = new FileFormatLogger();
					UriInfo firmwarePath = DirectoryHelper.FirmwareDirectory;

					if (firmwarePath != null)
					{
						var searchFirmwareFilesTask = new SearchBlkFilesTask(firmwarePath, firmwareLogger);
						searchFirmwareFilesTask.Finished +=
							(object searchFirmwareFilesTaskObject, WorkerTaskFinishedEventArgs searchFirmwareFilesTaskFinishedEventArgs) =>
							{
								if (!searchFirmwareFilesTaskFinishedEventArgs.Canceled)
									firmwareFileInfos.AddRange(((SearchBlkFilesTask) searchFirmwareFilesTaskObject).EnumerateFileInfos());
							};
						searchFilesTasks.Add(searchFirmwareFilesTask);
					}

					var fuplaTemplateFileInfos = new List<FuplaTemplateFileInfo>();
					FileFormatLogger fuplaTemplateLogger = new FileFormatLogger();
					UriInfo fuplaTemplatePath = DirectoryHelper.FuplaTemplateDirectory;

					if (fuplaTemplatePath != null)
					{
						var searchFuplaTemplateFilesTask = new SearchFuplaTemplateFilesTask(fuplaTemplatePath, fuplaTemplateLogger);
						searchFuplaTemplateFilesTask.Finished +=
							(object searchFuplaTemplateFilesTaskObject, WorkerTaskFinishedEventArgs searchFuplaTemplateFilesTaskFinishedEventArgs) =>
							{
								if (!searchFuplaTemplateFilesTaskFinishedEventArgs.Canceled)
									fuplaTemplateFileInfos.AddRange(((SearchFuplaTemplateFilesTask) searchFuplaTemplateFilesTaskObject).EnumerateFileInfos());
							};
						searchFilesTasks.Add(searchFuplaTemplateFilesTask);
					}

					var sampleProjectFileInfos = new List<Pg5ProjectFileInfo>();
					FileFormatLogger sampleProjectLogger = new FileFormatLogger();
					UriInfo sampleProjectPath = DirectoryHelper.SampleProjectDirectory;

					if (sampleProjectPath != null)
					{
						var searchSampleProjectFilesTask = new SearchSampleProjectFilesTask(sampleProjectPath, sampleProjectLogger);
						searchSampleProjectFilesTask.Finished +=
							(object searchSampleProjectFilesTaskObject, WorkerTaskFinishedEventArgs searchSampleProjectFilesTaskFinishedEventArgs) =>
							{
								if (!searchSampleProjectFilesTaskFinishedEventArgs.Canceled)
									sampleProjectFileInfos.AddRange(((SearchSampleProjectFilesTask) searchSampleProjectFilesTaskObject).EnumerateFileInfos());
							};
						searchFilesTasks.Add(searchSampleProjectFilesTask);
					}
					// The searches run in parallel; each Finished handler writes only to its own
					// list or locals.
					var searchFilesTaskGroup = new ParallelTaskGroup(searchFilesTasks);
					searchFilesTaskGroup.Finished +=
						(object searchFilesTaskGroupObject, WorkerTaskFinishedEventArgs seachFilesTaskFinishedEventArgs) =>
						{
							// If the search group is canceled, all processing is skipped and the
							// state returns to Idle.
							if (seachFilesTaskFinishedEventArgs.Canceled)
							{
								controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.Idle);
								return;
							}

							// One client category is created per run and passed to every
							// processing task below.
							var xCategoryClient = controller.Model.UpdateCtrlFromClient.InsertCategory(null, null, 0, 1); // 0:none, 1:valid, 2:removed, 3:new
							var processExeFileInfosTask =
								new WorkerTask(
									(task) =>
									MainCtrl.ProcessExeFileInfos(
										spglibFileInfo,
										sfupFileInfo,
										xCategoryClient,
										controller.Model.UpdateCtrlFromClient));

							var createRootDirectoryTask =
								new WorkerTask(
									(task) =>
									{
										controller.Model.CheckAndInitFirmwareDirectory();
									});

							// The processing tasks read DirectoryHelper again when they run rather
							// than reusing the paths checked above.
							var processFBoxFileInfosTask =
								new WorkerTask(
									(task) =>
									MainCtrl.ProcessFBoxFileInfos(
										DirectoryHelper.LibraryDirectory,
										xCategoryClient,											
										fBoxFileInfos,
										controller.Model.UpdateCtrlFromClient));

							var processFirmwareFileInfosTask =
								new WorkerTask(
									(task) =>
									MainCtrl.ProcessFirmwareFileInfos(
										DirectoryHelper.FirmwareDirectory,
										xCategoryClient,
										firmwareFileInfos,
										controller.Model.UpdateCtrlFromClient));

							var processFuplaTemplateFileInfosTask =
								new WorkerTask(
									(task) =>
									MainCtrl.ProcessFuplaTemplateFileInfos(
										DirectoryHelper.FuplaTemplateDirectory,
										xCategoryClient,
										fuplaTemplateFileInfos,
										controller.Model.UpdateCtrlFromClient));

							var processSampleProjectFileInfosTask =
								new WorkerTask(
									(task) =>
									MainCtrl.ProcessSampleProjectFileInfos(
										DirectoryHelper.SampleProjectDirectory,
										xCategoryClient,
										sampleProjectFileInfos,
										controller.Model.UpdateCtrlFromClient));										

							// Runs after all local processing: it switches to
							// CheckingRemoteUpdates, performs the blocking server exchange, then
							// tells the controller checking has finished.
							var refreshFinishedTask =
								new WorkerTask(
									(task) =>
									{
										controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.CheckingRemoteUpdates);
										UpdateRemote(controller);
										controller.OnFinishedCheckingForUpdates();
									});

							// Fills the view model from top-level server categories, those with no
							// parent, sorted by the positions assigned in UpdateRemote.
							var treeToDataTask =
								new WorkerTask(
									(task) =>
									{
										controller.FillModel(
											from t in controller.Model.UpdateCtrlFromServer.SelectCategory()
											where controller.Model.UpdateCtrlFromServer.GetCategoryRefCat(t) == null
											orderby controller.Model.UpdateCtrlFromServer.GetCategoryPosition(t) ascending
											select t,
											ModelFormat.Refresh,
											ModelFormat.Fusion);
									});

							// The order matters: CheckAndInitFirmwareDirectory runs before the
							// directory processing tasks, and the remote exchange comes last, so
							// the client model it uploads already holds every local file set.
							var processFileInfosTaskGroup =
								new SerialTaskGroup(
									processExeFileInfosTask,
									createRootDirectoryTask,
									processFBoxFileInfosTask,
									processFirmwareFileInfosTask,
									processFuplaTemplateFileInfosTask,
									processSampleProjectFileInfosTask,
									refreshFinishedTask);

							// Idle is set when this group finishes, which is before treeToDataTask
							// runs inside serialTask.
							processFileInfosTaskGroup.Finished +=
								(object processFileInfosTaskObject, WorkerTaskFinishedEventArgs processFileInfosTaskFinishedEventArgs) =>
								{
									controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.Idle);
								};

							var serialTask = new SerialTaskGroup(processFileInfosTaskGroup, treeToDataTask);

							// The follow-up work is queued on the worker manager supplied with the
							// event args.
							seachFilesTaskFinishedEventArgs.WorkerManager.AddTask(serialTask);
						};

						// The state moves to CheckingLocalFiles just before the parallel search is
						// queued.
						controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.CheckingLocalFiles);
						controller.WorkerManager.AddTask(searchFilesTaskGroup);
					};

			// First stage of the chain: the state is set, then the version task is queued.
			controller.BackgroundStateMachine.SetState(BackgroundStateMachine.StateIds.CheckingUpdateManagerVersion);
			controller.WorkerManager.AddTask(checkUpdateManagerVersionTask);
			// Writes to the console when the worker manager reports that its last task has
			// finished.
			controller.WorkerManager.LastTaskFinished +=
				(sender, e) =>
				{
					Console.WriteLine("Ended");
				};
		}
			
		/// <summary>
		/// Adds constants describing the client, then sends a trimmed XML copy of the client model.
		/// These cover the running assembly's file version, the user keys, the current and
		/// installed UI cultures and the instruction set. It rebuilds the server model from the
		/// reply and throws CommunicationException if all four attempts to reach the service fail.
		/// </summary>
		private void UpdateRemote(UpdateManagerController controller)
		{
			FileVersionInfo fi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			controller.Model.UpdateCtrlFromClient.InsertConstant("clientVersion", fi.FileVersion);
			controller.Model.UpdateCtrlFromClient.InsertConstant("userkey", controller.Model.UserKey);
			controller.Model.UpdateCtrlFromClient.InsertConstant("userregkey", controller.Model.UserRegKey);
			controller.Model.UpdateCtrlFromClient.InsertConstant("userlang", Thread.CurrentThread.CurrentCulture.Name);
			controller.Model.UpdateCtrlFromClient.InsertConstant("useruilg", CultureInfo.InstalledUICulture.Name);
			controller.Model.UpdateCtrlFromClient.InsertConstant("username", "");
			controller.Model.UpdateCtrlFromClient.InsertConstant("userpswd", "");
			ArchitectureInstructionSet iSet = ArchitectureInstructionSet.Current();
			controller.Model.UpdateCtrlFromClient.InsertConstant("useriset", iSet.ToString());

			// Under data/updatemanager/public only constant, product and file elements are kept.
			// Product children keep only id and ref_ext. File children keep only id, ref_prod,
			// version, quality, langs and params.
			var xuc = controller.Model.UpdateCtrlFromClient.ToXElement().Element("data").Element("updatemanager").Element("public");
			(from x in xuc.Elements()
			 where (!x.Name.LocalName.Equals("constant", StringComparison.Ordinal)
				&& !x.Name.LocalName.Equals("product", StringComparison.Ordinal)
				&& !x.Name.LocalName.Equals("file", StringComparison.Ordinal))
			 select x).Remove();
			(from a in xuc.Element("product").Elements().Attributes()
			 where (!a.Name.LocalName.Equals("id", StringComparison.Ordinal)
				&& !a.Name.LocalName.Equals("ref_ext", StringComparison.Ordinal))
			 select a).Remove();
			(from a in xuc.Element("file").Elements().Attributes()
			 where (!a.Name.LocalName.Equals("id", StringComparison.Ordinal)
				&& !a.Name.LocalName.Equals("ref_prod", StringComparison.Ordinal)
				&& !a.Name.LocalName.Equals("version", StringComparison.Ordinal)
				&& !a.Name.LocalName.Equals("quality", StringComparison.Ordinal)
				&& !a.Name.LocalName.Equals("langs", StringComparison.Ordinal)
				&& !a.Name.LocalName.Equals("params", StringComparison.Ordinal))
			 select a).Remove();
			// The upload is serialized with PFromClientToServer; the reply is read back with
			// PFromServerToClient.
			var xufc = ServiceHelpers.ToBytes(xuc, "updateClient.xml", MainCtrl.PFromClientToServer);

			var xus = default(XElement);
			// i runs 3, 2, 1, 0, giving up to four GetUpdate calls. A failure while i is above 0
			// retries at once. The failure at i = 0 is wrapped in CommunicationException, and a
			// success breaks out.
			for (int i = 3; i >= 0; i--)
			{
				try
				{
					xus = ServiceHelpers.ToXml(controller.Model.UpdateWebServiceSoapClient.GetUpdate(xufc), "updateServerReply.xml", MainCtrl.PFromServerToClient);
				}
				catch (Exception ex)
				{
					if (i <= 0)
						throw new CommunicationException("Communcation Error with server", ex);
					continue;
				}
				break;
			}

			// The first owner in the server model becomes the owner of every product inserted
			// below.
			var rsv = controller.Model.UpdateCtrlFromServer.SelectOwner().First();

			// Invariant culture is registered before any translation language is looked up.
			controller.Model.UpdateCtrlFromServer.InsertTranslang(CultureInfo.InvariantCulture);

			foreach (var rsvc in xus.Element("constant").Elements("tuple"))
				controller.Model.UpdateCtrlFromServer.InsertConstant((string)rsvc.Attribute("name"), (string)rsvc.Attribute("value"));

			// numbCat gives categories positions 1, 2, 3 and so on in reply order; treeToDataTask
			// sorts top-level categories by these.
			int numbCat = 0;
			foreach (var rsvt in xus.Element("category").Elements("tuple"))
			{
				XElement oParent = null;
				string ref_cat = (string)rsvt.Attribute("ref_cat");
				// A parent is looked up when its child is inserted, so it is found only if it is
				// already in the server model, for example listed earlier in the reply.
				if (ref_cat != null)
					oParent = controller.Model.UpdateCtrlFromServer.SelectCategoryFromId(ref_cat);
				
				string ref_entity = (string)rsvt.Attribute("ref_entity");
				XElement oEntity = null;
				// A present ref_entity creates a translation entity for the category; long.Parse
				// throws on non-numeric text.
				if (ref_entity != null)
				{
					oEntity = controller.Model.UpdateCtrlFromServer.InsertTransentity(
						long.Parse(ref_entity), string.Format("support.example/db/updatemanager.public.category({0})",(string)rsvt.Attribute("id")));
				}

				controller.Model.UpdateCtrlFromServer.InsertCategory(
					((long)rsvt.Attribute("id")), oParent, oEntity, (++numbCat), 1, // 0:none, 1:valid, 2:removed, 3:new
					 (string)rsvt.Attribute("ref_ext"));
			}

			int numbProd = 0;
			// Products refer to categories and files refer to products, so categories are inserted
			// first, then products, then files.
			foreach (var rsvp in xus.Element("product").Elements("tuple"))
			{

				var strIdCat = (string)rsvp.Attribute("ref_cat");
				var xnc = controller.Model.UpdateCtrlFromServer.SelectCategoryFromId(strIdCat);

				string ref_entity = (string)rsvp.Attribute("ref_entity");
				XElement oEntity = null;
				if (ref_entity != null)
				{
					oEntity = controller.Model.UpdateCtrlFromServer.InsertTransentity(
						long.Parse(ref_entity), string.Format("support.example/db/updatemanager.public.product({0})",(string)rsvp.Attribute("id")));
				}
				controller.Model.UpdateCtrlFromServer.InsertProduct((long)rsvp.Attribute("id"),xnc,oEntity,rsv,++numbProd,1,(string)rsvp.Attribute("ref_ext"),(string)rsvp.Attribute("params"));
			}

			foreach (var rsvf in xus.Element("file").Elements("tuple"))
			{
				var strIdProd = (string)rsvf.Attribute("ref_prod");
				var xnp = controller.Model.UpdateCtrlFromServer.SelectProductFromId(strIdProd);

				string ref_entity = (string)rsvf.Attribute("ref_entity");
				XElement oEntity = null;
				if (ref_entity != null)
				{
					oEntity = controller.Model.UpdateCtrlFromServer.InsertTransentity(
						long.Parse(ref_entity), string.Format("support.example/db/updatemanager.public.file({0})",(string)rsvf.Attribute("id")));
				}
				

				VersionEx verEx = (VersionEx)rsvf.Attribute("version");
				string strTag = (string)rsvf.Attribute("versionstring");
				
				// versionstring is optional; when null or empty, the tag falls back to the dotted
				// version.
				if (string.IsNullOrEmpty(strTag))
					strTag = verEx.ToString('.');

				int idAlgo = 0;
				string typeMapping;

				// The product's ref_ext is parsed into key/value pairs that select how the file
				// version maps to idAlgo and typeMapping.
				var mapModel = KeyValueStringConverter.ConvertStringToKeyValue(controller.Model.UpdateCtrlFromServer.GetProductRefExt(xnp));
				if (mapModel.ContainsKey("IShield"))
				{
					// Integer arithmetic: version 5.14.220 gives 5*10000 + 14*10 + 220/100 = 50000
					// + 140 + 2 = 50142. The file's system attribute becomes the type.
					idAlgo = verEx.Major * 10000 + verEx.Minor * 10 + verEx.Build/100;
					typeMapping = (string)rsvf.Attribute("system");
				}
				else if (mapModel.ContainsKey("modulename"))
				{
					// Only the last three digits of Minor count: version 2.1034 gives 2*1000 +
					// 1034 % 1000 = 2000 + 34 = 2034.
					idAlgo = verEx.Major * 1000 + verEx.Minor % 1000;
					typeMapping = "FW";
				}
				else
				{
					// Any other product keeps idAlgo at 0.
					typeMapping = "Pg5Library";
				}					

				// The casts to int, long and DateTime throw if the attribute is missing, while the
				// string casts yield null.
				controller.Model.UpdateCtrlFromServer.InsertFile(
					(long)rsvf.Attribute("id"),
					xnp,
					verEx.ToString('.'),
					strTag,
					(DateTime)rsvf.Attribute("datetime"),
					typeMapping,
					(int)rsvf.Attribute("mode"),
					(int)rsvf.Attribute("quality"),
					idAlgo,
					(int)rsvf.Attribute("severity"),
					(string)rsvf.Attribute("langs"),
					(long)rsvf.Attribute("size"),
					(string)rsvf.Attribute("hash"),
					(string)rsvf.Attribute("urlfile"),
					(string)rsvf.Attribute("filename"),
					1, //0:none, 1:valid, 2:removed, 3:new
					oEntity,
					(string)rsvf.Attribute("ref_ext"),
					(string)rsvf.Attribute("params"));				

			}

			//Complete with transtext
			foreach (var rse in controller.Model.UpdateCtrlFromServer.SelectTransentity())
			{
				var sRefEntity = (string)rse.Attribute("id");
				// For each translation entity, only trans_text tuples whose ref_entity equals its
				// id are used; all tuples are scanned again for every entity.
				foreach (var rstt in from x in xus.Element("trans_text").Elements("tuple") where ((string)x.Attribute("ref_entity")).Equals(sRefEntity, StringComparison.Ordinal) select x)
				{
					string text = (string)rstt.Attribute("text");
					string langname = (string)rstt.Attribute("lang");
					var xtl = controller.Model.UpdateCtrlFromServer.SelectTranslangFromCode(langname);
					// A language seen for the first time is added to the server model; new
					// CultureInfo throws on an unknown name.
					if (xtl == null)
						xtl = controller.Model.UpdateCtrlFromServer.InsertTranslang(new CultureInfo(langname));

					if (text != null)
						controller.Model.UpdateCtrlFromServer.InsertTranstext(rse, xtl, 1 /*0:NONE,1:VALID, 2:REMOVED, 3:NEW*/, String.Empty, text, null);
					else
						controller.Model.UpdateCtrlFromServer.InsertTranstext(rse, xtl, 1 /*0:NONE,1:VALID, 2:REMOVED, 3:NEW*/, String.Empty, String.Empty, "ToDownload");
				}
			}


			// Recorded in UTC only after the whole reply has loaded; an earlier exception leaves
			// the previous time in place.
			controller.Model.AppProperties.LastCheckDatetime = DateTimeOffset.UtcNow;
		}


		/// <summary>
		/// Hiding the UI while idle also ends the controller's thread, after the base handling.
		/// </summary>
		public override void OnUiHidden(UpdateManagerController controller)
		{
			base.OnUiHidden(controller);
			controller.ExitThread();
		}

		/// <summary>
		/// The idle state has no description to show.
		/// </summary>
		public override string GetStateDescription()
		{
			return String.Empty;
		}
	}
}
