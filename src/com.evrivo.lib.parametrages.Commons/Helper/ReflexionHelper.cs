using System;

namespace com.evrivo.lib.parametrages.Commons.Helper
{
    public static class ReflexionHelper
    {
        /// <summary>
        /// Le type de ce nom complet, chargé depuis l'assembly nommée
        /// </summary>
        public static Type GetTypeFromString(string typeFullName, string assemblyName)
        {
            return Type.GetType(typeFullName + ", " + assemblyName, true)!;
        }
    }
}
