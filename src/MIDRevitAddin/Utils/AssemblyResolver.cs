using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MIDRevitAddin.Utils
{
    /// <summary>
    ///     Binding redirects for an add-in (Revit reads no .config of ours): when an assembly of the given name
    ///     cannot be resolved, the one already loaded, or the one shipped beside the add-in, is used instead.
    /// </summary>
    public static class AssemblyResolver
    {
        public static void RedirectAssembly(string shortName, Version targetVersion, string publicKeyToken)
        {
            ResolveEventHandler handler = null;
            handler = (sender, args) =>
            {
                var requestedAssembly = new AssemblyName(args.Name);
                // Names are compared ignoring case. Any other assembly gets null so other
                // resolvers can still answer.
                if (!string.Equals(requestedAssembly.Name, shortName, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                // An assembly already loaded under this short name is returned whatever its
                // version, so a second copy is never loaded.
                var loaded = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(assembly => string.Equals(assembly.GetName().Name, shortName, StringComparison.OrdinalIgnoreCase));
                if (loaded != null)
                {
                    return loaded;
                }

                var besideAddin = Path.Combine(Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location) ?? string.Empty, shortName + ".dll");
                if (File.Exists(besideAddin))
                {
                    return Assembly.LoadFrom(besideAddin);
                }

                // Assembly.Load raises AssemblyResolve again when the name still cannot be bound.
                // The handler is unhooked so that it does not re-enter itself, and the finally
                // re-hooks it for later requests.
                AppDomain.CurrentDomain.AssemblyResolve -= handler;
                requestedAssembly.Version = targetVersion;
                // Parsing a throwaway name with "PublicKeyToken=" turns the hex token text into
                // the byte array SetPublicKeyToken needs.
                requestedAssembly.SetPublicKeyToken(new AssemblyName("x, PublicKeyToken=" + publicKeyToken).GetPublicKeyToken());
                requestedAssembly.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;
                try
                {
                    return Assembly.Load(requestedAssembly);
                }
                finally
                {
                    AppDomain.CurrentDomain.AssemblyResolve += handler;
                }
            };

            AppDomain.CurrentDomain.AssemblyResolve += handler;
        }
    }
}
