/*
 * Carries what the back service returns to the screen. A header describes the type's columns, its
 * add and delete rights and its child types. A row list wraps each data object with its
 * deletability and the displayed values of its foreign fields.
 */
using com.evrivo.lib.parametrages.Commons.Enums;
using System.Collections.Generic;

namespace com.evrivo.lib.parametrages.Commons.DataObjects
{
    public class ParameterHeaderData
    {
        public bool Addable { get; set; }
        public bool Deletable { get; set; }
        public List<ParameterHeaderColumn> EntityHeaders { get; set; } = new();
        /// <summary>
        /// Types enfants et leur clé étrangère
        /// </summary>
        public Dictionary<string, string> ChildsData { get; set; } = new();

        public class ParameterHeaderColumn
        {
            public string Name { get; set; } = "";
            public string PropertyName { get; set; } = "";
            public EParameterType EParameterType { get; set; }
            public EParameterDisplayType EParameterDisplayType { get; set; }
            public string EntityAttributeName { get; set; } = "";
            public bool IsRequired { get; set; }
            /// <summary>
            /// Starts as "*" when nothing sets it.
            /// </summary>
            public string DocTypes { get; set; } = "*";
        }
    }

    public class ParameterEntitiesData<T>
    {
        /// <summary>
        /// Generic, so the caller can cast the back service's object result to the concrete row
        /// type, as Program does with CityParam.
        /// </summary>
        public List<ParameterEntityData<T>> Datas { get; set; } = new();
    }

    public class ParameterEntityData<T>
    {
        public bool CanBeDeleted { get; set; }
        public T? Data { get; set; }
        /// <summary>
        /// Valeur affichée de chaque champ étranger, par nom d'affichage
        /// </summary>
        public Dictionary<string, string> ForeignData { get; set; } = new();
    }
}
