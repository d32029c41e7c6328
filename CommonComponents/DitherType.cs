/*
 * Two dither kinds: a fixed amount or a random one.
 */
using System;

namespace VallaTor
{
    public enum DitherType
    {
        FixedAmount,
        Random
    }
}
