// The service's log settings, in the file the setup writes beside the service (log4hn.xml).
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4hn.xml")]
