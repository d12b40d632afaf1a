// log4net reads its settings from the service's .config (the log4net section).
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
