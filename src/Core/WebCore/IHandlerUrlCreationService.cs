using System;
using System.Linq.Expressions;

namespace CyteNor.Core.WebCore
{
    /// <summary>
    /// Crée l'url GET d'un appel de handler ; fourni par l'appelant de <see cref="ListeRessources{TR}"/>.
    /// </summary>
    public interface IHandlerUrlCreationService
    {
        string CreateGetUri<THandler>(Expression<Action<THandler>> appelHandler);
    }
}
