// The two helpers that 003 DeflateCompressor and BitWriter (built here for ZlibDeflater) call;
// ArrayCopier's owner (C2) or the junk-helper files (C4) may take them over.
namespace App.Text
{
    internal partial class ArrayCopier
    {
        internal static void d(System.Array source, int sourceIndex, System.Array target, int targetIndex, int count)
        {
            System.Array.Copy(source, sourceIndex, target, targetIndex, count);
        }
    }
}

namespace nsoftware.Sys.Internal.Public
{
    internal partial class CSystemTime
    {
        // junk-int helper [20]: Math.Min
        internal static int SmallerOf(int a, int b, int key1, int key2)
        {
            return (key1 ^ key2) == 20 ? System.Math.Min(a, b) : 0;
        }
    }
}
