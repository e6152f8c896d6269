using log4net;
using System;
using System.IO;
using System.Reflection;
using Utilities;

namespace Avantage
{

	public class Config
	{
        public const string CONFIG_FILE_NAME = "avantage.config";
		
		/// <summary>
		/// Set by ReadFromXMLFile to the directory the file was read from, replacing anything the
		/// XML may have supplied.
		/// </summary>
		[NonSerialized]
		private string _configPath;

		private static readonly ILog LOG = LogManager.GetLogger(typeof(Config));
		
		public Config()
		{
			SERVER_HOSTNAME = "127.0.0.1";
			SERVER_PORT = 2131;
		}

        public string configPath
        {
            get
            {
                return _configPath;
            }
            set
            {
                _configPath = value;
            }
        }

        public string SERVER_HOSTNAME
        {
            get;
            set;
        }

        public int SERVER_PORT
        {
            get;
            set;
        }

        public string NO_CIE
        {
            get;
            set;
        }

        public string USERNAME
        {
            get;
            set;
        }

        public string PASSWORD
        {
            get;
            set;
        }

        public bool DEBUG
        {
            get;
            set;
        }

        public string PROGRESSION_URL
        {
            get;
            set;
        }

        public string PROGRESSION_CIE
        {
            get;
            set;
        }

        public string PROGRESSION_USER
        {
            get;
            set;
        }

        public string PROGRESSION_PWD
        {
            get;
            set;
        }

        public string PROGRESSION_PASSKEY
        {
            get;
            set;
        }

		/// <summary>
		/// Calls this() first, so hostname and port keep their defaults.
		/// </summary>
		public Config(string noCie, string username, string password) : this()
		{
			NO_CIE = noCie;
			USERNAME = username;
			PASSWORD = password;
		}

        /// <summary>
        /// A missing, empty, unreadable or unparsable file gives new Config(), which has the
        /// defaults and a null configPath.
        /// </summary>
        public static Config ReadFromXMLFile(string path)
        {
            Config result = null;
            if (path == null)
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Uses a backslash separator, so a null path resolves to avantage.config beside the
            // executing assembly.
            string configFilePath = path + "\\" + CONFIG_FILE_NAME;
            try
            {
                string xmlContent = FileUtils.ReadFile(configFilePath);
                if (!string.IsNullOrEmpty(xmlContent))
                {
                    result = XmlUtils.LoadFromXMLString<Config>(xmlContent);
                    if (result != null)
                        result._configPath = path;
                }
            }
            catch (Exception exc)
            {
                // The exception is swallowed here, and the caller always receives an object.
                LOG.Error("Error reading AccountingServiceConfig : " + configFilePath, exc);
            }
            if (result == null)
            {
                result = new Config();
            }
            return result;
        }
	}
}
