/*
 * Pairs an index with an active flag that starts false.
 */
namespace PowerShellServer.core
{
  internal class TimeoutState : System.Object
  {
    internal int Index;

    internal bool IsActive = false;

    internal TimeoutState(int index)
    {
      this.Index = index;
    }
  }
}
