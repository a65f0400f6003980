/*
 * Parses command-line arguments of the form name or name=value into the two settings the update
 * manager reads. Names are compared in lower case, only /background and /installdir are
 * recognised, and any other argument is ignored. Pg5Directory prefers the value given on the
 * command line and otherwise falls back to DirectoryHelper.
 */
using System;
using System.Collections.Generic;
using SharedLibrary.IO;
using UpdateManagerCtrl;

namespace UpdateManagerView_Forms
{
    public class UpdateManagerArguments
    {
        private String pg5Directory;

        public bool RunInBackground { get; private set; }
        public String Pg5Directory
        {
            get
            {
                // Lookup order: the explicit /installdir value, then the directory DirectoryHelper
                // already holds, then DirectoryHelper.Pg5InstallationDirectory, else null.
                if (!String.IsNullOrEmpty(pg5Directory))
                {
                    return pg5Directory;
                }

                if( DirectoryHelper.Pg5InstallationDirectoryIsDefine) 
                {
                    return DirectoryHelper._pg5InstallationDirectory.FullName;
                }

                var directory = DirectoryHelper.Pg5InstallationDirectory;
                if (directory != null) return directory.FullName;

                return null;
            }
            private set
            {
                pg5Directory = value;
            }
        }

        public UpdateManagerArguments( IEnumerable<string> arguments)
        {
            foreach( var arg in arguments)
            {
                var splits = arg.Split('=');
                // An argument with more than one '=' splits into three or more pieces and is
                // dropped, e.g. "/installdir=a=b"; "/installdir=" gives an empty value and is
                // dropped too.
                switch (splits.Length)
                {
                    case 1:
                        if (!String.IsNullOrEmpty(splits[0])) HandleArgument(splits[0]);
                        break;
                    case 2:
                        if (!String.IsNullOrEmpty(splits[0]) && !String.IsNullOrEmpty(splits[1]))
                            HandleArgument(splits[0], splits[1]);
                        break;
                }
            }
        }

        private void HandleArgument( String argumentName)
        {
            // Lowering makes "/BACKGROUND" and "/Background" match as well.
            var stdParamName = argumentName.ToLower();

            switch (stdParamName)
            {
                case "/background":
                    RunInBackground = true;
                    break;
            }
        }

        private void HandleArgument(String argumentName, String parameter)
        {
            var stdParamName = argumentName.ToLower();

            switch (stdParamName)
            {
                case "/installdir":
                    Pg5Directory = parameter;
                    break;
            }
        }
    }
}
