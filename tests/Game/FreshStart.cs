using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Tests.Game
{
    /// <summary>
    /// A start of the program as a new process makes it, for the tests that boot the game anew: the game's, the
    /// stand-ins' and these tests' assemblies are loaded once more, so every static starts as at a first start, and
    /// the named static method of this assembly runs in that copy. Pass only strings, numbers and bools.
    /// </summary>
    public static class FreshStart
    {
        static readonly string[] Own = { "Assembly-CSharp", "Stubs", "Server", "Tests" };

        sealed class Process : AssemblyLoadContext
        {
            public Process() : base("fresh start") { }

            protected override Assembly Load(AssemblyName name) => Array.IndexOf(Own, name.Name) < 0
                ? null
                : LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        }

        public static object Run<T>(string method, params object[] args)
        {
            var type = new Process().LoadFromAssemblyName(typeof(T).Assembly.GetName()).GetType(typeof(T).FullName, true);
            try { return type.GetMethod(method).Invoke(null, args); }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
