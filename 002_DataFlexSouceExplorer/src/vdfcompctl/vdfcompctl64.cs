/*
 * Declares delegate types for a compiler's begin-compile and end-compile events. Each one's
 * TypeIdentifier attribute ties it to its COM type by GUID and name for type equivalence.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace vdfcompctl
{
    [TypeIdentifier("dd3f30f0-6e37-4812-ad20-239e9574dc9e", "vdfcompctl._IVDFCompilerEvents_OnBeginCompileEventHandler")]
    public delegate void _IVDFCompilerEvents_OnBeginCompileEventHandler();

    [TypeIdentifier("dd3f30f0-6e37-4812-ad20-239e9574dc9e", "vdfcompctl._IVDFCompilerEvents_OnEndCompileEventHandler")]
    public delegate void _IVDFCompilerEvents_OnEndCompileEventHandler([InAttribute()] bool compileSuccessful);
}
