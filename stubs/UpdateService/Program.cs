// Stand-in for the update web service (stubs/UpdateService), the command line:
//   mono UpdateService.exe <port> <site> [--point-client]
//   mono UpdateService.exe --signing-subject
// serves <site> (made by prepare.sh) at http://localhost:<port>/UpdateWebService.asmx until it
// is stopped (Ctrl+C, kill). --point-client first writes that address into the program's
// FileLocation database (row UpdateWebServiceSoap/Main), where the program looks for the service.
// --signing-subject prints the publisher name prepare.sh gives the stand-in's signing certificate:
// the first of the program's RequiredFileSigningSubjects.
using System;
using System.Threading;
using UpdateManagerCtrl;
using UpdateManagerCtrl.ProductTypeHandlers;

namespace UpdateService
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 1 && args[0] == "--signing-subject")
			{
				Console.WriteLine(AbstractProductTypeHandler.RequiredFileSigningSubjects[0]);
				return 0;
			}
			int port;
			if (args.Length < 2 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: UpdateService.exe <port> <site> [--point-client]");
				return 1;
			}
			var soapUri = new Uri(string.Format("http://localhost:{0}/UpdateWebService.asmx", port));
			if (Array.IndexOf(args, "--point-client") >= 0)
			{
				var fileLocation = new FileLocation(DirectoryHelper.DatabaseLocationBase, DirectoryHelper.DatabaseLocationUri);
				var xUri = fileLocation.SelectLocationFromNamespaceLocalname(MainCtrl.UpdateWebServiceSoapNamespace, MainCtrl.UpdateWebServiceSoapLocalName);
				if (xUri == null)
					fileLocation.InsertLocation(MainCtrl.UpdateWebServiceSoapNamespace, MainCtrl.UpdateWebServiceSoapLocalName, MainCtrl.UpdateWebServiceSoapBase, soapUri);
				else
					fileLocation.UpdateLocation(xUri, MainCtrl.UpdateWebServiceSoapBase, soapUri);
				fileLocation.Save();
				Console.WriteLine("Program pointed at {0} ({1})", soapUri, fileLocation.UriLocation.FullName);
			}
			using (new Service(port, args[1]))
			{
				Console.WriteLine("Update service stand-in at {0}", soapUri);
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
