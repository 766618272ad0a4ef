using System;
using UnityEngine;

public static class GizmosExt
{
    /// <summary>
    /// Sets Gizmos.matrix for the lifetime of a using block and restores the previous matrix on
    /// Dispose.
    /// </summary>
    public struct GizmosMatrix : IDisposable
    {
        private readonly Matrix4x4 previous;

        public GizmosMatrix(Matrix4x4 matrix)
        {
            previous = Gizmos.matrix;
            Gizmos.matrix = matrix;
        }

        public void Dispose()
        {
            Gizmos.matrix = previous;
        }
    }
}
