// Stand-in for WPF's MessageBox (System.Windows.MessageBox of PresentationFramework) in the tests of 009's GetData under Mono.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace FrontEnd.Tests.ZaldeVel
{
    /// <summary>
    /// Mono has no WPF. GetData's catch blocks call System.Windows.MessageBox.Show(string), so the
    /// JIT needs PresentationFramework to compile those methods at all. When ZaldeVel asks for it,
    /// this hands Mono an assembly holding only that method, which records the message.
    /// </summary>
    public static class MessageBoxStandIn
    {
        public static readonly List<string> Shown = new List<string>();

        private static Assembly fake;

        static MessageBoxStandIn()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, a) =>
            {
                if (!a.Name.StartsWith("PresentationFramework,") || (a.RequestingAssembly != null && a.RequestingAssembly.GetName().Name != "ZaldeVel"))
                    return null;
                if (fake != null)
                    return fake;
                AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                ModuleBuilder mb = ab.DefineDynamicModule("PresentationFramework");
                Type result = mb.DefineEnum("System.Windows.MessageBoxResult", TypeAttributes.Public, typeof(int)).CreateType();
                TypeBuilder tb = mb.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                ILGenerator il = tb.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, result, new[] { typeof(string) }).GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, typeof(MessageBoxStandIn).GetMethod("Record"));
                il.Emit(OpCodes.Ldc_I4_0);
                il.Emit(OpCodes.Ret);
                tb.CreateType();
                return fake = ab;
            };
        }

        public static void Record(string text)
        {
            Shown.Add(text);
        }
    }
}
