using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CyteNor.Core.WebCore
{
    /// <summary>
    /// Ressource defini un element de base pour les ressource 
    /// </summary>
    public abstract class RessourceBase: IRessource
    {
        /// <summary>
        /// Contructeur
        /// </summary>
        protected RessourceBase()
        {
            // Created here so derived resources and ListeRessources can add links such as detail
            // without a null check. The constants below hold the same values as those in
            // ListeRessources; keep them equal.
            Links = new Dictionary<string, string>();
        }

        /// <summary>
        /// Liste des liens permettant la navigation vers d'autres ressources.(Non pris en compte lors des POST, PUT)
        /// </summary>
        [DocMetadata.DescriptionMetadata("Liste des liens permettant la navigation vers d'autres ressources.(Non pris en compte lors des POST, PUT)")]
        public Dictionary<string, string> Links { get; set; }

        /// <summary>
        /// Uri name de la ressource courant.
        /// </summary>
        public const string PARAM_SELF = "_self";
        /// <summary>
        /// En-tete du lien indiquant la page détail.
        /// </summary>
        public const string KEY_DETAIL = "detail";
        /// <summary>
        /// Constante qui représente le nom de la propriété Id de la ressource
        /// </summary>
        public const string RESSOURCE_ID = "Id";
    }
}
