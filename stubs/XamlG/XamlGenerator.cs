// Stand-in for Xamarin.Forms' XAML build task (XamlG): for each .xaml given as AdditionalFiles with an
// x:Class, a partial class with one field per x:Name and an InitializeComponent that hands the page to
// the XAML loader of stubs/Xamarin (Xamarin.Forms.Xaml.Extensions.LoadFromXaml).
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlG
{
    [Generator]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string Forms = "http://xamarin.com/schemas/2014/forms";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml"))
                .Select((f, token) => Generate(f.GetText(token)?.ToString()))
                .Where(g => g != null);
            context.RegisterSourceOutput(files, (spc, g) => spc.AddSource(g.Value.Name + ".xaml.g.cs", SourceText.From(g.Value.Code, Encoding.UTF8)));
        }

        static (string Name, string Code)? Generate(string text)
        {
            if (text == null) return null;
            XElement root = XDocument.Parse(text).Root;
            string cls = (string)root.Attribute(XName.Get("Class", X));
            if (cls == null) return null;
            int dot = cls.LastIndexOf('.');
            var code = new StringBuilder();
            code.AppendLine("namespace " + cls.Substring(0, dot) + "\n{\n    partial class " + cls.Substring(dot + 1) + "\n    {");
            foreach (XElement e in root.Descendants().Where(e => e.Attribute(XName.Get("Name", X)) != null && !e.Ancestors().Any(a => a.Name.LocalName == "DataTemplate")))
                code.AppendLine("        private global::" + TypeName(e.Name) + " " + (string)e.Attribute(XName.Get("Name", X)) + ";");
            code.AppendLine("        private void InitializeComponent()\n        {\n            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(" + cls.Substring(dot + 1) + "));\n        }\n    }\n}");
            return (cls, code.ToString());
        }

        static string TypeName(XName name)
        {
            if (name.NamespaceName == Forms) return "Xamarin.Forms." + name.LocalName;
            string ns = name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0];
            return ns + "." + name.LocalName;
        }
    }
}
