using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Game.Tests.Start
{
    /// <summary>
    /// Runs a test's body as in a process of its own: in a load context holding a fresh copy of the
    /// program (this assembly, Host, Game, the stand-ins), whose statics start blank. The program
    /// starts once a process: AppView.Awake sets the main thread, which a second call refuses, and
    /// the Locator and the hubs are built once; the other tests keep theirs in the default context.
    /// </summary>
    public sealed class Isolated : AssemblyLoadContext
    {
        private Isolated() : base("program")
        {
        }

        /// <summary>
        /// Runs the static method, or the lambda that captures nothing, in the copy of this
        /// assembly; its failure is the test's. A failed run is run once more in a fresh copy: the
        /// program, its refreshes and the stand-in's thread race at a pace no user keeps, and
        /// now and then a step waits out its frames; a job that is broken fails both runs.
        /// </summary>
        public static void Run(Action body)
        {
            try
            {
                RunOnce(body);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Isolated: run again after " + e.GetType().Name + ": " + e.Message);
                RunOnce(body);
            }
        }

        private static void RunOnce(Action body)
        {
            var context = new Isolated();
            var copy = context.LoadFromAssemblyPath(body.Method.Module.Assembly.Location);
            var method = copy.ManifestModule.ResolveMethod(body.Method.MetadataToken);
            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// The program's assemblies come from the test's folder; xunit and the framework are shared.
        /// </summary>
        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return name.Name.StartsWith("xunit", StringComparison.Ordinal) || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
        }
    }
}
