namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Classification d'une erreur, écrite dans la colonne "Type d'erreur" du log.
    /// </summary>
    public enum TypeErreur
    {
        Code
    }
}
