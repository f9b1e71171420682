/*
 * Describes one method parameter by its type, name and modifier. Name and modifier are XML
 * attributes, and the XML type name is Parameter.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core
{
    [XmlType("Parameter")]
    public record ParameterIdentifier
    {
        public TypeIdentifier ParameterType { get; init; }
        [XmlAttribute("name")] public string Name { get; init; }
        /// <summary>
        /// The modifier attribute is left out of the XML when it equals ParameterModifier.None.
        /// </summary>
        [XmlAttribute("modifier"), DefaultValue(ParameterModifier.None)] public ParameterModifier Modifier { get; init; }

        public ParameterIdentifier() { }

        protected ParameterIdentifier(ParameterIdentifier original)
        {
            ParameterType = original.ParameterType;
            Name = original.Name;
            Modifier = original.Modifier;
        }
    }
}
