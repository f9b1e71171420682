/*
 * Base record that names a type member by its declaring type, its name and a static flag. Name and
 * IsStatic are written as XML attributes, and IsStatic is left out of the XML when it is false.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace LogicToolkit.ScriptGenerator.Core
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read these subtypes wherever a MemberIdentifier is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(FieldIdentifier))]
    [XmlInclude(typeof(PropertyIdentifier))]
    [XmlInclude(typeof(MethodIdentifier))]
    [XmlInclude(typeof(ConstructorIdentifier))]
    [XmlInclude(typeof(EventIdentifier))]
    public record MemberIdentifier
    {
        public TypeIdentifier DeclaringType { get; init; }
        [XmlAttribute("name")] public string Name { get; init; }
        [XmlAttribute("static"), DefaultValue(false)] public bool IsStatic { get; init; }

        public MemberIdentifier() { }

        /// <summary>
        /// Copy constructor used by with-expressions. Derived records chain to it so that these
        /// three values carry over to the copy.
        /// </summary>
        protected MemberIdentifier(MemberIdentifier original)
        {
            DeclaringType = original.DeclaringType;
            Name = original.Name;
            IsStatic = original.IsStatic;
        }
    }
}
