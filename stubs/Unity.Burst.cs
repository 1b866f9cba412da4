// Stand-in for Unity's package Unity.Burst: the BurstCompile attribute, which changes nothing here.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute { }
}
