// Stands in for Civil 3D: Civil3D.exe SUBASSEMBLY_DLL CLASS METHOD... loads the DLL,
// creates CLASS and calls each METHOD named, in order, with no arguments.
using System;
using System.Reflection;

namespace Civil3D
{
    static class Program
    {
        static void Main(string[] args)
        {
            Type subassemblyType = Assembly.LoadFrom(args[0]).GetType(args[1], true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            for (int i = 2; i < args.Length; i++)
                subassemblyType.GetMethod(args[i]).Invoke(subassembly, null);
        }
    }
}
