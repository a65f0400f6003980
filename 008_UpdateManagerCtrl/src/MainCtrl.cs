/*
 * Builds a local catalog of installed software, libraries, firmware, templates and sample
 * projects, and talks to a SOAP update service to compare versions, replace this program with a
 * newer setup, fetch texts and files, and upload usage logs. The constructor reads the
 * command-line switches and app.config settings and, in interactive runs, offers to close other
 * running copies. MainMethodToRetrieveProductVersion fills the client-side UpdateCtrl from the
 * disk, and ReportToPg5 then reads the server-side UpdateCtrl to post a severity code to a host
 * window. Most shared objects are created lazily on first access. ApplicationEnding saves them and
 * clears them, and after that every guarded getter throws, so it has to be the last call.
 */
using System;
using SharedLibrary.IO;
using log4net;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Configuration;
using FileFormats = UpdateManager.FileFormats;
using System.ComponentModel;
using xLinq = System.Xml.Linq;
using log4net.Core;
using System.Globalization;
using System.Threading;
using System.Net;
using SharedLibrary.Tool;
using FileInformation;
using System.Runtime.InteropServices;
using DateTimeOffset = System.DateTimeOffset;
using Environment = System.Environment;
using UpdateManagerCtrl.UpdateManagerServiceReference;
using System.Windows.Forms;
using Constants = UpdateManager.Constants;
using System.Security.Cryptography;
using System.IO;
using Exception = System.Exception;
using AbstractProductTypeHandler = UpdateManagerCtrl.ProductTypeHandlers.AbstractProductTypeHandler;
using Ionic.Zip;
using Ionic.Zlib;
using ZALRIVO.Common.Security.Signature;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace UpdateManagerCtrl
{
	public partial class MainCtrl
	{
		public static readonly ILog Logger = LogManager.GetLogger(typeof(MainCtrl));

		/// <summary>
		/// Holds the UTF-16 bytes of the zip password for uploaded logs. SendLog turns them back
		/// into text two bytes per character.
		/// </summary>
		public static readonly byte[] PFromClientToServer = Encoding.Unicode.GetBytes("<client-to-server-password>");

		public static readonly byte[] PFromServerToClient = Encoding.Unicode.GetBytes("<server-to-client-password>");

		/// <summary>
		/// Set by the /Background switch. It skips the check for other running copies, and
		/// CompareUpdateUpdateManagerVersionAccordingToServer uses it to refuse to start a newer
		/// setup.
		/// </summary>
		public readonly bool RunInBackground;

		public readonly bool EditMode;

		/// <remarks>
		/// org(English)
		/// DefaultCultureInfo
		/// </remarks>
		public readonly CultureInfo DefaultCultureInfo = new CultureInfo("en");

		/// <summary>
		/// Created on first access through TextTranslate. ApplicationEnding saves it and sets it
		/// back to null.
		/// </summary>
		private TextTranslate _textTranslate;

		/// <summary>
		/// Created on first access through AppProperties. ApplicationEnding saves it and sets it
		/// back to null, and ReportToPg5 saves it after each successful check.
		/// </summary>
		private AppProperties _appProperties;

		/// <summary>
		/// Holds zero until PostMessageToSpm registers the window message. The id is cached after
		/// that, and a zero result makes the next call try again.
		/// </summary>
		protected uint MsgFromUpdateManager;

		#region UpdateWebServiceSoap
		/// <summary>
		/// The namespace and local name together select the stored service location. The default
		/// URI is written back whenever that entry is missing or cannot be turned into an absolute
		/// URI.
		/// </summary>
		public const string UpdateWebServiceSoapNamespace = "UpdateWebServiceSoap";
		public const string UpdateWebServiceSoapLocalName = "Main";
		public const FileLocation.Location UpdateWebServiceSoapBase = FileLocation.Location.Absolute;
		public const string UpdateWebServiceSoapDefaultUri = "https://update.example/UpdateWebService.asmx";

		/// <summary>
		/// Created on first use by the UpdateWebServiceSoapClient getter. It is reset to null when
		/// the server announces a new address, so the next access builds a client for that address.
		/// </summary>
		private UpdateWebServiceSoapClient _updateWebServiceSoapClient;
		#endregion

		#region UserKey
		/// <summary>
		/// The numbers matter: UserKeyValide adds 2 to the integer returned by the external
		/// library, so a returned 0 becomes Registred, 1 becomes Demo and 2 becomes Development.
		/// </summary>
		private enum UserKeyValideStat
		{
			Unknown = 0,
			Invalide = 1,
			Registred = 2,
			Demo = 3,
			Development = 4,
		}

		/// <summary>
		/// Stays null until the external lookup succeeds. A failed lookup keeps it null, so the
		/// next read tries again.
		/// </summary>
		private UserKeyValideStat? _sUserKeyValide;

		private string _userKey;

		private IniFileEx _userKeyIniFile;

		private string _userRegKey;

		private SharedLibrary.IO.IniFileEx _userRegKeyIniFile;
		#endregion

		/// <summary>
		/// One dictionary is reused for every call to IncDownloadCount. The first call fills its
		/// fixed keys, and each later call removes only the keys that vary per call.
		/// </summary>
		private Dictionary<string, string> _incDownloadCount;

		#region UpdateCtrl
		/// <summary>
		/// These keys and values are written into, and looked up in, the key=value refext strings
		/// of products and categories and the params strings of files.
		/// </summary>
		public const string ProductRefExtSwValue = "Lanverex PG5 Suite";
		public const string ProductRefExtAppKey = "appid";
		public const string CategoryRefExtFwKey = "modulename";
		public const string FileParamsClientUrlKey = "clienturl";
		public const string FileParamsUpdateStatusKey = "updatestatus";
		/// <summary>
		/// Holds the catalog read from the server. ReportToPg5, GetText and SaveFile read it.
		/// </summary>
		private UpdateCtrl _updateCtrlFromServer;
		/// <summary>
		/// Holds the catalog built from the local disk by MainMethodToRetrieveProductVersion and
		/// the Process* methods.
		/// </summary>
		private UpdateCtrl _updateCtrlFromClient;
		#endregion

		/// <summary>
		/// Used by PostMessageToSpm to find the host window by class name alone. Passing null as
		/// the window title matches any title.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		protected static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", EntryPoint = "PostMessage")]
		protected static extern IntPtr PostMessage(IntPtr hWnd, uint uiMsg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Returns the same id for the same string in every process, so both sides agree on the
		/// message number without sharing a constant.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "RegisterWindowMessage")]
		protected static extern uint RegisterWindowMessage(string sMessage);

		/// <summary>
		/// Parses the switches, applies app.config overrides and, unless running in background,
		/// handles other running copies. Choosing Cancel calls ApplicationEnding, which leaves the
		/// object unusable, so the caller has to check IsApplicationExited after construction.
		/// </summary>
		public MainCtrl(IEnumerable<string> args)
		{
			// Sets TLS 1.2 for the whole process before any service call is made through
			// ServicePointManager.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			RunInBackground = false;
			EditMode = false;
			Logger.InfoFormat("Application argument: {0}", string.Join(" ", args));
			// Switches are matched without regard to case. Unknown switches are only logged, and
			// the last /InstallDir that passes the check wins.
			foreach (string sArg in args)
			{
				if (sArg.Equals("/Background", StringComparison.OrdinalIgnoreCase))
				{
					RunInBackground = true;
				}
				else if (sArg.StartsWith("/InstallDir=", StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						// 12 is the length of "/InstallDir=". For example, "/InstallDir=C:\App"
						// yields "C:\App".
						string sProgramPath = sArg.Substring(12);
						var pg5BgDi = new DirectoryInfo(sProgramPath);
						// The directory is accepted only if it exists and holds both marker DLLs.
						// Otherwise DirectoryHelper keeps its own default, and any path exception
						// is logged at debug level only.
						if (pg5BgDi.Exists
							&& (new FileInfo(Path.Combine(sProgramPath, "Spglib52.dll")).Exists)
							&& (new FileInfo(Path.Combine(sProgramPath, "LanverexLib52.dll")).Exists)
							)
						{
							DirectoryHelper.Pg5InstallationDirectoryIsDefine = true;
							DirectoryHelper._pg5InstallationDirectory = new UriInfo(pg5BgDi);
						}
					}
					catch (Exception ex)
					{
						Logger.Debug("Application argument /InstallDir exception", ex);
					}
				}
				else
				{
					Logger.DebugFormat("Application argument unknown exception '{0}'", sArg);
				}
			}

			#region Search DatabaseLocation in from app.config
			// AppSettingsReader.GetValue throws when a key is absent. Each catch below therefore
			// treats the key as missing and keeps the DirectoryHelper default.
			AppSettingsReader appSettings = new AppSettingsReader();
			try
			{
				// In this block the config value is only compared and logged.
				// DirectoryHelper.DatabaseLocationBase is never assigned here.
				string sValue = (string)appSettings.GetValue("DatabaseLocationBase", typeof(string));
				if (sValue != DirectoryHelper.DatabaseLocationBase.ToString())
				{
					Logger.DebugFormat("app.config has different value between internal value DatabaseLocationBase and /configuration/appSettings/add[@key='DatabaseLocationBase']; value = {0}; app.conf = {1}", DirectoryHelper.DatabaseLocationBase, sValue);
				}
				FileLocation.Location oFileLocationBase;
				if (!Enum.TryParse(sValue, out oFileLocationBase))
				{
					Logger.DebugFormat("app.config has unknown /configuration/appSettings/add[@key='DatabaseLocationBase']; app.conf = {1}; Use default = {0}", DirectoryHelper.DatabaseLocationBase, sValue);
				}
				else if (oFileLocationBase != DirectoryHelper.DatabaseLocationBase)
				{
					Logger.DebugFormat("app.config directory will try to move from \"{0}\" to \"{1}\" /configuration/appSettings/add[@key='DatabaseLocationUri'] = {1}", oFileLocationBase, DirectoryHelper.DatabaseLocationBase);
				}
			}
			catch
			{
				Logger.DebugFormat("app.config has no /configuration/appSettings/add[@key='DatabaseLocationBase']; Use default = {0}", DirectoryHelper.DatabaseLocationBase);
			}

			try
			{
				// Unlike the base setting, this value is applied. A string that cannot be built
				// into a Uri throws, and the default is kept.
				string sValue = (string)appSettings.GetValue("DatabaseLocationUri", typeof(string));
				if (sValue != DirectoryHelper.DatabaseLocationUri.OriginalString)
				{
					Logger.DebugFormat("app.config has different value between internal value DatabaseLocationUri and /configuration/appSettings/add[@key='DatabaseLocationUri']; value = {0}; app.conf = {1}", DirectoryHelper.DatabaseLocationUri, sValue);
				}
				DirectoryHelper.DatabaseLocationUri = new Uri(sValue, UriKind.RelativeOrAbsolute);
				Logger.DebugFormat("app.config /configuration/appSettings/add[@key='DatabaseLocationUri'] = {0}", DirectoryHelper.DatabaseLocationUri);
			}
			catch
			{
				Logger.DebugFormat("app.config has no /configuration/appSettings/add[@key='DatabaseLocationUri']; Use default = {0}", DirectoryHelper.DatabaseLocationUri);
			}
			#endregion

			#region Test if other process already running
			Process thisProcess = Process.GetCurrentProcess();
			string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
			// Background runs skip this block entirely, so several background copies can run side
			// by side.
			if (!RunInBackground)
			{
				// Other copies are found by the same process name, leaving out this process and
				// any that has already exited.
				if (Process.GetProcessesByName(processName).Any(p => { return !p.HasExited && p.Id != thisProcess.Id; }))
				{
					// Prepare the list of process to close before sending close request as the process could be reload from mem if user refuse to close one of them
					List<Process> pws = new List<Process>();
					// Copies with no main window get one second to exit. Any that are still alive
					// after Refresh are collected as well, so the list holds every other live
					// copy.
					foreach (Process p in Process.GetProcessesByName(processName).Where(p => { return !p.HasExited && p.Id != thisProcess.Id; }))
					{
						try
						{
							if (p.MainWindowHandle == (IntPtr)0)
							{
								p.WaitForExit((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
								p.Refresh();
								if (!p.HasExited && p.MainWindowHandle == (IntPtr)0)
								{
									pws.Add(p);
								}
							}
							else
							{
								pws.Add(p);
							}
						}
						catch
						{
						}
					}
					// Yes is the default, so when no copy is left in the list the close pass below
					// runs without asking the user.
					DialogResult dresult = DialogResult.Yes;
					string caption = this.TextTranslate.GetTranstextText(TextTranslate.GetSetText("updateManager MainCtrl.MessageBox(MultiProcess).Title", "UpdateManager.MainCtrl.MessageBox(MultiProcess).Title", new CultureInfo("en"), "Other instance found", "devel", Thread.CurrentThread.CurrentCulture));
					string message = this.TextTranslate.GetTranstextText(TextTranslate.GetSetText("updateManager MainCtrl.MessageBox(MultiProcess).Message Close", "UpdateManager.MainCtrl.MessageBox(MultiProcess).Message", new CultureInfo("en"), "Update Manager is already running. In special cases it is possible to run multiple instances, but usually not.\r\nShall I close the other instance?", "devel", Thread.CurrentThread.CurrentCulture));
					if (pws.Any())
					{
						// Button3 is Cancel, so pressing Enter ends this instance instead of
						// closing the others.
						dresult = MessageBox.Show(message, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button3);
					}
					if (dresult == DialogResult.Yes)
					{
						// At this time the newly started process may have been load from mem
						foreach (Process p in Process.GetProcessesByName(processName).Where(p => { return !p.HasExited && p.Id != thisProcess.Id; }))
						{
							try
							{
								// A windowless copy is only asked to close if a main window has
								// appeared after the one-second wait. CloseMainWindow posts a
								// close request and does not force the process to end.
								if (p.MainWindowHandle == (IntPtr)0)
								{
									p.WaitForExit((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
									p.Refresh();
									if (!p.HasExited && p.MainWindowHandle != (IntPtr)0)
									{
										p.CloseMainWindow();
									}
								}
								else
								{
									p.CloseMainWindow();
								}
							}
							catch (Exception e)
							{
								Logger.Warn("Application aldready running in memory. Try to close other instance but exception throwed", e);
							}
						}
					}
					// Choosing No keeps both copies running. Choosing Cancel shuts this instance
					// down and skips the rest of the constructor.
					if (dresult == DialogResult.Cancel)
					{
						ApplicationEnding();
						return;
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Posts a result code to the host window. 0 means checks are off, -1 means the check
		/// failed, 1 means nothing relevant is pending, a higher value is the worst severity plus
		/// one, and 3 is used when a newer update program exists. If the interval has not yet
		/// elapsed, the value already held in ReturnedApplicationValue is posted.
		/// </summary>
		public void ReportToPg5()
		{
			TimeSpan? interval = this.AppProperties.CheckIntervalInDays;
			// A null or negative interval turns checking off. Zero means check on every run, and a
			// positive value checks once it has passed since LastCheckDatetime. For example, with
			// a 7-day interval and a last check 8 days ago, the check runs.
			if (interval != null && interval >= new TimeSpan(0, 0, 0))
			{
				if (interval == new TimeSpan(0, 0, 0) || (DateTimeOffset.UtcNow > this.AppProperties.LastCheckDatetime + interval))
				{
					try
					{
						// Any exception from the scan or the loop below is caught by the outer
						// catch, which sets -1 and leaves LastCheckDatetime unchanged.
						MainMethodToRetrieveProductVersion();

						if (NewUpdateManagerExist)
						{
							// A pending update of this program takes priority, and the file
							// severities are not examined.
							ReturnedApplicationValue = 3;
						}
						else
						{
							bool blFilterLicOnly = this.AppProperties.ShowLicensedOnly;

							// Starts at 0, so with no matching file the result is 0 + 1 = 1.
							int iWorst = 0;
							foreach (var xFile in UpdateCtrlFromServer.SelectFile())
							{
								var xProduct = UpdateCtrlFromServer.GetCategoryFromProductRefCat(UpdateCtrlFromServer.GetProductFromFileRefProd(xFile));
								var xCategory = UpdateCtrlFromServer.GetCategoryFromCategoryRefCat(xProduct);

								#region Retrieve the root category from the server
								// Climbs the category parent chain until it reaches a category
								// with no parent. xProduct then holds the root, whose refext names
								// the group used by the visibility filter.
								while (xCategory != null)
								{
									xProduct = xCategory;
									xCategory = UpdateCtrlFromServer.GetCategoryFromCategoryRefCat(xProduct);
								}
								#endregion

								#region Retrieve the name category from the server
								Dictionary<string, string> dicoCatRefExt;
								string sCatRefExtRoot;
								try
								{
									dicoCatRefExt = SharedLibrary.Tool.KeyValueStringConverter.ConvertStringToKeyValue(UpdateCtrlFromServer.GetCategoryRefExt(xProduct));
								}

								catch (Exception ex)
								{
									Logger.Error("Server has return a root category with wrong refext attribut", ex);
									continue;
								}
								// Files whose root has no "root" entry are skipped, so they never
								// raise the reported severity.
								if (!dicoCatRefExt.TryGetValue("root", out sCatRefExtRoot))
								{
									Logger.Error("Server has return a root category without refext='root=...");
									continue;
								}
								#endregion

								Dictionary<string, string> dicoFileParams;
								try
								{
									dicoFileParams = SharedLibrary.Tool.KeyValueStringConverter.ConvertStringToKeyValue(UpdateCtrlFromServer.GetFileParams(xFile));
								}

								catch (Exception ex)
								{
									Logger.Error("Server has return a file with wrong params attribut", ex);
									continue;
								}

								#region Filter only licensed product
								// Any Lic value other than "0" counts as licensed. A missing Lic
								// key counts as unlicensed and is filtered out when
								// ShowLicensedOnly is set.
								bool blLicensedFile = dicoFileParams.ContainsKey("Lic") && dicoFileParams["Lic"] != "0";
								if (blFilterLicOnly && !blLicensedFile)
								{
									continue;
								}
								#endregion

								#region Filter category
								// The setting name is built from the root value. For example,
								// root=FW checks "ShowCatFW".
								if (!this.AppProperties.GetShowCategory("ShowCat" + sCatRefExtRoot))
								{
									continue;
								}

								UpdateManager.DataModel.UpdateStatus us;
								// Parsing is case-sensitive. Indexing the dictionary throws if the
								// updatestatus key is absent, which sends control to the outer
								// catch instead of this branch.
								if (!Enum.TryParse(dicoFileParams[FileParamsUpdateStatusKey], false, out us))
								{
									Logger.Error("Server has return a file containing no params='updatestatus=...'");
									continue;
								}
								// Only NewProduct, Update and NewLevel entries raise the reported severity.
								if (!(us == UpdateManager.DataModel.UpdateStatus.NewProduct
									|| us == UpdateManager.DataModel.UpdateStatus.Update
									|| us == UpdateManager.DataModel.UpdateStatus.NewLevel
									))
								{
									continue;
								}
								#endregion

								// For example, severities 1 and 3 on matching files leave iWorst
								// at 3, and 4 is reported.
								int i = int.Parse(UpdateCtrlFromServer.GetFileSeverity(xFile));
								iWorst = Math.Max(iWorst, i);
							}

							ReturnedApplicationValue = iWorst + 1;
						}
						// The check time is stored only when the scan completes. A failed run is
						// therefore retried on the next start even when an interval is set.
						_appProperties.LastCheckDatetime = DateTimeOffset.UtcNow;
						_appProperties.Save();
					}
					catch
					{
						ReturnedApplicationValue = -1;
					}
				}
			}
			else
			{
				ReturnedApplicationValue = 0;
			}

			// Called on every path. If no host window exists the code is simply not delivered.
			PostMessageToSpm(ReturnedApplicationValue);
		}

		/// <summary>
		/// Lazily creates the translation store from the current file-location data. It throws once
		/// ApplicationEnding has run, because that call saves and discards the instance.
		/// </summary>
		public TextTranslate TextTranslate
		{
			get
			{
				if (IsApplicationExited)
				{
					throw new Exception();
				}

				if (_textTranslate == null)
				{
					_textTranslate = new TextTranslate(DefaultCultureInfo, DirectoryHelper.GetFileLocation(this));
				}

				return _textTranslate;
			}
		}

		/// <summary>
		/// Lazily loads the stored settings. It throws after ApplicationEnding for the same reason
		/// as TextTranslate.
		/// </summary>
		public AppProperties AppProperties
		{
			get
			{
				if (IsApplicationExited)
				{
					throw new Exception();
				}

				if (_appProperties == null)
				{
					_appProperties = new AppProperties(DirectoryHelper.GetFileLocation(this));
				}

				return _appProperties;
			}
		}

		#region Integration in PG5 Update Manager
		/// <summary>
		/// Returns false when no window has the expected class, without registering the message.
		/// Otherwise the status travels as wParam, and PostMessage queues it without waiting for
		/// the window to handle it.
		/// </summary>
		public bool PostMessageToSpm(int status)
		{
			IntPtr handle = FindWindow("Lanverex52:SpmWClass", null);
			if (handle == IntPtr.Zero)
			{
				return false;
			}
			if (MsgFromUpdateManager == 0)
			{
				MsgFromUpdateManager = RegisterWindowMessage("Lanverex52.MsgFromUpdateManager");
			}
			PostMessage(handle, MsgFromUpdateManager, (IntPtr)status, IntPtr.Zero);
			return true;
		}
		#endregion

		#region UpdateWebServiceSoap
		/// <remarks>
		/// org(English)
		/// UpdateWebServiceSoap
		/// </remarks>
		public UpdateWebServiceSoapClient UpdateWebServiceSoapClient
		{
			// Resolves the service address from the stored file locations and builds the client
			// once. A missing entry is inserted with the default URI, and an entry that cannot be
			// resolved is overwritten with it, so later runs start from the default.
			get
			{
				if (_updateWebServiceSoapClient == null)
				{
					XElement xUri = DirectoryHelper.GetFileLocation(this).SelectLocationFromNamespaceLocalname(UpdateWebServiceSoapNamespace, UpdateWebServiceSoapLocalName);
					if (xUri == null)
					{
						Logger.WarnFormat(@"Missing value, add FileLocation default namespace=""{0}"" localname=""{1}"" base=""{2}"" uri=""{3}""", UpdateWebServiceSoapNamespace, UpdateWebServiceSoapLocalName, FileLocation.Location.Absolute, UpdateWebServiceSoapDefaultUri);
						Uri u = new Uri(UpdateWebServiceSoapDefaultUri);
						xUri = DirectoryHelper._fileLocation.InsertLocation(UpdateWebServiceSoapNamespace, UpdateWebServiceSoapLocalName, FileLocation.Location.Absolute, u);
					}
					UriInfo uiUri;
					try
					{
						uiUri = DirectoryHelper._fileLocation.GetAbsoluteUri(xUri);
					}

					catch (Exception ex)
					{
						Uri u = new Uri(UpdateWebServiceSoapDefaultUri);
						Logger.Error(string.Format(@"Format value exception, set FileLocation default namespace=""{0}"" localname=""{1}"" base=""{2}"" uri=""{3}""", UpdateWebServiceSoapNamespace, UpdateWebServiceSoapLocalName, FileLocation.Location.Absolute, UpdateWebServiceSoapDefaultUri), ex);
						DirectoryHelper._fileLocation.UpdateLocation(xUri, FileLocation.Location.Absolute, u);
						uiUri = new UriInfo(u);
					}

					EndpointAddress e = new EndpointAddress(uiUri.FullName);
					try
					{
						// The binding is first configured from the app.config section named
						// UpdateWebServiceSoap. If that throws, a default BasicHttpBinding is
						// used, and only a failure of that fallback reaches the caller.
						_updateWebServiceSoapClient = new UpdateWebServiceSoapClient(new BasicHttpBinding(MainCtrl.UpdateWebServiceSoapNamespace), e);
					}

					catch (Exception ex)
					{
						Logger.Error(@"Exception occur when creating Soap Client object with BasicHttpBinding( ""UpdateWebServiceSoap"" ) that use the app.config file content, and url " + uiUri.FullName + @". Continue by creating the Client with BasicHttpBinding()", ex);
						try
						{
							_updateWebServiceSoapClient = new UpdateWebServiceSoapClient(new BasicHttpBinding(), e);
						}
						catch (Exception)
						{
							Logger.Error(@"Exception occur when creating Soap Client object with BasicHttpBinding(), and url " + uiUri.FullName, ex);
							throw;
						}
					}
					Logger.InfoFormat(@"Service connection : {0}'", _updateWebServiceSoapClient.Endpoint.Address.Uri.AbsoluteUri);

					// Only logs when the stored address differs from the built-in default, for
					// example after the server announced a new address.
					if (_updateWebServiceSoapClient.Endpoint.Address.Uri.AbsoluteUri != UpdateWebServiceSoapDefaultUri)
					{
						Logger.DebugFormat("FileLocation has different value between 'UpdateWebServiceSoap' and default value; file = {0}; app.conf = {1}", _updateWebServiceSoapClient.Endpoint.Address.Uri.AbsoluteUri, UpdateWebServiceSoapDefaultUri);
					}
				}
				return _updateWebServiceSoapClient;
			}
		}
		#endregion

		#region UserKey
		/// <summary>
		/// Loads a DLL from the installation directory by path and calls its static
		/// GetPG5KeyFileEdition method with true. A missing method or any failure returns null, and
		/// the value is cached only after a successful call.
		/// </summary>
		private UserKeyValideStat? UserKeyValide
		{
			get
			{
				if (!_sUserKeyValide.HasValue)
				{
					try
					{
						MethodInfo method = System.Reflection.Assembly.LoadFile(Path.Combine(DirectoryHelper.Pg5InstallationDirectory.FullName, "LanverexLib52.dll")).GetType("ElveRo.PG5.LanverexLib").GetMethod("GetPG5KeyFileEdition");
						if (method == null)
						{
							return _sUserKeyValide;
						}
						// The boxed integer result is unboxed to the enum and shifted by 2. For
						// example, a return of 1 gives Demo.
						_sUserKeyValide = (UserKeyValideStat)method.Invoke(null, new object[] { true }) + 2;
					}
					catch
					{
						return _sUserKeyValide;
					}
				}
				return _sUserKeyValide;
			}
		}

		/// <summary>
		/// Reads USER.KEY from the common local directory as ASCII and caches it. A missing
		/// directory or file, or any read error, yields an empty string, which is cached too, so
		/// the file is not read again.
		/// </summary>
		public string UserKey
		{
			get
			{
				if (_userKey == null)
				{
					try
					{
						if (DirectoryHelper.Pg5CommonLocalDirectory == null)
						{
							_userKey = string.Empty;
						}
						else
						{
							using (UriInfo uiUserKey = new UriInfo(Path.Combine(DirectoryHelper.Pg5CommonLocalDirectory.FullName, "USER.KEY")))
							{
								if (!uiUserKey.Exists)
								{
									_userKey = string.Empty;
								}
								else
								{
									// The buffer is sized from the file length, and the whole
									// content is read in one call.
									byte[] bsUserKey = new byte[uiUserKey.Length];
									using (Stream sUserKey = uiUserKey.OpenRead())
									{
										sUserKey.Read(bsUserKey, 0, bsUserKey.Length);
									}
									_userKey = System.Text.Encoding.ASCII.GetString(bsUserKey);
								}
							}
						}
					}
					catch
					{
						_userKey = string.Empty;
					}
				}
				return _userKey;
			}
		}

		/// <summary>
		/// Parses the cached key text once. Because UserKey gives an empty string on failure, an
		/// empty INI structure is parsed in that case.
		/// </summary>
		private IniFileEx UserKeyIniFile
		{
			get
			{
				if (_userKeyIniFile == null)
				{
					_userKeyIniFile = IniFileEx.Parse(UserKey);
				}
				return _userKeyIniFile;
			}
		}

		/// <summary>
		/// Works like UserKey but reads REGISTRATION.KEY from the application-data directory.
		/// IncDownloadCount reads the user ID from it.
		/// </summary>
		public string UserRegKey
		{
			get
			{
				if (_userRegKey == null)
				{
					try
					{
						if (DirectoryHelper.Pg5ApplicationData == null)
						{
							_userRegKey = string.Empty;
						}
						else
						{
							using (UriInfo uiUserKey = new UriInfo(Path.Combine(DirectoryHelper.Pg5ApplicationData.FullName, "REGISTRATION.KEY")))
							{
								if (!uiUserKey.Exists)
								{
									_userRegKey = string.Empty;
								}
								else
								{
									byte[] bsUserKey = new byte[uiUserKey.Length];
									using (Stream sUserKey = uiUserKey.OpenRead())
									{
										sUserKey.Read(bsUserKey, 0, bsUserKey.Length);
									}
									_userRegKey = System.Text.Encoding.ASCII.GetString(bsUserKey);
								}
							}
						}
					}
					catch
					{
						_userRegKey = string.Empty;
					}
				}
				return _userRegKey;
			}
		}

		/// <summary>
		/// Parsed once from UserRegKey. IncDownloadCount looks up the PG5User section and its ID
		/// property here.
		/// </summary>
		private IniFileEx UserRegKeyIniFile
		{
			get
			{
				if (_userRegKeyIniFile == null)
				{
					_userRegKeyIniFile = IniFileEx.Parse(UserRegKey);
				}
				return _userRegKeyIniFile;
			}
		}
		#endregion

		/// <remarks>
		/// org(English)
		/// Main public method to retrieve the product version
		/// </remarks>
		public void MainMethodToRetrieveProductVersion()
		{
			#region Retrieve PG5 root category
			// Fills UpdateCtrlFromClient in a fixed order: root category, executables, libraries,
			// firmware, Fupla templates and sample projects. A failure while inserting a category
			// is logged and rethrown, which stops the remaining groups, while SearchExeFiles and
			// CheckAndInitFirmwareDirectory absorb their own errors.
			XElement xCategoryPg5;
			try
			{
				// Reuses the "Lanverex PG5" root category if one already exists; otherwise a new
				// one is made. The library category is then placed under it.
				xCategoryPg5 = UpdateCtrlFromClient.InsertCategory(UpdateCtrlFromClient.SelectExistingOrNewCategoryRootFromName("Lanverex PG5").FirstOrDefault(), null, UpdateCtrlFromClient.SelectOwner().First(), 0, 0, 0);
			}

			catch (Exception ex)
			{
				Logger.Error(@"Exception during category 'Lanverex PG5' insertion", ex);
				throw;
			}
			#endregion

			#region Search the exe installed (PG5 engine + Fup Engine)
			// Adds the engine and Fupla executables under the root category. It returns silently
			// when no installation directory is known.
			SearchExeFiles(xCategoryPg5);
			#endregion

			#region FBox library process
			try
			{
				// The library category hangs under the root category and carries an empty cleanup
				// key in its refext.
				XElement xCategory = UpdateCtrlFromClient.InsertCategory(null, xCategoryPg5, UpdateCtrlFromClient.SelectOwner().First(), 0, 0, 0, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString("cleanup", string.Empty), null);
				// Every library found in the library directory is parsed first and then merged
				// into the client catalog as a whole.
				LanverexLin[] aiFBoxVersionFromClient = LanverexLin.ParseDirectory(DirectoryHelper.LibraryDirectory);
				ProcessFBoxFileInfos(DirectoryHelper.LibraryDirectory, xCategory, aiFBoxVersionFromClient, UpdateCtrlFromClient);
			}

			catch (Exception ex)
			{
				Logger.Error(@"Exception during category 'Lanverex PG5 Libraries' insertion", ex);
				throw;
			}
			#endregion

			#region Firmware file process
			// The firmware directory has to exist before MoveFwDocument and the parse below run.
			// It is copied from the installation on first use.
			CheckAndInitFirmwareDirectory();
			MoveFwDocument();

			#region Retrieve root category firmware
			XElement xCategoryFirmware;
			try
			{
				xCategoryFirmware = UpdateCtrlFromClient.InsertCategory(UpdateCtrlFromClient.SelectExistingOrNewCategoryRootFromName("Firmware package").FirstOrDefault(), null, UpdateCtrlFromClient.SelectOwner().First(), 0, 0, 0);
			}

			catch (Exception ex)
			{
				Logger.Error(@"Exception during category Firmware package insertion", ex);
				throw;
			}
			#endregion
			// Unlike the other groups, the firmware parse and merge are outside any try block, so
			// their exceptions reach the caller without an extra log entry.
			Blk[] aiFirmwareVersionFromClient = Blk.ParseDirectory(DirectoryHelper.FirmwareDirectory);
			ProcessFirmwareFileInfos(DirectoryHelper.FirmwareDirectory, xCategoryFirmware, aiFirmwareVersionFromClient, UpdateCtrlFromClient);
			#endregion

			#region Fupla template  file process
			try
			{
				// Templates and sample projects get top-level categories with no parent. Each is
				// marked with an empty cleanup key.
				XElement xCategory = UpdateCtrlFromClient.InsertCategory(null, null, UpdateCtrlFromClient.SelectOwner().First(), 20, 1, 0, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString("cleanup", string.Empty), null);
				UpdateManager.FileFormats.FuplaTemplate.FuplaTemplateFileInfo[] aiFuplaTemplateVersionFromClient = UpdateManager.FileFormats.FuplaTemplate.FuplaTemplateFileInfo.ParseDirectory(DirectoryHelper.FuplaTemplateDirectory);
				ProcessFuplaTemplateFileInfos(DirectoryHelper.FuplaTemplateDirectory, xCategory, aiFuplaTemplateVersionFromClient, UpdateCtrlFromClient);
			}

			catch (Exception ex)
			{
				Logger.Error(@"Exception during category 'FuplaTemplate' insertion", ex);
				throw;
			}
			#endregion

			#region Sample project files process
			try
			{
				XElement xCategory = UpdateCtrlFromClient.InsertCategory(null, null, UpdateCtrlFromClient.SelectOwner().First(), 1, 1, 0, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString("cleanup", string.Empty), null);
				UpdateManager.FileFormats.Pg5Project.Pg5ProjectFileInfo[] aiSampleProjectVersionFromClient = UpdateManager.FileFormats.Pg5Project.Pg5ProjectFileInfo.ParseDirectory(DirectoryHelper.SampleProjectDirectory);
				ProcessSampleProjectFileInfos(DirectoryHelper.SampleProjectDirectory, xCategory, aiSampleProjectVersionFromClient, UpdateCtrlFromClient);
			}

			catch (Exception ex)
			{
				Logger.Error(@"Exception during category 'SampleProject' insertion", ex);
				throw;
			}
			#endregion
		}

		#region Exe process
		/// <summary>
		/// Static counterpart of SearchExeFiles for Exe objects the caller supplies. A null
		/// argument skips that product, and each call inserts a new product and file rather than
		/// looking for an existing one.
		/// </summary>
		public static void ProcessExeFileInfos(
			FileInformation.Exe spglibFileInfo,
			FileInformation.Exe sfupFileInfo,
			XElement xCategory,
			UpdateCtrl updateCtrl
			)
		{
			SharedLibrary.Tool.ArchitectureInstructionSet ais = SharedLibrary.Tool.ArchitectureInstructionSet.Current();
			#region PG5
			if (spglibFileInfo != null)
			{
				XElement xProduct = updateCtrl.InsertProduct(xCategory, null, updateCtrl.SelectOwner().First(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string>() { { "ishield", ProductRefExtSwValue }, { ProductRefExtAppKey, "PG5" } }), null);
				// The level packs the version into one integer as Major*10000 + Minor*10 +
				// Build/100. For example, 2.3.150 gives 20000 + 30 + 1 = 20031, and builds 0 to 99
				// share the same level.
				updateCtrl.InsertFile(xProduct, spglibFileInfo.FileVersion.ToString('.'), spglibFileInfo.FileVersionString, spglibFileInfo.LastWriteTimeUtc, ais.ToString(),
					0, (int)spglibFileInfo.FileVersionDevelopmentStatus, (spglibFileInfo.FileVersion.Major * 10000 + spglibFileInfo.FileVersion.Minor * 10 + spglibFileInfo.FileVersion.Build / 100),
					0, string.Empty, spglibFileInfo.Length, string.Empty, DirectoryHelper.Pg5InstallationDirectory.FullName, null,
					1, null, null, null);
			}
			#endregion

			#region Fupla
			if (sfupFileInfo != null)
			{
				XElement xProduct = updateCtrl.InsertProduct(xCategory, null, updateCtrl.SelectOwner().First(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string>() { { ProductRefExtAppKey, "S-FUP" } }), null);
				updateCtrl.InsertFile(xProduct, sfupFileInfo.FileVersion.ToString('.'), sfupFileInfo.FileVersionString, sfupFileInfo.LastWriteTimeUtc, ais.ToString(),
					0, (int)sfupFileInfo.FileVersionDevelopmentStatus, (sfupFileInfo.FileVersion.Major * 10000 + sfupFileInfo.FileVersion.Minor * 10 + sfupFileInfo.FileVersion.Build / 100),
					0, string.Empty, sfupFileInfo.Length, string.Empty, DirectoryHelper.Pg5InstallationDirectory.FullName, null,
					1, null, null, null);
			}
			#endregion
		}
		#endregion

		#region LanverexLin process
		/// <summary>
		/// Merges each parsed library into the catalog one at a time. Each item is passed
		/// DirectoryHelper.LibraryDirectory as its root.
		/// </summary>
		public static void ProcessFBoxFileInfos(
			UriInfo uiRoot,
			XElement xCategory,
			IEnumerable<LanverexLin> fBoxFileInfos,
			UpdateCtrl updateCtrlFromClient)
		{
			foreach (LanverexLin fBoxFileInfo in fBoxFileInfos)
			{
				ProcessFBoxFileInfo(DirectoryHelper.LibraryDirectory, xCategory, fBoxFileInfo, updateCtrlFromClient);
			}
		}

		/// <summary>
		/// Finds the product by its FBoxId refext entry, creating it if needed, and then the file
		/// at level 0. A new file is inserted; an existing one is updated only when the disk holds
		/// a strictly newer version.
		/// </summary>
		public static void ProcessFBoxFileInfo(
			UriInfo uiRoot,
			XElement xCategory,
			LanverexLin fBoxFileInfo,
			UpdateCtrl updateCtrlFromClient)
		{
			XElement xProduct = updateCtrlFromClient.SelectTupleByKeyValueString(updateCtrlFromClient.TabProductColRefExt, "FBoxId", fBoxFileInfo.Library.Id).FirstOrDefault();
			if (xProduct == null)
			{
				xProduct = updateCtrlFromClient.InsertProduct(xCategory, null, updateCtrlFromClient.SelectOwner().FirstOrDefault(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString("FBoxId", fBoxFileInfo.Library.Id), null);
			}
			// Libraries always use level 0, so each library product holds a single file entry.
			XElement xFile = updateCtrlFromClient.GetFileRelateRefProd(xProduct).FirstOrDefault(x => int.Parse(updateCtrlFromClient.GetFileLevel(x)) == 0);
			if (xFile == null)
			{
				// The timestamp is cut to whole seconds, for example 12:00:05.7 becomes 12:00:05.
				// The checksum is stored as big-endian hex under crc, and the language codes are
				// joined with spaces.
				updateCtrlFromClient.InsertFile(xProduct, fBoxFileInfo.Library.Version.ToString('.'), fBoxFileInfo.Library.VersionString,
					new DateTime(fBoxFileInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), fBoxFileInfo.LastWriteTimeUtc.Kind), "Pg5Library", 2, (int)fBoxFileInfo.Library.DevStatus,
					0, 2, string.Join(" ", fBoxFileInfo.Languages.Select(l => l.LangCode)), fBoxFileInfo.Length, string.Empty, fBoxFileInfo.FullName, null,
					1, null, null, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string> { { "crc", SharedLibrary.Tool.BitConverter.HexToString(fBoxFileInfo.CheckSum, true, SharedLibrary.IO.ByteEndianess.BigEndian) } }));
			}
			else if (VersionEx.Parse(updateCtrlFromClient.GetFileVersion(xFile), '.') < fBoxFileInfo.Library.Version)
			{
				// A version on disk equal to or older than the stored one leaves the entry
				// unchanged.
				updateCtrlFromClient.UpdateFile(new XElement[] { xFile },
					updateCtrlFromClient.TabFileColVersion, fBoxFileInfo.Library.Version.ToString('.'),
					updateCtrlFromClient.TabFileColVersionstring, fBoxFileInfo.Library.VersionString,
					updateCtrlFromClient.TabFileColDatetime, new DateTime(fBoxFileInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), fBoxFileInfo.LastWriteTimeUtc.Kind),
					updateCtrlFromClient.TabFileColQuality, (int)fBoxFileInfo.Library.DevStatus,
					updateCtrlFromClient.TabFileColLevel, 0,
					updateCtrlFromClient.TabFileColSize, fBoxFileInfo.Length,
					updateCtrlFromClient.TabFileColUrlfile, fBoxFileInfo.FullName.Substring(uiRoot.FullName.Length)
					);
			}
		}
		#endregion

		#region FW process
		/// <summary>
		/// Merges each parsed firmware file. Each item is passed DirectoryHelper.FirmwareDirectory
		/// as its root.
		/// </summary>
		public static void ProcessFirmwareFileInfos(
			UriInfo uiRoot,
			XElement xCategory,
			IEnumerable<Blk> firmwareFileInfos,
			UpdateCtrl updateCtrlFromClient)
		{
			foreach (Blk firmwareFileInfo in firmwareFileInfos)
			{
				ProcessFirmwareFileInfo(DirectoryHelper.FirmwareDirectory, xCategory, firmwareFileInfo, updateCtrlFromClient);
			}
		}
		public static void ProcessFirmwareFileInfo(
			UriInfo uiRoot,
			XElement xCategory,
			Blk firmwareFileInfo,
			UpdateCtrl updateCtrlFromClient)
		{
			// A firmware without module is validate only for the one already on device, no document have to be provide
			if (firmwareFileInfo.ModuleTargetId.Length == 0)
			{
				return;
			}
			// A product is matched by module name and any overlapping module id, so a firmware
			// file for several ids can reuse a product made for some of them.
			XElement xProduct = GetXProduct(updateCtrlFromClient, firmwareFileInfo.ModuleName, firmwareFileInfo.ModuleTargetId);
			if (xProduct == null)
			{
				// Module ids are stored sorted as four-digit hex, for example {0x12, 0x3} becomes
				// "0003 0012". GetXProduct parses this format back.
				xProduct = updateCtrlFromClient.InsertProduct(xCategory, null, updateCtrlFromClient.SelectOwner().FirstOrDefault(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string> { { CategoryRefExtFwKey, firmwareFileInfo.ModuleName }, { "moduleid", string.Join(" ", firmwareFileInfo.ModuleTargetId.OrderBy(i => i).Select(i => i.ToString("X4"))) } }), null);
			}
			// Firmware files are keyed by level, so one product can hold one file per major/minor
			// line. For example, version 1.26 gives 1026, and a minor of 1234 gives 1000 + 234 =
			// 1234.
			int level = firmwareFileInfo.FwVersion.Major * 1000 + firmwareFileInfo.FwVersion.Minor % 1000;
			// The level column is stored as text and parsed here. A non-numeric level in any file
			// of the product throws.
			XElement xFile = updateCtrlFromClient.GetFileRelateRefProd(xProduct).FirstOrDefault(x => int.Parse(updateCtrlFromClient.GetFileLevel(x)) == level);
			if (xFile == null)
			{
				updateCtrlFromClient.InsertFile(xProduct, firmwareFileInfo.FwVersion.ToString('.'), firmwareFileInfo.FwVersionString, new DateTime(firmwareFileInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), firmwareFileInfo.LastWriteTimeUtc.Kind), "FW", 2, (int)firmwareFileInfo.FwVersionDevelopmentStatus,
					level, 2, string.Empty, firmwareFileInfo.Length, string.Empty, firmwareFileInfo.FullName.Substring(uiRoot.FullName.Length), null,
					1, null, null, null);
			}
			else if (VersionEx.Parse(updateCtrlFromClient.GetFileVersion(xFile), '.') < firmwareFileInfo.FwVersion)
			{
				// Only the file on the same level is refreshed, and only when the disk version is
				// strictly higher.
				updateCtrlFromClient.UpdateFile(new XElement[] { xFile },
					updateCtrlFromClient.TabFileColVersion, firmwareFileInfo.FwVersion.ToString('.'),
					updateCtrlFromClient.TabFileColVersionstring, firmwareFileInfo.FwVersionString,
					updateCtrlFromClient.TabFileColDatetime, new DateTime(firmwareFileInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), firmwareFileInfo.LastWriteTimeUtc.Kind),
					updateCtrlFromClient.TabFileColQuality, (int)firmwareFileInfo.FwVersionDevelopmentStatus,
					updateCtrlFromClient.TabFileColLevel, level,
					updateCtrlFromClient.TabFileColSize, firmwareFileInfo.Length,
					updateCtrlFromClient.TabFileColUrlfile, firmwareFileInfo.FullName.Substring(uiRoot.FullName.Length)
					);
			}
		}
		#endregion

		#region FuplaTemplate process
		/// <summary>
		/// Merges each parsed template. Each item is passed DirectoryHelper.FuplaTemplateDirectory
		/// as its root.
		/// </summary>
		public static void ProcessFuplaTemplateFileInfos(
			UriInfo uiRoot,
			XElement xCategory,
			IEnumerable<FileFormats.FuplaTemplate.FuplaTemplateFileInfo> fuplaTemplateFileInfos,
			UpdateCtrl updateCtrlFromClient)
		{
			foreach (FileFormats.FuplaTemplate.FuplaTemplateFileInfo fuplaTemplateFileInfo in fuplaTemplateFileInfos)
			{
				ProcessFuplaTemplateFileInfo(DirectoryHelper.FuplaTemplateDirectory, xCategory, fuplaTemplateFileInfo, updateCtrlFromClient);
			}
		}
		/// <summary>
		/// Same merge rule as the library path: the product is keyed by fuplaTemplateId and has one
		/// file at level 0, updated only for a newer version. The stored URL is relative to uiRoot.
		/// </summary>
		public static void ProcessFuplaTemplateFileInfo(
			UriInfo uiRoot,
			XElement xCategory,
			FileFormats.FuplaTemplate.FuplaTemplateFileInfo fuplaTemplateFileInfo,
			UpdateCtrl updateCtrlFromClient)
		{
			XElement xProduct = updateCtrlFromClient.SelectTupleByKeyValueString(updateCtrlFromClient.TabProductColRefExt, "fuplaTemplateId", fuplaTemplateFileInfo.TemplateId).FirstOrDefault();
			if (xProduct == null)
			{
				xProduct = updateCtrlFromClient.InsertProduct(xCategory, null, updateCtrlFromClient.SelectOwner().FirstOrDefault(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString("fuplaTemplateId", fuplaTemplateFileInfo.TemplateId), null);
			}
			XElement xFile = updateCtrlFromClient.GetFileRelateRefProd(xProduct).FirstOrDefault(x => int.Parse(updateCtrlFromClient.GetFileLevel(x)) == 0);
			if (xFile == null)
			{
				// The languages column is the space-joined keys of the template's language table.
				updateCtrlFromClient.InsertFile(xProduct, fuplaTemplateFileInfo.Version.ToString('.'), fuplaTemplateFileInfo.VersionString, new DateTime(fuplaTemplateFileInfo.FileUriInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), fuplaTemplateFileInfo.FileUriInfo.LastWriteTimeUtc.Kind), "FuplaTemplate", 3, (int)fuplaTemplateFileInfo.DevelopmentStatus,
					0, 2, string.Join(" ", fuplaTemplateFileInfo.Languages.Keys), fuplaTemplateFileInfo.FileUriInfo.Length, string.Empty, fuplaTemplateFileInfo.FileUriInfo.FullName.Substring(uiRoot.FullName.Length), null,
					1, null, null, null);
			}
			else if (VersionEx.Parse(updateCtrlFromClient.GetFileVersion(xFile), '.') < fuplaTemplateFileInfo.Version)
			{
				// An equal or older template leaves the stored entry untouched, including its
				// timestamp and size.
				updateCtrlFromClient.UpdateFile(new XElement[] { xFile },
					updateCtrlFromClient.TabFileColVersion, fuplaTemplateFileInfo.Version.ToString('.'),
					updateCtrlFromClient.TabFileColVersionstring, fuplaTemplateFileInfo.VersionString,
					updateCtrlFromClient.TabFileColDatetime, new DateTime(fuplaTemplateFileInfo.FileUriInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), fuplaTemplateFileInfo.FileUriInfo.LastWriteTimeUtc.Kind),
					updateCtrlFromClient.TabFileColQuality, (int)fuplaTemplateFileInfo.DevelopmentStatus,
					updateCtrlFromClient.TabFileColLevel, 0,
					updateCtrlFromClient.TabFileColSize, fuplaTemplateFileInfo.FileUriInfo.Length,
					updateCtrlFromClient.TabFileColUrlfile, fuplaTemplateFileInfo.FileUriInfo.FullName.Substring(uiRoot.FullName.Length)
					);
			}
		}
		#endregion

		#region SampleProject process
		/// <summary>
		/// Merges each parsed sample project. Each item is passed
		/// DirectoryHelper.SampleProjectDirectory as its root.
		/// </summary>
		public static void ProcessSampleProjectFileInfos(
			UriInfo uiRoot,
			XElement xCategory,
			IEnumerable<FileFormats.Pg5Project.Pg5ProjectFileInfo> sampleProjectFileInfos,
			UpdateCtrl updateCtrlFromClient)
		{
			foreach (FileFormats.Pg5Project.Pg5ProjectFileInfo sampleProjectFileInfo in sampleProjectFileInfos)
			{
				ProcessSampleProjectFileInfo(DirectoryHelper.SampleProjectDirectory, xCategory, sampleProjectFileInfo, updateCtrlFromClient);
			}
		}
		/// <summary>
		/// Keyed by pg5SampleProjectId with one level-0 file. The language is always recorded as
		/// "en", and a newer version overwrites the stored version, date, quality, size and
		/// relative URL.
		/// </summary>
		public static void ProcessSampleProjectFileInfo(
			UriInfo uiRoot,
			XElement xCategory,
			FileFormats.Pg5Project.Pg5ProjectFileInfo sampleProjectFileInfo,
			UpdateCtrl updateCtrlFromClient)
		{
			XElement xProduct = updateCtrlFromClient.SelectTupleByKeyValueString(updateCtrlFromClient.TabProductColRefExt, "pg5SampleProjectId", sampleProjectFileInfo.ProductId).FirstOrDefault();
			if (xProduct == null)
			{
				xProduct = updateCtrlFromClient.InsertProduct(xCategory, null, updateCtrlFromClient.SelectOwner().FirstOrDefault(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString("pg5SampleProjectId", sampleProjectFileInfo.ProductId), null);
			}
			XElement xFile = updateCtrlFromClient.GetFileRelateRefProd(xProduct).FirstOrDefault(x => int.Parse(updateCtrlFromClient.GetFileLevel(x)) == 0);
			if (xFile == null)
			{
				updateCtrlFromClient.InsertFile(xProduct, sampleProjectFileInfo.Version.ToString('.'), sampleProjectFileInfo.VersionString, new DateTime(sampleProjectFileInfo.FileUriInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), sampleProjectFileInfo.FileUriInfo.LastWriteTimeUtc.Kind), "Pg5SampleProject", 3, (int)sampleProjectFileInfo.DevelopmentStatus,
					0, 2, "en", sampleProjectFileInfo.FileUriInfo.Length, string.Empty, sampleProjectFileInfo.FileUriInfo.FullName.Substring(uiRoot.FullName.Length), null,
					1, null, null, null);
			}
			else if (VersionEx.Parse(updateCtrlFromClient.GetFileVersion(xFile), '.') < sampleProjectFileInfo.Version)
			{
				updateCtrlFromClient.UpdateFile(new XElement[] { xFile },
					updateCtrlFromClient.TabFileColVersion, sampleProjectFileInfo.Version.ToString('.'),
					updateCtrlFromClient.TabFileColVersionstring, sampleProjectFileInfo.VersionString,
					updateCtrlFromClient.TabFileColDatetime, new DateTime(sampleProjectFileInfo.FileUriInfo.LastWriteTimeUtc.Ticks / (TimeSpan.TicksPerSecond) * (TimeSpan.TicksPerSecond), sampleProjectFileInfo.FileUriInfo.LastWriteTimeUtc.Kind),
					updateCtrlFromClient.TabFileColQuality, (int)sampleProjectFileInfo.DevelopmentStatus,
					updateCtrlFromClient.TabFileColLevel, 0,
					updateCtrlFromClient.TabFileColSize, sampleProjectFileInfo.FileUriInfo.Length,
					updateCtrlFromClient.TabFileColUrlfile, sampleProjectFileInfo.FileUriInfo.FullName.Substring(uiRoot.FullName.Length)
					);
			}
		}
		#endregion

		#region WebServiceData process
		/// <summary>
		/// Forces the lazy service client to be built and turns any failure into a
		/// DetectedException tagged with the step name. Nothing is returned; the client stays
		/// cached for later calls.
		/// </summary>
		public void GetWebServiceUriFromDatabase()
		{
			#region Get the client for UpdateWebServiceSoap service
			// Get the current (saved but maybe outdated) version client
			try
			{
				if (UpdateWebServiceSoapClient == null)
				{
					throw new ApplicationException("'UpdateWebServiceSoapClient' is null, must be initialized");
				}
			}

			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "Get UpdateWebServiceSoapClient");
				Logger.Error("Exception occur when reading the 1st time the Soap Client object", me);
				throw me;
			}
			#endregion
		}
		#endregion

		#region Connection to UpdateWebServices 
		/// <summary>
		/// Asks the service for the signed hash of one server file id. Any failure, including a
		/// null client, is logged and rethrown wrapped with its step name.
		/// </summary>
		public string GetHashCodeForFile(long fileId)
		{
			#region Download Firmware-Update-Archiv.zip
			try
			{
				if (UpdateWebServiceSoapClient == null)
				{
					throw new ApplicationException("'UpdateWebServiceSoapClient' is null, must be initialized");
				}
				return UpdateWebServiceSoapClient.GetSignedHash(fileId);
			}

			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "GetHashCodeForFile");
				Logger.Error("Exception occur when reading a signed hash for a file", me);
				throw me;
			}
			#endregion
		}

		/// <summary>
		/// Returns the server's version string, a key=value list parsed by
		/// ConvertCurrentVersionFromServer2Dico. On failure it records the endpoint, proxy use and
		/// HTTP status in the exception data before rethrowing.
		/// </summary>
		public string GetUpdateManagerCurrentVersionFromServer()
		{
			#region Download Firmware-Update-CurrentVersion.xml
			try
			{
				Logger.Debug(@"Download Update Manager current version");
				return UpdateWebServiceSoapClient.GetCurrentUpdateManagerVersion();
			}

			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "Get CurrentUpdateManagerVersion");
				me.Data.Add("ServiceSoapClientUri", UpdateWebServiceSoapClient.Endpoint.Address.Uri);
				// With no default proxy, or a bypassed address, the request is treated as direct
				// and no proxy address is recorded.
				bool isBypassed = (WebRequest.DefaultWebProxy == null) || WebRequest.DefaultWebProxy.IsBypassed(UpdateWebServiceSoapClient.Endpoint.Address.Uri);
				me.Data.Add("IsBypassed", isBypassed);
				if (!isBypassed)
				{
					me.Data.Add("proxyUri", WebRequest.DefaultWebProxy.GetProxy(UpdateWebServiceSoapClient.Endpoint.Address.Uri));
				}
				#region WebException.Response
				// The status details are taken from the inner exception only when it is a
				// WebException, and the HTTP code only when it carries an HTTP response.
				var boundException = ex.InnerException as WebException;
				if (boundException != null)
				{
					me.Data.Add("WebException.Status", boundException.Status);
					var httpResponse = boundException.Response as HttpWebResponse;
					if (httpResponse != null)
					{
						me.Data.Add("WebException.Response.StatusCode", httpResponse.StatusCode);
					}
				}
				#endregion
				Logger.Error("Exception during connection to get CurrentUpdateManagerVersion", me);
				throw me;
			}
			#endregion
		}

		/// <summary>
		/// Converts the server version string with the shared key=value converter. A malformed
		/// string is rethrown with the original text attached.
		/// </summary>
		public Dictionary<string, string> ConvertCurrentVersionFromServer2Dico(string sCurrentUpdateManagerVersion)
		{
			#region convert CurrentUpdateManagerVersion to dico
			try
			{
				return SharedLibrary.Tool.KeyValueStringConverter.ConvertStringToKeyValue(sCurrentUpdateManagerVersion);
			}

			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "CurrentUpdateManagerVersion to dico");
				me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
				Logger.Error("Exception during convert CurrentUpdateManagerVersion to dico.", me);
				throw me;
			}
			#endregion
		}

		/// <summary>
		/// Stores the service address announced under the UpdateWebServiceSoap key when it differs
		/// from the current endpoint, and drops the cached client so the next access uses it.
		/// Errors are logged and swallowed, including a missing key.
		/// </summary>
		public void UpdateWebServiceSoapAddressWhenServerUriChange(Dictionary<string, string> dicoCurrentUpdateManagerVersion, string sCurrentUpdateManagerVersion)
		{
			#region update UpdateWebServiceSoapAddressWhenServerUriChange
			try
			{
				// A client pointed at localhost is never redirected, so a local test server keeps
				// its address.
				if (UpdateWebServiceSoapClient.Endpoint.Address.Uri.Host != "localhost")
				{
					string sUri = dicoCurrentUpdateManagerVersion[UpdateWebServiceSoapNamespace];
					if (UpdateWebServiceSoapClient.Endpoint.Address.Uri.OriginalString != sUri)
					{
						// Validates that the announced address is absolute before anything is
						// stored. A relative value throws and leaves the stored location
						// unchanged.
						Uri t = new Uri(sUri, UriKind.Absolute);

						// on sauve le DBLoc dans la DB
						XElement xUri = DirectoryHelper.GetFileLocation(this).SelectLocationFromNamespaceLocalname(UpdateWebServiceSoapNamespace, UpdateWebServiceSoapLocalName);
						DirectoryHelper._fileLocation.UpdateLocation(xUri, FileLocation.Location.Absolute, new Uri(sUri));
						_updateWebServiceSoapClient = null;
					}
				}
			}

			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "Update UpdateWebServiceSoap into DB");
				me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
				Logger.Error("Exception when update UpdateWebServiceSoap from dicoCurrentUpdateManagerVersion into DB.", me);
				// Do not throw, it is possible, because DbLocation is load from old database.
			}
			#endregion
		}

		public event EventHandler OnUnofficialDistributionUpdateManagerUsed;
		public event CancelEventHandler OnNewUpdateManagerToInstall;

		/// <summary>
		/// Returns true when the running version is equal to or newer than the server's, and false
		/// when the update is refused, cancelled or handed over to the setup. Otherwise it
		/// downloads the setup into the download directory, checks its signature, starts it and
		/// ends this application.
		/// </summary>
		public bool CompareUpdateUpdateManagerVersionAccordingToServer(Dictionary<string, string> dicoCurrentUpdateManagerVersion, string sCurrentUpdateManagerVersion)
		{
			#region compare UpdateManager versions
			VersionEx pg5BgSetupVersionFromClient, pg5BgSetupVersionFromServer;
			UriInfo pg5BackupSetupUriServerTemp;
			UriInfo uiPg5BgSetupLocalPath;
			try
			{
				// Get the new version from current string content
				pg5BgSetupVersionFromServer = VersionEx.Parse(dicoCurrentUpdateManagerVersion["UpdateManagerVersion"], '.');
				// Get the current version
				pg5BgSetupVersionFromClient = VersionEx.Parse(AssemblyAttributes.FileVersion(Assembly.GetEntryAssembly()), '.');

				// Get the URI of the newest file (PG5 Update Manager Setup.exe from update server)
				pg5BackupSetupUriServerTemp = new UriInfo(new Uri(dicoCurrentUpdateManagerVersion["UpdateManagerSetup"]));

				// Prepare the local path where to download the new PG5 Update Manager Setup.exe
				uiPg5BgSetupLocalPath = DirectoryHelper.GetDownloadDirectory(this) + pg5BackupSetupUriServerTemp.Name;
			}
			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "Read current version UpdateManager");
				me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
				me.Data.Add("ClientUpdateManagerVersion", AssemblyAttributes.FileVersion(Assembly.GetEntryAssembly()));
				Logger.Error("Exception when read UpdateManager version and setup uri from server.\r\n" + sCurrentUpdateManagerVersion, me);
				throw me;
			}

			try
			{
				// VersionEx comparison decides the branch. For example, client 5.1 against server
				// 5.0 raises OnUnofficialDistributionUpdateManagerUsed and continues with the old
				// flow.
				if (pg5BgSetupVersionFromClient > pg5BgSetupVersionFromServer)
				{
					// Current PG5 Update Manager version is greater than the server version --> Pass directly
					Logger.InfoFormat("The current Update Manager Version ({0}) is newer than the version on the server ({1}).\r\nIt may contain compatibility issue with the server.", pg5BgSetupVersionFromClient, pg5BgSetupVersionFromServer);
					if (OnUnofficialDistributionUpdateManagerUsed != null)
					{
						OnUnofficialDistributionUpdateManagerUsed(this, new EventArgs());
					}
					return true;
				}
				else if (pg5BgSetupVersionFromClient == pg5BgSetupVersionFromServer)
				{
					// Current PG5 Update Manager version same as the server version --> Pass directly
					return true;
				}
				else
				{
					// New version exist on the server
					// Display messageBox to the user only if it's not a back ground run
					NewUpdateManagerExist = true;
					Logger.InfoFormat(@"The current Update Manager Version ({0}) is older than the version on the server ({1}).", pg5BgSetupVersionFromClient, pg5BgSetupVersionFromServer);
					// NewUpdateManagerExist is already set, so ReportToPg5 reports 3 even though
					// nothing is installed in background runs.
					if (this.RunInBackground)
					{
						return false;
					}
					else
					{
						// Handlers can set Cancel to refuse the install. With no handler attached,
						// the download goes ahead.
						System.ComponentModel.CancelEventArgs Args = new CancelEventArgs();
						if (OnNewUpdateManagerToInstall != null)
						{
							OnNewUpdateManagerToInstall(this, Args);
							if (Args.Cancel)
							{
								return false;
							}
						}
					}
					// Else (actualy Args.Cancel == false) continue by start the setup
				}
			}
			catch (Exception ex)
			{
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "Compare version UpdateManager");
				me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
				Logger.Error("Exception when compare/update UpdateManager version on local HD according to the server content.\r\n" + sCurrentUpdateManagerVersion, me);
				throw me;
			}
			#endregion

			#region download the new PG5 Update Manager Setup.exe
			try
			{
				// Retrieve the publisher certificate from the server version information
				byte[] bsCertificate = Convert.FromBase64String(dicoCurrentUpdateManagerVersion["SignatureVerificationCert"]);

				// The download directory is created first, because the target file's parent may
				// not exist yet.
				uiPg5BgSetupLocalPath.Parent.Create();
				// An existing setup is overwritten. A skipped or cancelled download is treated as
				// cancelled; a failure throws and is reported below.
				if (AbstractProductTypeHandler.DownloadFile(pg5BackupSetupUriServerTemp, uiPg5BgSetupLocalPath, SharedLibrary.IO.UriInfo.ProcessOption.OverwriteAll, bsCertificate, OnProgressEvent, OnProgressExceptionEvent) == SharedLibrary.IO.UriInfo.ProcessResult.Ended)
				{
					// A successful download is reported to the server as an install-goal download.
					// A failure is reported with its exception in the catch below.
					IncDownloadCount(pg5BackupSetupUriServerTemp, Constants.IncDownloadCountGoal.Install, null);
				}
				else
				{
					throw new DetectedException(string.Empty) { Data = { { "Step", "Download UpdateManager Canceled" }, { "CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion } } };
				}
			}

			catch (DetectedException)
			{
				// Exceptions already wrapped with their step, such as the cancelled download, pass
				// through unchanged and are not reported as failed downloads.
				throw;
			}

			catch (Exception ex)
			{
				// Download of the setup failed
				IncDownloadCount(pg5BackupSetupUriServerTemp, Constants.IncDownloadCountGoal.Install, ex);
				DetectedException me = new DetectedException(string.Empty, ex);
				me.Data.Add("Step", "Download UpdateManager Setup");
				me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
				Logger.Error("Exception when download UpdateManager setup.\r\n" + sCurrentUpdateManagerVersion, me);
				throw me;
			}
			#endregion

			#region Start PG5 Update Manager Setup.exe
			// Start the new PG5 Update Manager and close the current version
			try
			{
				string[] Checkinfo;
				//Check if the signature of the file is valid
				if (!FileSignature.CheckExecutableFileSignature(uiPg5BgSetupLocalPath.FullName, out Checkinfo, AbstractProductTypeHandler.RequiredFileSigningSubjects, AbstractProductTypeHandler.RequiredFileSigningSubjects))
				{
					// The text reports the file as deleted, but no delete call is made in this
					// method.
					string message = "Invalid file signature. For security reasons, the downloaded file was deleted";
					if (Checkinfo != null)
					{
						message += ":\n" + string.Join("\n", Checkinfo);
					}
					DetectedException me = new DetectedException(message);
					me.Data.Add("Step", "Starting UpdateManager Setup");
					me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
					Logger.Error("Exception when starting UpdateManager setup.\r\n" + sCurrentUpdateManagerVersion, me);
					throw me;
				}

				Logger.Info("Start setup containing new Update Manager. File date = " + pg5BackupSetupUriServerTemp.LastWriteTimeUtc);
				Process process = new Process();
				process.StartInfo.FileName = uiPg5BgSetupLocalPath.FullName;
				var dir = FileLocation.GetAbsoluteUri(FileLocation.Location.StartupPath);
				// The trailing separator of the startup path is cut off before quoting. For
				// example, "C:\App\" gives the argument "/v INSTALLDIR=\"C:\App\"", wrapped in
				// outer quotes.
				process.StartInfo.Arguments = string.Format("\"/v INSTALLDIR=\\\"{0}\\\"\"", dir.FullName.Substring(0, dir.FullName.Length - 1));
				process.Start();

				// ApplicationEnding either returns true or throws, so after the setup starts this
				// returns false and the caller stops its own flow.
				return !ApplicationEnding();
			}

			catch (Exception ex)
			{
				// Native error 1223 is the Windows cancelled-operation code, raised when the user
				// declines the elevation prompt. It returns false without wrapping the exception.
				if (ex is System.ComponentModel.Win32Exception && ((System.ComponentModel.Win32Exception)ex).NativeErrorCode == 1223)
				{
					// (CancelException 1223) --> Pass directly, do not set EndCode to be return by PG5
					return false;
				}
				else
				{
					DetectedException me = new DetectedException(string.Empty, ex);
					me.Data.Add("Step", "Starting UpdateManager Setup");
					me.Data.Add("CurrentUpdateManagerVersion", sCurrentUpdateManagerVersion);
					Logger.Error("Exception when starting UpdateManager setup.\r\n" + sCurrentUpdateManagerVersion, me);
					throw me;
				}
			}
			#endregion
		}
		#endregion

		#region Client side search
		/// <summary>
		/// Reads the engine DLL and the Fupla executable from the installation directory and adds
		/// one product and file for each. The two are independent, so a failure on one is only
		/// logged and the other is still added.
		/// </summary>
		private void SearchExeFiles(XElement xCategory)
		{
			#region Search version of PG5 Engine
			if (DirectoryHelper.Pg5InstallationDirectory == null)
			{
				return;
			}
			ArchitectureInstructionSet ais = ArchitectureInstructionSet.Current();
			try
			{
				// Adding a file name to the directory UriInfo builds the full path. A missing file
				// throws and is caught below.
				FileInformation.Exe spglib = new FileInformation.Exe(DirectoryHelper.Pg5InstallationDirectory + "Spglib52.dll");
				XElement xProduct = UpdateCtrlFromClient.InsertProduct(xCategory, null, UpdateCtrlFromClient.SelectOwner().First(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string>() { { "ishield", ProductRefExtSwValue }, { ProductRefExtAppKey, "PG5" } }), null);
				UpdateCtrlFromClient.InsertFile(xProduct, spglib.FileVersion.ToString('.'), spglib.FileVersionString, spglib.LastWriteTimeUtc, ais.ToString(),
					0, (int)spglib.FileVersionDevelopmentStatus, (spglib.FileVersion.Major * 10000 + spglib.FileVersion.Minor * 10 + spglib.FileVersion.Build / 100),
					0, string.Empty, spglib.Length, string.Empty, DirectoryHelper.Pg5InstallationDirectory.FullName, null,
					1, null, null, null);
			}

			catch (Exception)
			{
				Logger.ErrorFormat("Exception when read PG5 version.\r\n{0}Spglib52.dll", DirectoryHelper.Pg5InstallationDirectory.FullName);
			}
			#endregion

			#region Search version of Fupla Engine
			try
			{
				FileInformation.Exe fupla = new FileInformation.Exe(DirectoryHelper.Pg5InstallationDirectory + "Sfup52.exe");
				XElement xProduct = UpdateCtrlFromClient.InsertProduct(xCategory, null, UpdateCtrlFromClient.SelectOwner().First(), 0, 1, SharedLibrary.Tool.KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string>() { { ProductRefExtAppKey, "S-FUP" } }), null);
				UpdateCtrlFromClient.InsertFile(xProduct, fupla.FileVersion.ToString('.'), fupla.FileVersionString, fupla.LastWriteTimeUtc, ais.ToString(),
					0, (int)fupla.FileVersionDevelopmentStatus, (fupla.FileVersion.Major * 10000 + fupla.FileVersion.Minor * 10 + fupla.FileVersion.Build / 100),
					0, string.Empty, fupla.Length, string.Empty, DirectoryHelper.Pg5InstallationDirectory.FullName, null,
					1, null, null, null);
			}

			catch (Exception)
			{
				Logger.ErrorFormat("Exception when read Fupla version.\r\n{0}Sfup52.exe", DirectoryHelper.Pg5InstallationDirectory.FullName);
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Handed to AbstractProductTypeHandler.DownloadFile so subscribers see the progress of the
		/// setup download.
		/// </summary>
		public event EventHandler<SharedLibrary.IO.UriInfo.ProcessEventArgs> OnProgressEvent;

		/// <summary>
		/// Re-raises progress with this controller as the sender, so subscribers see MainCtrl
		/// instead of the original sender.
		/// </summary>
		private void DoProgressEvent(object sender, SharedLibrary.IO.UriInfo.ProcessEventArgs eventArgs)
		{
			if (OnProgressEvent != null)
			{
				OnProgressEvent(this, eventArgs);
			}
		}

		public event EventHandler<SharedLibrary.IO.UriInfo.ProcessExceptionEventArgs> OnProgressExceptionEvent;

		private void DoProgressExceptionEvent(object sender, SharedLibrary.IO.UriInfo.ProcessExceptionEventArgs eventArgs)
		{
			if (OnProgressExceptionEvent != null)
			{
				OnProgressExceptionEvent(this, eventArgs);
			}
		}

		/// <summary>
		/// Builds and uploads one download log entry. The fixed keys (logtype, tool and the user ID
		/// when found) are set on the first call; each call then adds action and goal, and file and
		/// exception when a failure is passed.
		/// </summary>
		public void IncDownloadCount(UriInfo source, Constants.IncDownloadCountGoal goal, Exception eDownloadFile)
		{
			if (_incDownloadCount == null)
			{
				_incDownloadCount = new Dictionary<string, string>() {
							{ "logtype", "Download File" },
							{ "tool", "UpdateManager" },
						};
				IniFileEx.Section si;
				IniFileEx.Property pi;
				// The ID is added only when the registration key file has a PG5User section with
				// an ID entry. Without them the log carries no user ID.
				if (UserRegKeyIniFile.TryGetValue("PG5User", out si) && si.TryGetValue("ID", out pi))
				{
					_incDownloadCount.Add("PG5ID", pi.GetValue().Text);
				}
			}
			else
			{
				// Removes the keys added by the previous call. Without this step, the Add calls
				// below would throw on duplicate keys from the second call on.
				string[] toRemove = _incDownloadCount.Where(kvp => kvp.Key != "logtype" && kvp.Key != "tool" && kvp.Key != "PG5ID").Select(kvp => kvp.Key).ToArray();
				foreach (var tr in toRemove)
				{
					_incDownloadCount.Remove(tr);
				}
			}
			// The action is only the file name. For example, a source ending in Setup.exe logs
			// action=Setup.exe.
			_incDownloadCount.Add("action", source.Name);
			_incDownloadCount.Add("goal", goal.ToString());
			if (eDownloadFile != null)
			{
				_incDownloadCount.Add("file", source.FullName);
				_incDownloadCount.Add("exception", string.Format("[{0}] \"{1}\"", eDownloadFile.GetType().Name, eDownloadFile.Message));
			}
			SendLog(_incDownloadCount);
		}

		/// <summary>
		/// Packs the message into an in-memory zip holding one AES-256 encrypted entry, log.txt,
		/// and sends its bytes to the service's Logging call. A failure of the service call is
		/// ignored, so logging never interrupts the caller.
		/// </summary>
		private void SendLog(Dictionary<string, string> message)
		{
			#region Pack through Zip in Stream
			using (ZipFile zip = new ZipFile())
			{
				zip.CompressionLevel = CompressionLevel.Level9;
				zip.CompressionMethod = CompressionMethod.Deflate;
				zip.Encryption = EncryptionAlgorithm.WinZipAes256;
				// Each pair of bytes is turned back into one UTF-16 character, so the password
				// text matches the string the bytes were encoded from.
				StringBuilder sbPwd = new StringBuilder(PFromClientToServer.Length / 2);
				for (int i = 0; i < PFromClientToServer.Length; i += 2)
				{
					sbPwd.Append(System.BitConverter.ToChar(PFromClientToServer, i));
				}
				zip.Password = sbPwd.ToString();
				zip.Strategy = CompressionStrategy.Default;
				zip.ZipErrorAction = ZipErrorAction.Throw;
				// The entry holds the dictionary as one key=value string encoded as UTF-8.
				zip.AddEntry("log.txt", Encoding.UTF8.GetBytes(KeyValueStringConverter.ConvertKeyValuesToString(message)));
				using (MemoryStream ms = new MemoryStream())
				{
					zip.Save(ms);
					try
					{
						this.UpdateWebServiceSoapClient.Logging(ms.ToArray());
					}

					catch
					{
						return;
					}
				}
			}
			#endregion
		}

		/// <remarks>
		/// org(English)
		/// Gets if a newer Update Manager exists on the server
		/// </remarks>
		public bool NewUpdateManagerExist { get; private set; }

		/// <remarks>
		/// org(English)
		/// Gets the update control from server
		/// </remarks>
		public UpdateCtrl UpdateCtrlFromServer
		{
			get
			{
				if (IsApplicationExited)
				{
					throw new Exception();
				}

				// Each catalog is created with a single owner record. The insert methods later
				// pick it up through SelectOwner().First().
				if (_updateCtrlFromServer == null)
				{
					_updateCtrlFromServer = new UpdateCtrl(this.TextTranslate);
					_updateCtrlFromServer.InsertOwner(null,
						"Lanverex", null, null, null,
						null, null, null, null, null,
						null, null, null, null, 1, null);
				}

				return _updateCtrlFromServer;
			}
		}

		/// <remarks>
		/// org(English)
		/// Gets the update control from client
		/// </remarks>
		public UpdateCtrl UpdateCtrlFromClient
		{
			get
			{
				if (IsApplicationExited)
				{
					throw new Exception();
				}

				if (_updateCtrlFromClient == null)
				{
					// Unlike the server catalog, this one is built without the translation store.
					_updateCtrlFromClient = new UpdateCtrl();
					_updateCtrlFromClient.InsertOwner(null,
						"Lanverex", null, null, null,
						null, null, null, null, null,
						null, null, null, null, 1, null);
				}

				return _updateCtrlFromClient;
			}
		}

		#region ApplicationContext Handler
		/// <summary>
		/// Throws when the application has already ended. Otherwise it does nothing with the event.
		/// </summary>
		public void ApplicationUnhandledException(object sender, EventArgs e)
		{
			if (IsApplicationExited)
			{
				throw new Exception();
			}
		}

		public event EventHandler OnApplicationExit;
		#endregion

		#region On application exiting
		/// <remarks>
		/// org(English)
		/// Gets if the application was closed
		/// </remarks>
		public bool IsApplicationExited { get; private set; }

		public int ReturnedApplicationValue { get; private set; }

		/// <summary>
		/// Ends the application with return value 0. See the overload for what is saved and
		/// cleared.
		/// </summary>
		public bool ApplicationEnding()
		{
			return ApplicationEnding(0);
		}

		/// <summary>
		/// Saves and then discards the translation store, the file-location data and the settings,
		/// marks the application as exited and raises OnApplicationExit. A second call throws, and
		/// so does any later access to the guarded getters.
		/// </summary>
		public bool ApplicationEnding(int programReturnValue)
		{
			if (IsApplicationExited)
			{
				throw new Exception();
			}
			ReturnedApplicationValue = programReturnValue;

			// Each store is saved only if it was created, so stores that were never used are not
			// created just to be saved.
			if (_textTranslate != null) { _textTranslate.Save(); }

			if (DirectoryHelper._fileLocation != null) { DirectoryHelper._fileLocation.Save(); }

			if (_appProperties != null) { _appProperties.Save(); }

			_textTranslate = null;
			// The file-location data lives in a static field of DirectoryHelper, so clearing it
			// here affects every user of DirectoryHelper in the process.
			DirectoryHelper._fileLocation = null;
			_appProperties = null;
			IsApplicationExited = true;

			if (OnApplicationExit != null)
			{
				OnApplicationExit(this, new EventArgs());
			}
			return true;
		}
		#endregion
		/// <summary>
		/// Wraps failures with a "Step" entry and context in Data. Catch blocks that see this type
		/// pass it on unchanged instead of wrapping it again.
		/// </summary>
		public class DetectedException : Exception
		{
			public DetectedException() : base()
			{
			}
			public DetectedException(string message) : base(message)
			{
			}
			public DetectedException(string message, Exception innerException) : base(message, innerException)
			{
			}
		}

		#region CloseUpdateManager event
		public delegate void ApplicationEndingCancelEventHandler(object sender, ApplicationEndingCancelEventArgs e);

		public delegate void CloseUpdateManagerEventHandler(object sender, CloseUpdateManagerEventArgs args);

		/// <summary>
		/// Adds the return value a handler wants the process to end with to the usual cancel flag.
		/// </summary>
		public class ApplicationEndingCancelEventArgs : CancelEventArgs
		{
			/// <remarks>
			/// org(English)
			/// Gets or sets a value for the return value at the end of process
			/// </remarks>
			public int ProgramReturnValue { get; set; }

			public ApplicationEndingCancelEventArgs() : base()
			{
			}
		}

		/// <remarks>
		/// org(English)
		/// The event to request a close program from sub-class
		/// </remarks>
		public event CloseUpdateManagerEventHandler CloseUpdateManager;

		/// <summary>
		/// Handlers set Close to tell EmitCloseUpdateManager whether the program may close.
		/// </summary>
		public class CloseUpdateManagerEventArgs : EventArgs
		{
			public bool Close { get; set; }

			public CloseUpdateManagerEventArgs() : base()
			{
			}
		}

		/// <remarks>
		/// org(English)
		/// Emit the event to request closing of program
		/// </remarks>
		/// <returns>True = yes close program, False = keep program opened</returns>
		public bool EmitCloseUpdateManager(CloseUpdateManagerEventArgs args)
		{
			// Copies the delegate first, so a handler removed during the call cannot cause a null
			// reference.
			CloseUpdateManagerEventHandler closeUpdateManagerEvent = this.CloseUpdateManager;
			if (closeUpdateManagerEvent != null)
			{
				closeUpdateManagerEvent(this, args);
				// With several handlers, the Close value left by the last one decides. With no
				// handler the answer is true.
				if (!args.Close)
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region GetText GetFile
		/// <summary>
		/// Looks up a translation entity on the server catalog and returns its text in the given
		/// culture, or null. Entries with a comment are fetched from the service as a zip, decoded
		/// and written back into the catalog, and any failure in that path returns null.
		/// </summary>
		public string GetText(string sTransEntityId, CultureInfo selectedLang)
		{
			XElement xTransEntity = this.UpdateCtrlFromServer.SelectTransentityFromId(sTransEntityId);
			if (xTransEntity == null) { return null; }
			XElement xText = this.UpdateCtrlFromServer.GetText(xTransEntity, selectedLang);
			if (xText != null)
			{
				if (this.UpdateCtrlFromServer.GetTranstextComment(xText) != null) // has comment ==> zip archive
				{
					try
					{
						string sDownloadedText = null;
						// The service is asked by the numeric entity reference stored in the text
						// entry, so a non-numeric reference throws and yields null.
						using (MemoryStream ms = new MemoryStream(this.UpdateWebServiceSoapClient.GetText(long.Parse(this.UpdateCtrlFromServer.GetTranstextRefEntity(xText)), selectedLang.Name)))
						{
							using (ZipFile zip = ZipFile.Read(ms, new ReadOptions() { Encoding = Encoding.UTF8 }))
							{
								using (MemoryStream mso = new MemoryStream())
								{
									zip["text.txt"].ExtractWithPassword(mso, "<server-to-client-password>");
									mso.Position = 0;
									// Sizes over int.MaxValue cannot fit in one array. They leave
									// the text null, and the method returns null.
									if (zip["text.txt"].UncompressedSize <= int.MaxValue)
									{
										byte[] byts = new byte[zip["text.txt"].UncompressedSize];
										mso.Read(byts, 0, (int)zip["text.txt"].UncompressedSize);
										// avoid ByteOrderMask that alter first character
										if (byts.Length > 3 && byts[0] == 0xEF && byts[1] == 0xBB && byts[2] == 0xBF)
										{
											sDownloadedText = Encoding.UTF8.GetString(byts, 3, byts.Length - 3);
										}
										else
										{
											sDownloadedText = Encoding.UTF8.GetString(byts);
										}
									}
								}
							}
						}
						if (sDownloadedText == null)
						{
							return null;
						}
						// The downloaded text is stored in the server catalog entry, so the same
						// catalog holds the full text afterwards.
						this.UpdateCtrlFromServer.UpdateTranstext(xText, 1, sDownloadedText, null, null);
						return sDownloadedText;
					}

					catch (Exception)
					{
						return null;
					}
				}
				// Entries without a comment already hold their text in the catalog, and it is
				// returned directly.
				return this.UpdateCtrlFromServer.GetTranstextText(xText);
			}
			return null;
		}

		/// <summary>
		/// Returns false when no handler matches the file's product type. Otherwise the handler's
		/// own download result is returned.
		/// </summary>
		public bool SaveFile(string fileId, string targetPath, bool overwrite, ProgressHandler progressHandler)
		{
			XElement xFile = this.UpdateCtrlFromServer.SelectFileFromId(fileId);
			AbstractProductTypeHandler pth = AbstractProductTypeHandler.GetProductTypeHandler(this.UpdateCtrlFromServer, xFile);
			return pth != null && pth.DownloadFile(this, this.UpdateCtrlFromServer, xFile, targetPath, overwrite, progressHandler);
		}
		#endregion

		#region Client side process
		/// <summary>
		/// Picks the product whose module name matches exactly and whose hex id list shares the
		/// most ids with moduleIds. Ties go to the product with the fewest ids in total. For
		/// example, for ids {0010, 0011}, a product "0010 0011" beats "0010 0011 0020". It returns
		/// null when no product shares an id.
		/// </summary>
		public static XElement GetXProduct(UpdateCtrl updateCtrl, string moduleName, ushort[] moduleIds)
		{
			List<XElement> xs = new List<XElement>();
			List<ushort[]> ids = new List<ushort[]>();
			List<ushort[]> orgId = new List<ushort[]>();
			foreach (XElement x in updateCtrl.SelectProduct())
			{
				Dictionary<string, string> productRefExt = SharedLibrary.Tool.KeyValueStringConverter.ConvertStringToKeyValue(updateCtrl.GetProductRefExt(x));
				string sModuleName;
				string sModuleId;
				if (productRefExt.TryGetValue(CategoryRefExtFwKey, out sModuleName) && sModuleName.Equals(moduleName, StringComparison.Ordinal)
					&& productRefExt.TryGetValue("moduleid", out sModuleId))
				{
					// Parses the space-separated four-digit hex list written by
					// ProcessFirmwareFileInfo. An invalid entry throws out of this method.
					ushort[] productIds = sModuleId.Split(' ').Select(s => ushort.Parse(s, System.Globalization.NumberStyles.HexNumber)).ToArray();
					// Intersect also removes duplicate ids, so a repeated id counts only once.
					ushort[] intersect = moduleIds.Intersect(productIds).ToArray();
					if (intersect.Length > 0)
					{
						xs.Add(x);
						ids.Add(intersect);
						orgId.Add(productIds);
					}
				}
			}
			if (xs.Count == 0)
			{
				return null;
			}
			else if (xs.Count > 1)
			{
				int i = ids[0].Length;
				// i starts at the first candidate's count, so a later candidate replaces it only
				// with more shared ids or, on a tie, with fewer ids in total.
				int v = 0;
				XElement retVal = xs[0];
				for (int j = 1; j < ids.Count; j++)
				{
					ushort[] sharedIds = ids[j];
					if (sharedIds.Length > i)
					{
						i = sharedIds.Length;
						v = j;
						retVal = xs[j];
					}
					else if (sharedIds.Length == i && orgId[j].Length < orgId[v].Length)
					{
						i = sharedIds.Length;
						v = j;
						retVal = xs[j];
					}
				}
				return retVal;
			}
			return xs[0];
		}

		#endregion

		#region Client side firmware directory
		/// <summary>
		/// Copy the FW folder from the installation if it does not exist
		/// </summary>
		public void CheckAndInitFirmwareDirectory()
		{
			try
			{
				// Copies the FW folder from the installation directory only when the target folder
				// is missing, so an existing folder is never overwritten. Any failure is swallowed
				// and the firmware parse simply finds fewer files.
				UriInfo u = DirectoryHelper.FirmwareDirectory;

				if (u != null)
				{
					using (UriInfo firmDir = new UriInfo(u))
					{
						if (!firmDir.Exists)
						{
							if (DirectoryHelper.Pg5InstallationDirectory != null)
							{
								using (UriInfo pg5FirmDir = DirectoryHelper.Pg5InstallationDirectory + @"FW\")
								{
									if (pg5FirmDir.Exists)
									{
										pg5FirmDir.CopyTo(firmDir);
									}
								}
							}
						}
					}
				}
			}
			catch
			{
			}
		}
		#endregion
	}
}
