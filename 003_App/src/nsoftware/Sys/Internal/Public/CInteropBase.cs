/*
 * Base for interop wrappers, giving a disposal hook and a platform flag. IsWin9x is computed once,
 * when the type initializes, and is true whenever the platform id is not Win32NT.
 */
using System;

using System.Runtime.CompilerServices;

using System.Resources;



using System.Diagnostics.CodeAnalysis;

// 1591 no XML documentation
// 1573 no XML documentation for parameters

#pragma warning disable 1591
#pragma warning restore 1591

namespace nsoftware.Sys.Internal.Public {
#pragma warning disable 1591
#pragma warning restore 1591

[ System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never) ]
internal class CInteropBase : IDisposable {
// Destructor
  protected static bool IsWin9x = !(App.Text.FrameCodec.GetPlatformId(App.Text.EnvironmentProbe.GetOsVersion(863, 834), 750, 754) == System.PlatformID.Win32NT);
  /// <summary>
  /// The finalizer calls the virtual Dispose, so a subclass override also runs on finalization.
  /// </summary>
  ~CInteropBase()
   {
    Dispose();
  }

  public virtual void Dispose() {
  }
}

#pragma warning restore 1591

} // nsoftware.Sys.Internal.Public
