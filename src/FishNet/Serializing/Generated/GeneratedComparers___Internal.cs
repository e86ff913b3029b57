/*
 * Declares a startup hook that Unity calls once on load; its body is empty, so it registers no
 * comparers.
 */
using System.Runtime.InteropServices;
using UnityEngine;
namespace FishNet.Serializing.Generated
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public static class GeneratedComparers___Internal
    {

        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnce()
        {
        }
    }
}
