/*
 * Marker attribute with no data, allowed once on a class and not inherited by subclasses.
 */
using System;
using CyteNor.Core.SystemTools;
namespace CyteNor.Core.WebCore.DocMetadata
{
    [AttributeUsageAttribute(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class SkipFromDocumentationAttribute : Attribute
    {
    }
}
