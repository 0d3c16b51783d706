/*
 * Gives derived types a shallow Clone through MemberwiseClone, so reference fields such as arrays
 * stay shared with the copy; Equals and GetHashCode keep object reference identity, and
 * GetDisplayName returns null unless overridden.
 */
using System;

namespace PowerShellServer.core
{
  /// <summary> Abstract cloneable base object.</summary>
  internal abstract class CloneableBase : EnvironmentInfo, ICloneable
  {
    /// <summary>Duplicates this object</summary>
    public virtual object Clone()
    {
      return MemberwiseClone();
    }

    public override bool Equals(object obj)
    {
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public virtual string GetDisplayName()
    {
      return null;
    }
  }
}
