using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

/// <summary>
/// The game inside the test process as a new process has it: a test that calls Run first runs
/// again in an assembly load context of its own, with fresh copies of the game, the stand-ins, the
/// host and the tests, so no static state of another test reaches it, and it leaves none behind.
/// </summary>
static class IsolatedGame
{
    /// <summary>Runs the test again in a fresh context; false when it already runs in one.</summary>
    public static bool Run(Action test)
    {
        if (AssemblyLoadContext.GetLoadContext(typeof(IsolatedGame).Assembly) != AssemblyLoadContext.Default)
        {
            return false;
        }
        var context = new Context();
        try
        {
            Type type = context.LoadFromAssemblyName(typeof(IsolatedGame).Assembly.GetName()).GetType(test.Method.DeclaringType.FullName);
            object instance = test.Method.IsStatic ? null : Activator.CreateInstance(type);
            try
            {
                type.GetMethod(test.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes).Invoke(instance, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                (instance as IDisposable)?.Dispose();
            }
        }
        finally
        {
            context.Unload();
        }
        return true;
    }

    /// <summary>Starts the game as the host does, from the given PlayerPrefs file's text.</summary>
    public static void Start(string save)
    {
        string path = Path.Combine(Path.GetTempPath(), "isolated-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(path, save);
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", path);
        Program.Start();
    }

    private sealed class Context : AssemblyLoadContext
    {
        public Context() : base(true)
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            bool own = name.Name == "Stubs" || name.Name == "Game" || name.Name == "Host" || name.Name == typeof(IsolatedGame).Assembly.GetName().Name;
            return own ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }
    }
}
