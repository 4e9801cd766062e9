// Stands in for UnityEngine.UnityException: thrown by scripts for errors in their setup.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
