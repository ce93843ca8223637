using System;
using System.Reflection;
using Cyvovo.Novapoint.Core.Licensing;
using log4net;

namespace Cyvovo.Novapoint
{
    /// <summary>
    /// The program's command line. Options are written -Name or /Name, and those with a value
    /// -Name=value or /Name:value; names are not case-sensitive. Any other argument names the
    /// binder to open.
    /// </summary>
    public class NovapointCommandLineInterpreter
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public NovapointCommandLineInterpreter(string[] args)
        {
            foreach (string arg in args ?? new string[0])
            {
                if (!ReadOption(arg))
                {
                    BinderFileName = arg;
                }
            }
        }

        /// <summary>Runs without the model server; several such copies may run at once.</summary>
        public bool NoServer { get; private set; }

        /// <summary>Runs without AutoCAD (stand-alone).</summary>
        public bool NoAutoCad { get; set; }

        public bool SmokeTest { get; private set; }

        /// <summary>The licence mode, a NovapointLicenseModeEnum name.</summary>
        public string License { get; private set; }

        public string Language { get; private set; }

        public string CurrentConfig { get; private set; }

        /// <summary>The settings-service environment to use.</summary>
        public string EnvironmentType { get; private set; } = "Production";

        public string BinderFileName { get; private set; }

        public NovapointLicenseModeEnum GetLicenseMode()
        {
            NovapointLicenseModeEnum mode;
            return Enum.TryParse(License, true, out mode) ? mode : NovapointLicenseModeEnum.undefined;
        }

        private bool ReadOption(string arg)
        {
            if (arg.Length < 2 || (arg[0] != '-' && arg[0] != '/'))
                return false;

            int separator = arg.IndexOfAny(new[] { ':', '=' });
            string name = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
            string value = separator < 0 ? null : arg.Substring(separator + 1);

            switch (name.ToLowerInvariant())
            {
                case "noserver": NoServer = true; return true;
                case "noautocad": NoAutoCad = true; return true;
                case "smoketest": SmokeTest = true; return true;
                case "license": License = value; return true;
                case "language": Language = value; return true;
                case "currentconfig": CurrentConfig = value; return true;
                case "environmenttype": EnvironmentType = value; return true;
            }
            // A path such as /home/user/a.npbinder also starts with '/'.
            if (arg[0] == '-')
                m_Log.Warn("Unknown command-line option " + arg);
            return arg[0] == '-';
        }
    }
}
