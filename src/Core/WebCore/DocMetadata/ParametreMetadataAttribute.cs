/*
 * Attribute holding a description for a single method parameter, allowed once per parameter and
 * not inherited; a null or blank description throws CheckException when reflection builds it.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.SystemTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.WebCore.DocMetadata
{
    [AttributeUsageAttribute(AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
    public class ParametreMetadataAttribute : Attribute
    {
        public string Description
        {
            get;
            private set;
        }

        public ParametreMetadataAttribute(string description)
        {
            Check.MethodParameter.NonNullEtNonVide(() => description);

            this.Description = description;
        }
    }
}
