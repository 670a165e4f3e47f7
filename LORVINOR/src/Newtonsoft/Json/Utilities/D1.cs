/*
 * Delegate type taking no arguments and returning an Object.
 */
using System;

namespace Newtonsoft.Json.Utilities
{
    public delegate Object D1();
}
