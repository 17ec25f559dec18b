/*
 * Attribute pairing a key with a description on a class, repeatable and not inherited; a null or
 * blank key throws CheckException, while the description is stored unchecked and may be null.
 */
using System;
using CyteNor.Core.SystemTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.WebCore.DocMetadata
{
    [AttributeUsageAttribute(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class LienMetadataAttribute : Attribute
    {
        public string Cle
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public LienMetadataAttribute(string cle, string description)
        {
            Check.MethodParameter.NonNullEtNonVide(() => cle);

            Cle = cle;
            Description = description;
        }
    }
}
