// Stand-in for Xamarin.Forms.Xaml: the public face of XAML loading (attributes, the parse error, LoadFromXaml).
using System;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Compile
    }

    // Markers only: every XAML is loaded at InitializeComponent.
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath)
        {
        }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, string file, int line, Exception innerException = null)
            : base($"{file}({line}): {message}", innerException)
        {
        }
    }

    public static class Extensions
    {
        // Builds the tree of the XAML text on the existing root object (called by the generated InitializeComponent).
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml, string file)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                throw new XamlParseException(e.Message, file, e.LineNumber, e);
            }
            XamlBuilder.Load(view, file, doc.Root);
            return view;
        }
    }
}
