/*
 * Holds the script list for the generator and converts it to and from XML text. Serialize writes
 * indented XML with "\n" line breaks and a UTF-8 declaration, and Deserialize reads that text back
 * into a new instance. IsValidFileName checks whether a file name matches the name expected for a
 * given assembly. Character checking is turned off both when writing and when reading, so text
 * that Serialize produces can be read back with the same rules.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core;

public class GeneratorFile
{
    public static readonly string generatorAssemblyName = "LogicToolkit_ScriptGenerator";
    /// <summary>
    /// For example, with assembly name Game, the only accepted name is
    /// "Game.LogicToolkit_ScriptGenerator.additionalfile".
    /// </summary>
    private static readonly string generatorAdditionalFileName = "." + generatorAssemblyName + ".additionalfile";
    
    /// <summary>
    /// Only these subtypes can appear in Scripts, and serializing any other ScriptBase subtype
    /// fails.
    /// </summary>
    [XmlArrayItem(Type = typeof(GetPropertyScript))]
    [XmlArrayItem(Type = typeof(SetPropertyScript))]
    [XmlArrayItem(Type = typeof(InvokeMethodScript))]
    [XmlArrayItem(Type = typeof(EventScript))]
    [XmlArrayItem(Type = typeof(TweenScript))]
    [XmlArrayItem(Type = typeof(AwaitScript))]
    [XmlArrayItem(Type = typeof(NewInstanceScript))]
    public ScriptBase[] Scripts;
    
    public string Serialize()
    {
        var xmlSerializer = new XmlSerializer(typeof(GeneratorFile));
        
        var xmlWriterSettings = new XmlWriterSettings
        {
            CheckCharacters = false,
            Indent = true,
            NewLineChars = "\n"
        };
        
        // A StringWriter reports UTF-16 by default, and this subclass reports UTF-8 so that the
        // XML declaration says utf-8.
        using var sww = new StringWriterWithEncoding(Encoding.UTF8);
        // The writer is disposed, which flushes its output, before ToString reads the buffer.
        using (var writer = XmlWriter.Create(sww, xmlWriterSettings))
        {
            xmlSerializer.Serialize(writer, this);
        }
        return sww.ToString();
    }
    
    public static GeneratorFile Deserialize(string xml)
    {
        var xmlSerializer = new XmlSerializer(typeof(GeneratorFile));

        var xmlReaderSettings = new XmlReaderSettings()
        {
            CheckCharacters = false
        };
            
        using var reader = new StringReader(xml);
        using var xmlReader = XmlReader.Create(reader, xmlReaderSettings);
        
        return (GeneratorFile)xmlSerializer.Deserialize(xmlReader);
    }

    public static bool IsValidFileName(string fileName, string assemblyName)
    {
        return fileName == assemblyName + generatorAdditionalFileName;
    }

    private sealed class StringWriterWithEncoding : StringWriter {
        private readonly Encoding _Encoding;
 
        public StringWriterWithEncoding() {
        }
 
        public StringWriterWithEncoding(Encoding encoding) {
            _Encoding = encoding;
        }
 
        public override Encoding Encoding {
            get { return _Encoding; }
        }
    }
}
