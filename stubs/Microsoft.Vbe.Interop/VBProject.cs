// Stand-in for Microsoft.Vbe.Interop (VBProject, VBComponents, VBComponent, CodeModule): a VBA
// project keeps its modules in memory; Import reads a .bas file into a new module.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.Vbe.Interop
{
    public class VBProject
    {
        public VBComponents VBComponents { get; } = new VBComponents();
    }

    public class VBComponents : IEnumerable
    {
        private readonly List<VBComponent> items = new List<VBComponent>();

        public int Count => items.Count;

        public void Remove(VBComponent component) => items.Remove(component);

        /// <summary>Reads the module file; the module is named by its Attribute VB_Name line, else by the file name.</summary>
        public VBComponent Import(string fileName)
        {
            string code = File.ReadAllText(fileName);
            Match m = Regex.Match(code, "Attribute\\s+VB_Name\\s*=\\s*\"([^\"]+)\"");
            var component = new VBComponent(m.Success ? m.Groups[1].Value : Path.GetFileNameWithoutExtension(fileName), code);
            items.Add(component);
            return component;
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class VBComponent
    {
        internal VBComponent(string name, string code)
        {
            CodeModule = new CodeModule { Name = name, Code = code };
        }

        public string Name { get => CodeModule.Name; set => CodeModule.Name = value; }

        public CodeModule CodeModule { get; }
    }

    public class CodeModule
    {
        public string Name { get; set; }

        /// <summary>The module's source text, as imported.</summary>
        internal string Code { get; set; }
    }
}
