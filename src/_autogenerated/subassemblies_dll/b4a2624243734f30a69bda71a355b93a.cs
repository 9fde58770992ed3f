/*
 * Wraps a generated proxy assembly that sits next to this assembly. The static constructor first
 * makes sure the proxy DLL exists and is not older than a template file in the host application's
 * folder, rebuilding it from that template when needed. It then loads the proxy, caches four
 * methods and one instance by reflection, and the four public methods forward each call to that
 * shared instance. All state is static, so every instance of this class shares one proxy, and the
 * static constructor always runs before any forwarding method.
 */
using System;

namespace Subassembly
{
    class Bahntrasse_mehrgleisig_links_V2023
    {
        /// <summary>
        /// The single object that every forwarding call targets; it stays null if loading fails.
        /// </summary>
        static private object _subassemblyProxy = null;
        static private System.Reflection.MethodInfo _DrawMethod = null;
        static private System.Reflection.MethodInfo _GetLogicalNamesMethod = null;
        static private System.Reflection.MethodInfo _GetInputParametersMethod = null;
        static private System.Reflection.MethodInfo _GetOutputParametersMethod = null;
        static Bahntrasse_mehrgleisig_links_V2023()
        {
            {
                string thisExecutableFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string proxyFile = System.IO.Path.Combine(thisExecutableFolder, "b4a2624243734f30a69bda71a355b93a_Proxy.dll");
                /// check if this subassembly is targeted to the latest Civil3D version
                string civil3dAppFolder = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                string proxyTemplateFile = System.IO.Path.Combine(civil3dAppFolder, "ProxyDllTemplate.tpl");
                bool needCompileCodes = false;
                // A missing proxy means compile. A proxy plus a template means compile only when
                // the proxy's write time is earlier than the template's. A proxy without a
                // template returns from the constructor, so InitializeMethods is never reached and
                // all cached fields stay null.
                if (!System.IO.File.Exists(proxyFile))
                    needCompileCodes = true;
                else if (System.IO.File.Exists(proxyTemplateFile))
                {
                    DateTime proxyFileTime = System.IO.File.GetLastWriteTime(proxyFile);
                    DateTime templateFileTime = System.IO.File.GetLastWriteTime(proxyTemplateFile);
                    if (proxyFileTime < templateFileTime)
                        needCompileCodes = true;
                }
                else
                    return; /// no compilation is performed, and the subassembly won't be valid
                if (needCompileCodes)
                {
                    string outputProxySource = System.IO.File.ReadAllText(proxyTemplateFile);
                    // Fills the template's placeholders with this class name, the file stem and a
                    // version string before compiling.
                    outputProxySource = outputProxySource.Replace("%SubassemblyClassName_Proxy%", "Bahntrasse_mehrgleisig_links_V2023");
                    outputProxySource = outputProxySource.Replace("%XamlFileName_Proxy%", "b4a2624243734f30a69bda71a355b93a");
                    outputProxySource = outputProxySource.Replace("%Version_Proxy%", "13.4.214.0");
                    string[] assembliesReferenced = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                    // The stale proxy is removed first so the compiler writes a fresh file at the
                    // same path.
                    if (System.IO.File.Exists(proxyFile))
                        System.IO.File.Delete(proxyFile);
                    CompileCodes(outputProxySource, assembliesReferenced, proxyFile);
                }
            }
            /// initialize all to-be-called methods
            {
                // Rebuilds the same path as proxyFile, which is scoped to the block above.
                InitializeMethods(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "b4a2624243734f30a69bda71a355b93a_Proxy.dll"));
            }
        }
        static private void InitializeMethods(string dllFile)
        {
            try
            {
                // Any exception from loading, from the type lookup (which throws when the type is
                // missing) or from construction is caught and discarded, leaving fields already
                // assigned with their values and the rest null.
                System.Reflection.Assembly proxyAssembly = System.Reflection.Assembly.LoadFrom(dllFile);
                Type proxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Bahntrasse_mehrgleisig_links_V2023", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch(System.Exception)
            {
            }
        }
        static private void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; GenerateExecutable false makes the
            // output a library.
            var cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using(var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var cr = provider.CompileAssemblyFromSource(cp, new string[] { sourceCodes });
                // When thrown from the static constructor, this exception reaches callers wrapped
                // in a TypeInitializationException.
                if (cr.Errors.HasErrors)
                    throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
            }
        }
        /// <summary>
        /// Each forwarder passes null as the argument list, so the proxy methods must take no
        /// parameters, and any return value is discarded.
        /// </summary>
        public void Draw() {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames() {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetOutputParameters() {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetInputParameters() {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
