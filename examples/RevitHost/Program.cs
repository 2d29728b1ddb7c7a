// Revit's part of the add-in's start, on the Revit stand-in, and no more (see README):
//   dotnet run --project examples/RevitHost -- [--document file.rfa|.rvt] [--click ButtonName]
// Reads the manifest MIDRevitAddin.addin beside this program, loads each application it names (assembly path + full
// class name), calls OnStartup, raises ApplicationInitialized, opens the document (or a new project) and makes it
// active, clicks the named ribbon button (creates its IExternalCommand and calls Execute), runs idle turns until
// nothing is queued, calls OnShutdown. Where the add-in needs WPF/WinForms (not here off Windows), it reports which
// application stopped where, and goes on. Exit code 0 unless something else failed.
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

internal static class Program
{
	private static readonly List<(string Name, string ClassName, Assembly Assembly, IExternalApplication Application)> addins = new();
	private static int stoppedForWpf, failed;

	// Revit runs add-ins on its main (STA) thread; WPF needs it on Windows (elsewhere the attribute does nothing).
	[STAThread]
	private static int Main(string[] args)
	{
		string documentPath = null, click = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--document" && i + 1 < args.Length) documentPath = args[++i];
			else if (args[i] == "--click" && i + 1 < args.Length) click = args[++i];
			else
			{
				Console.Error.WriteLine("usage: RevitHost [--document file.rfa|.rvt] [--click ButtonName]");
				return 2;
			}
		}

		var revit = new RevitApplication();
		var uiApplication = new UIApplication(revit);
		var controlled = new UIControlledApplication(uiApplication);
		StandInHost.UIApplication = uiApplication;
		var started = new List<(string Name, IExternalApplication Application)>();

		// 1. The manifest: each <AddIn Type="Application">, its assembly relative to the manifest.
		string manifest = Path.Combine(AppContext.BaseDirectory, "MIDRevitAddin.addin");
		Console.WriteLine($"Manifest {manifest}");
		foreach (var addin in XDocument.Load(manifest).Root.Elements("AddIn").Where(a => (string)a.Attribute("Type") == "Application"))
		{
			string name = (string)addin.Element("Name"), className = (string)addin.Element("FullClassName");
			string assemblyPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(manifest), (string)addin.Element("Assembly")));
			try
			{
				var assembly = Assembly.LoadFrom(assemblyPath);
				var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(className, throwOnError: true));
				addins.Add((name, className, assembly, application));
				Console.WriteLine($"  loaded {name}: {className} from {Path.GetFileName(assemblyPath)}");
			}
			catch (Exception ex)
			{
				Report($"{name} ({className}) could not be created", ex);
			}
		}

		// 2. OnStartup of each application.
		foreach (var addin in addins)
		{
			try
			{
				var result = addin.Application.OnStartup(controlled);
				Console.WriteLine($"{addin.Name}: OnStartup {result}");
				if (result == Result.Succeeded) started.Add((addin.Name, addin.Application));
			}
			catch (Exception ex)
			{
				Report($"{addin.Name} ({addin.ClassName}) stopped in OnStartup", ex);
			}
		}

		// 3. Revit is up.
		Raise("ApplicationInitialized", () => revit.RaiseApplicationInitialized());

		// 4. The document, made active.
		Document document;
		if (documentPath == null)
		{
			document = revit.NewProjectDocument(null);
			Console.WriteLine($"New project {document.Title}");
		}
		else if (!File.Exists(documentPath))
		{
			Console.Error.WriteLine($"No file {documentPath}");
			return 2;
		}
		else if (Path.GetExtension(documentPath).Equals(".rfa", StringComparison.OrdinalIgnoreCase))
		{
			document = revit.OpenDocumentFile(Path.GetFullPath(documentPath));
			Console.WriteLine($"Opened family {document.Title}");
		}
		else
		{
			// The stand-in keeps projects in memory only: an empty project under that file's name.
			document = revit.NewProjectDocument(null);
			document.Title = Path.GetFileName(documentPath);
			document.PathName = Path.GetFullPath(documentPath);
			Console.WriteLine($"Opened project {document.Title} (the Revit stand-in reads no project files: it is empty)");
		}
		uiApplication.ActiveUIDocument = new UIDocument(document);
		if (documentPath != null) Raise("DocumentOpened", () => revit.RaiseDocumentOpened(document));
		if (document.ActiveView != null) Raise("ViewActivated", () => uiApplication.ActivateView(document.ActiveView));

		// 5. The ribbon button: the push button the add-in put on the ribbon, its command created by class name.
		if (click != null)
		{
			var buttons = Autodesk.Windows.ComponentManager.Ribbon.Tabs
				.SelectMany(tab => controlled.GetRibbonPanels(tab.Id))
				.SelectMany(panel => panel.GetItems().OfType<PushButton>()).ToList();
			var button = buttons.FirstOrDefault(b => b.Name == click || b.ItemText == click);
			if (button == null)
			{
				Console.WriteLine(buttons.Count == 0
					? $"Click {click}: the ribbon has no add-in buttons (it is built in OnStartup, which stopped above)"
					: $"Click {click}: no such button; the ribbon has {string.Join(", ", buttons.Select(b => b.Name))}");
			}
			else
			{
				Raise($"click {button.Name} ({button.ClassName})", () =>
				{
					var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, throwOnError: true));
					string message = string.Empty;
					var result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
					Console.WriteLine($"Click {button.Name}: {result} {message}".TrimEnd());
				});
			}
		}

		// 6. Idle time: the raised external events, then Idling, until nothing is queued.
		int turns = 0, events = 0;
		do
		{
			Raise("idle turn", () => events += StandInHost.RunIdleTurn());
			turns++;
		} while (StandInHost.QueuedCount > 0 && turns < 1000);
		Console.WriteLine($"Idle: {turns} turn(s), {events} external event(s) run");

		// 7. Shut down what started.
		foreach (var addin in Enumerable.Reverse(started))
		{
			try
			{
				Console.WriteLine($"{addin.Name}: OnShutdown {addin.Application.OnShutdown(controlled)}");
			}
			catch (Exception ex)
			{
				Report($"{addin.Name} stopped in OnShutdown", ex);
			}
		}

		Console.WriteLine(failed > 0
			? $"Done: {failed} failure(s)"
			: stoppedForWpf > 0
				? $"Done: Revit's part ran; {stoppedForWpf} step(s) stopped at the first WPF/WinForms call (they run to the end on Windows)"
				: "Done");
		return failed > 0 ? 1 : 0;
	}

	private static void Raise(string step, Action action)
	{
		try
		{
			action();
		}
		catch (Exception ex)
		{
			var application = AddinOf(ex);
			Report(application == null ? $"{step} failed" : $"{application} stopped in {step}", ex);
		}
	}

	// The application whose code the exception came through (the outermost add-in frame).
	private static string AddinOf(Exception ex)
	{
		var assemblies = new StackTrace(Unwrap(ex), false).GetFrames().Select(f => f.GetMethod()?.DeclaringType?.Assembly).Reverse();
		return assemblies.Select(a => addins.FirstOrDefault(addin => addin.Assembly == a).Name).FirstOrDefault(n => n != null);
	}

	private static void Report(string what, Exception ex)
	{
		ex = Unwrap(ex);
		string missing = ex is FileNotFoundException notFound && notFound.FileName != null ? new AssemblyName(notFound.FileName).Name : null;
		bool desktop = missing != null && (missing is "WindowsBase" or "System.Xaml" or "System.Drawing.Common" or "WindowsFormsIntegration"
			|| missing.StartsWith("Presentation") || missing.StartsWith("System.Windows.") || missing.StartsWith("UIAutomation"));
		Console.WriteLine(what + ":");
		var frames = new StackTrace(ex, true).GetFrames().Where(f => IsAddinCode(f.GetMethod())).Take(4);
		foreach (var frame in frames)
		{
			string file = frame.GetFileName() == null ? string.Empty : $" ({Path.GetFileName(frame.GetFileName())}:{frame.GetFileLineNumber()})";
			Console.WriteLine($"    at {frame.GetMethod().DeclaringType?.FullName}.{frame.GetMethod().Name}{file}");
		}
		if (desktop)
		{
			stoppedForWpf++;
			Console.WriteLine($"    needs WPF ({missing} is not here): runs to the end on Windows");
		}
		else
		{
			failed++;
			Console.WriteLine($"    {ex.GetType().Name}: {ex.Message}");
		}
	}

	private static Exception Unwrap(Exception ex)
	{
		while (ex is TargetInvocationException or TypeInitializationException or AggregateException && ex.InnerException != null)
			ex = ex.InnerException;
		return ex;
	}

	// The add-in's own code: not .NET, not the host, not Revit (the stand-in).
	private static bool IsAddinCode(MethodBase method)
	{
		string assembly = method?.DeclaringType?.Assembly.GetName().Name;
		return assembly != null && !(assembly.StartsWith("System") || assembly.StartsWith("Microsoft") || assembly is "RevitHost" or "RevitAPI" or "Newtonsoft.Json");
	}
}
