using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

// Each test runs in a fresh load of the engine stand-in, the game and these tests, so the statics
// of one run (Game, Fx, Ayarlar, Host ...) never reach the next. The lambda must capture nothing.
public static class Kutu
{
    class Baglam : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName n)
        {
            string yol = Path.Combine(AppContext.BaseDirectory, n.Name + ".dll");
            return n.Name is "UnityEngine" or "Program" or "Tests" ? LoadFromAssemblyPath(yol) : null;
        }
    }

    public static void Calistir(Action govde)
    {
        var asm = new Baglam().LoadFromAssemblyName(typeof(Kutu).Assembly.GetName());
        var m = (MethodInfo)asm.ManifestModule.ResolveMethod(govde.Method.MetadataToken);
        object hedef = m.IsStatic ? null : Activator.CreateInstance(m.DeclaringType, true);
        try { m.Invoke(hedef, null); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); }
    }
}
