using System.Collections.Generic;

namespace CyteNor.Core.WebCore
{
    /// <summary>
    /// Ressource REST portant ses liens de navigation.
    /// </summary>
    public interface IRessource
    {
        Dictionary<string, string> Links { get; }
    }
}
