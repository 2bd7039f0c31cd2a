/*
 * Empty, sealed, internal attribute class declared in the Microsoft.CodeAnalysis namespace within
 * this assembly.
 */
#nullable enable

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
