// Stand-in for the phone SDK's XAML compile step: for each view with x:Class it emits the partial
// class with a field per x:Name and InitializeComponent(), which loads the view and finds the fields.
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlCompiler
{
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var views = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"))
                .Combine(context.CompilationProvider.Select((c, _) => c.AssemblyName));
            context.RegisterSourceOutput(views, (output, view) =>
            {
                var root = XElement.Parse(view.Left.GetText().ToString());
                var cls = (string)root.Attribute(X + "Class");
                if (cls == null)
                    return;
                var file = Path.GetFileName(view.Left.Path);
                int dot = cls.LastIndexOf('.');
                var fields = root.Descendants().Where(e => e.Attribute(X + "Name") != null)
                    .Select(e => new { Name = (string)e.Attribute(X + "Name"), Type = TypeOf(e.Name) }).ToList();
                var sb = new StringBuilder();
                sb.Append("namespace ").Append(cls.Substring(0, dot)).Append("\n{\n    partial class ").Append(cls.Substring(dot + 1)).Append("\n    {\n");
                foreach (var f in fields)
                    sb.Append("        internal ").Append(f.Type).Append(' ').Append(f.Name).Append(";\n");
                // Has no guard against a second call, so each call loads the view again, while the
                // SDK's generated InitializeComponent returns early after its first call.
                sb.Append("        public void InitializeComponent()\n        {\n");
                sb.Append("            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/")
                    .Append(view.Right).Append(";component/").Append(file).Append("\", global::System.UriKind.Relative));\n");
                foreach (var f in fields)
                    sb.Append("            ").Append(f.Name).Append(" = (").Append(f.Type).Append(")FindName(\"").Append(f.Name).Append("\");\n");
                sb.Append("        }\n    }\n}\n");
                output.AddSource(file + ".g.cs", sb.ToString());
            });
        }

        // clr-namespace:NS;assembly=... is namespace NS; the presentation namespace is System.Windows.Controls.
        static string TypeOf(XName name)
        {
            var ns = name.NamespaceName;
            ns = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls";
            return "global::" + ns + "." + name.LocalName;
        }
    }
}
