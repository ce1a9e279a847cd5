using UnityEngine;

namespace CalreFen
{
    public static class VectorExtensions
    {
        /// <summary>
        /// The same vector with its y replaced.
        /// </summary>
        public static Vector3 withY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }
    }
}
