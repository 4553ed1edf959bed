using System;

namespace com.evrivo.lib.parametrages.Commons.Interfaces
{
    /// <summary>
    /// Donnée de référence éditable dans l'écran de paramétrage
    /// </summary>
    public interface IParametrable
    {
        string? Id { get; set; }

        /// <summary>
        /// Type sous lequel l'application a enregistré le service de lecture
        /// </summary>
        Type GetReadServiceType();
        Type GetCreateServiceType();
        Type GetUpdateServiceType();
        Type GetDeleteServiceType();
    }
}
