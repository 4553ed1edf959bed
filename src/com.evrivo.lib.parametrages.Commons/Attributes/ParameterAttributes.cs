using com.evrivo.lib.parametrages.Commons.Enums;
using System;

namespace com.evrivo.lib.parametrages.Commons.Attributes
{
    /// <summary>
    /// Propriété affichée et modifiable dans l'écran de paramétrage
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterEditAttribute : Attribute
    {
        public string DisplayName { get; set; } = "";
        public EParameterType EParameterType { get; set; } = EParameterType.Simple;
        public EParameterDisplayType EParameterDisplayType { get; set; } = EParameterDisplayType.Standard;
        /// <summary>
        /// Pour un champ étranger : la propriété qui porte l'entité liée
        /// </summary>
        public string EntityAttributeName { get; set; } = "";
        /// <summary>
        /// Pour un champ étranger : la propriété de l'entité liée qui est affichée
        /// </summary>
        public string EntityPropertyName { get; set; } = "";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ParameterAddAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ParameterDeleteAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterRequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// Les propriétés d'un même groupe forment ensemble une valeur unique
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterUniqueAttribute : Attribute
    {
        public int Group { get; set; }
    }

    /// <summary>
    /// Types de document acceptés par le champ
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterDocTypeAttribute : Attribute
    {
        public string[] Types { get; }

        public ParameterDocTypeAttribute(params string[] types)
        {
            Types = types;
        }
    }

    /// <summary>
    /// Type enfant de l'entité paramétrée, relié par sa clé étrangère
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ParameterHierarchyAttribute : Attribute
    {
        public string TypeName { get; }
        public string ForeignKey { get; }

        public ParameterHierarchyAttribute(string typeName, string foreignKey)
        {
            TypeName = typeName;
            ForeignKey = foreignKey;
        }
    }
}
