/*
 * Parses the command-line switches, then takes one of three paths. It registers or unregisters
 * this executable as a Windows service, hands control to the service host when there is no
 * interactive session, or runs the application in a console until 'q' is pressed. The installer
 * class below supplies the service account, name and automatic start type that InstallHelper picks
 * up through the RunInstaller attribute. Help or an unknown switch exits the process before any
 * action is taken.
 * The Application class, which both the console and the service run, starts the connector's
 * parts in the order they depend on each other and stops them in reverse.
 */
using NLog;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.IO;
using System.Reflection;
using System.Configuration.Install;
using TorroVo.WindowsService;

namespace TorroVo
{
	class Program
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();

		static void Main(string[] args)
		{
			bool install = false;
			bool uninstall = false;

			// All arguments are scanned before acting, so "-i -u" sets both flags and the install
			// branch wins; -h or an unknown switch exits at once, even after valid switches.
			foreach (string arg in args)
			{
				switch (arg)
				{
					case "-i":
					case "--install":
						install = true;
						break;
					case "-u":
					case "--uninstall":
						uninstall = true;
						break;
					case "-h":
					case "--help":
						PrintUsageAndExit(0);
						break;
					default:
						Console.WriteLine("\r\nError: Invalid argument '{0}'\r\n", arg);
						PrintUsageAndExit(-2);
						break;
				}
			}

			
			if (install)
			{
				try
				{
					// InstallHelper runs the installers marked with RunInstaller in this assembly.
					// A failure is logged and ends the process with a failure exit code.
					ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
				}
				catch (Exception ex)
				{
					log.Warn(ex, "Service install fail");
					Environment.ExitCode = 1;
				}
			}
			else if (uninstall)
			{
				try
				{
					ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
				}
				catch (Exception ex)
				{
					log.Warn(ex, "Service uninstall fail");
					Environment.ExitCode = 1;
				}
			}
			else
			{
				// Not interactive means the service control manager started the process;
				// ServiceBase.Run blocks until the service stops. Mono is never interactive, and
				// mono-service runs this assembly outside the default application domain.
				if (!Environment.UserInteractive && (Type.GetType("Mono.Runtime") == null || !AppDomain.CurrentDomain.IsDefaultAppDomain()))
				{
					ServiceBase.Run(new ServiceBase[] { new TorroVoService() });
				}
				else
				{
					// running as console
					Console.WriteLine("Running as console application. Press 'q' to stop");

					Application app = new Application();
					// Here args is always empty, because every accepted argument sets a flag and
					// every other argument exits the process.
					app.Start(args);

					char ch;
					do
					{
						Console.WriteLine("Press 'q' to stop application");
						ch = Console.ReadKey(false).KeyChar;
					} while (ch != 'q' && ch != 'Q');

					app.Stop();

					Console.WriteLine("Application is stopped. Press any key to exit...");
					Console.ReadKey();
				}
			}
		}

		static void PrintUsageAndExit(int exitCode)
		{
			string executable = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
			Console.WriteLine("\r\nUsage: {0} [-i|--install] [-u|--uninstall]", executable);
			Console.WriteLine("\nArguments:");
			Console.WriteLine("-i|--install\t\t: Install as Windows service.");
			Console.WriteLine("-u|--uninstall\t\t: Uninstall as Windows service.");
			Console.WriteLine("-h|--help\t\t: This help.");
			Console.WriteLine("\r\nRuns as console application if no argument is specified.\r\n");
			// Exit ends the process, so the break after each call in Main is never reached.
			Environment.Exit(exitCode);
		}
	}

	/// <summary>
	/// Starts the connector's parts in the order they depend on each other and stops them in reverse.
	/// </summary>
	public class Application
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();

		private RestServer.Mapping _mapping;
		private RestServer.RestServer _restServer;

		internal License.LicenseManager LicenseManager { get; private set; }
		internal Users.LyncUsersFileMonitor LyncUsersFileMonitor { get; private set; }
		internal ProxyPlatform.ProxyPlatform ProxyPlatform { get; private set; }
		internal LyncPlatform.LyncPlatform LyncPlatform { get; private set; }

		public void Start(string[] args)
		{
			try
			{
				log.Info("Starting application");
				Util.NlogUtils.InitSyslogTarget();

				LicenseManager = new License.LicenseManager();
				LicenseManager.Start();

				LyncUsersFileMonitor = new Users.LyncUsersFileMonitor(Config.AppConfig.Instance.SystemConfig.usersFileName);
				LicenseManager.LicenseChanged += LyncUsersFileMonitor.LicenseManagerLicenseChanged;

				// Each platform reads the other through this object when it starts.
				ProxyPlatform = new ProxyPlatform.ProxyPlatform(this);
				LyncPlatform = new LyncPlatform.LyncPlatform(this);

				_mapping = new RestServer.Mapping();
				_mapping.StartAsync().GetAwaiter().GetResult();

				log.Info("Starting proxy platform");
				ProxyPlatform.StartAsync().GetAwaiter().GetResult();
				log.Info("Starting Lync platform");
				LyncPlatform.StartAsync().GetAwaiter().GetResult();

				// Adds every user in the file through the events LyncPlatform has subscribed.
				log.Info("Starting users file monitor");
				LyncUsersFileMonitor.Start();

				_restServer = new RestServer.RestServer(this);
				_restServer.StartAsync().GetAwaiter().GetResult();
				log.Info("Application started");
			}
			catch (Exception ex)
			{
				log.Fatal(ex, "Application start failed");
				throw;
			}
		}

		public void Stop()
		{
			log.Info("Stopping application");
			StopStep("REST server", () => _restServer?.StopAsync().GetAwaiter().GetResult());
			StopStep("users file monitor", () => LyncUsersFileMonitor?.Stop());
			StopStep("Lync platform", () => LyncPlatform?.StopAsync().GetAwaiter().GetResult());
			StopStep("proxy platform", () => ProxyPlatform?.StopAsync().GetAwaiter().GetResult());
			StopStep("mapping", () => _mapping?.StopAsync().GetAwaiter().GetResult());
			StopStep("license manager", () => LicenseManager?.Stop());
			log.Info("Application stopped");
		}

		private static void StopStep(string name, Action stop)
		{
			try
			{
				log.Info("Stopping " + name);
				stop();
			}
			catch (Exception ex)
			{
				log.Warn(ex, "Failed to stop " + name);
			}
		}
	}

	#region Windows Service Installer --------------------------

	[RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components;

		private ServiceProcessInstaller serviceProcessInstaller1;
		private ServiceInstaller serviceInstaller1;

		public ProjectInstaller()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
			// 
			// serviceProcessInstaller1
			// 
			this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.serviceProcessInstaller1.Password = null;
			this.serviceProcessInstaller1.Username = null;
			// 
			// serviceInstaller1
			// 
			this.serviceInstaller1.Description = "Dorbevio TorroVo";
			this.serviceInstaller1.DisplayName = "Dorbevio TorroVo";
			this.serviceInstaller1.ServiceName = "TorroVo";
			this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
		}
		#endregion
	}

	#endregion
}
