// Stand-in for IIS's management library (Microsoft.Web.Administration), which NuGet does not
// serve here: only the members that MaPSetup's WkInstalace calls. It reads IIS's own file
// %windir%\system32\inetsrv\config\applicationHost.config (system.applicationHost: the pools in
// applicationPools/add, the sites in sites/site/application/virtualDirectory) and keeps a pool's
// state in its add element (attribute state), so that Stop and Start are seen by the next reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown
    }

    public class ServerManager
    {
        private readonly string _configPath;
        private readonly XmlDocument _config = new XmlDocument();

        public ServerManager()
        {
            string windir = Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows";
            _configPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(windir, "system32"), "inetsrv"), "config"), "applicationHost.config");
            _config.Load(_configPath);

            Sites = new List<Site>();
            foreach (XmlElement site in _config.SelectNodes("/configuration/system.applicationHost/sites/site"))
            {
                Sites.Add(new Site(site));
            }

            ApplicationPools = new List<ApplicationPool>();
            foreach (XmlElement pool in _config.SelectNodes("/configuration/system.applicationHost/applicationPools/add"))
            {
                ApplicationPools.Add(new ApplicationPool(this, pool));
            }
        }

        public List<Site> Sites { get; private set; }

        public List<ApplicationPool> ApplicationPools { get; private set; }

        internal void Save()
        {
            _config.Save(_configPath);
        }
    }

    public class Site
    {
        internal Site(XmlElement site)
        {
            Applications = new List<Application>();
            foreach (XmlElement application in site.SelectNodes("application"))
            {
                Applications.Add(new Application(application));
            }
        }

        public List<Application> Applications { get; private set; }
    }

    public class Application
    {
        internal Application(XmlElement application)
        {
            ApplicationPoolName = application.GetAttribute("applicationPool");
            VirtualDirectories = new List<VirtualDirectory>();
            foreach (XmlElement directory in application.SelectNodes("virtualDirectory"))
            {
                VirtualDirectories.Add(new VirtualDirectory { PhysicalPath = directory.GetAttribute("physicalPath") });
            }
        }

        public string ApplicationPoolName { get; set; }

        public List<VirtualDirectory> VirtualDirectories { get; private set; }
    }

    public class VirtualDirectory
    {
        public string PhysicalPath { get; set; }
    }

    public class ApplicationPool
    {
        private readonly ServerManager _manager;
        private readonly XmlElement _pool;

        internal ApplicationPool(ServerManager manager, XmlElement pool)
        {
            _manager = manager;
            _pool = pool;
        }

        public string Name
        {
            get { return _pool.GetAttribute("name"); }
        }

        /// <summary>
        /// IIS starts a pool automatically unless autoStart is "false".
        /// </summary>
        public bool AutoStart
        {
            get { return !string.Equals(_pool.GetAttribute("autoStart"), "false", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// A pool without a kept state is running, as IIS's pools are after a start.
        /// </summary>
        public ObjectState State
        {
            get
            {
                ObjectState state;
                return Enum.TryParse(_pool.GetAttribute("state"), out state) ? state : ObjectState.Started;
            }
        }

        public ObjectState Start()
        {
            return SetState(ObjectState.Started);
        }

        public ObjectState Stop()
        {
            return SetState(ObjectState.Stopped);
        }

        private ObjectState SetState(ObjectState state)
        {
            _pool.SetAttribute("state", state.ToString());
            _manager.Save();
            return state;
        }
    }
}
