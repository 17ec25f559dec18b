/*
 * Attribute holding a description text, allowed once on a class, method or property and not
 * inherited; a null or blank text throws CheckException when reflection builds the attribute.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.SystemTools;
using CyteNor.Core.ValidationTools;


namespace CyteNor.Core.WebCore.DocMetadata
{
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class DescriptionMetadataAttribute : Attribute
    {
        public string Description
        {
            get;
            private set;
        }

        public DescriptionMetadataAttribute(string description)
        {
            Check.MethodParameter.NonNullEtNonVide(() => description);

            this.Description = description;
        }
    }
}
