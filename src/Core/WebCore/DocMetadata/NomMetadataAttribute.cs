/*
 * Attribute holding a name, allowed once on a class or method and not inherited; a null or blank
 * name throws CheckException when reflection builds the attribute.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.SystemTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.WebCore.DocMetadata
{
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class NomMetadataAttribute : Attribute
    {
        public string Nom
        {
            get;
            private set;
        }

        public NomMetadataAttribute(string nom)
        {
            Check.MethodParameter.NonNullEtNonVide(() => nom);

            this.Nom = nom;
        }
    }
}
