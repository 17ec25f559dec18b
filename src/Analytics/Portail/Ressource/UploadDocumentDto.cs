/*
 * Holds a document's integer id and two strings, Md5 and CheminSource, as settable properties that
 * satisfy IUploadDocument; nothing here is computed or validated.
 */
using CyteNor.Core.Web.Client.Interfaces;
using System.ComponentModel.DataAnnotations;

namespace CyteNor.Analytics.Portail.Ressource
{
    public class UploadDocumentDto : IUploadDocument
    {
        /// <summary>
        /// Id du document
        /// </summary>
        public int IdDocument
        {
            set;
            get;
        }


        public string Md5
        {
            get;
            set;
        }

        public string CheminSource
        {
            get;
            set;
        }
    }
}
