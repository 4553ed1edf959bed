namespace com.evrivo.lib.parametrages.Commons.Enums
{
    public enum EParameterType
    {
        Simple,
        /// <summary>
        /// Clé étrangère vers une seule entité
        /// </summary>
        ForeignTS,
        /// <summary>
        /// Clé étrangère vers plusieurs entités
        /// </summary>
        ForeignTM
    }

    public enum EParameterDisplayType
    {
        Standard
    }
}
