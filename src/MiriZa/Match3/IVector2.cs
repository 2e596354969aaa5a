/*
 * Integer grid coordinate with value equality: two values are equal exactly when both x and y
 * match, and the == and != operators defer to Equals.
 */
using System;
using UnityEngine;

namespace MiriZa.Match3
{
    [Serializable]
    public struct IVector2
    {
        public int x;
        public int y;

        public IVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Rounds each component up, so (1.2, -0.7) becomes (2, 0).
        /// </summary>
        public IVector2(Vector2 vector2)
        {
            x = Mathf.CeilToInt(vector2.x);
            y = Mathf.CeilToInt(vector2.y);
        }

        public override bool Equals(object o)
        {
            if (!(o is IVector2))
            {
                return false;
            }
            var rhs = (IVector2)o;
            return rhs.x == x && rhs.y == y;
        }

        public override string ToString()
        {
            return string.Format("IVector2 {0}:{1}", x, y);
        }

        public static bool operator ==(IVector2 v1, IVector2 v2)
        {
            return v1.Equals(v2);
        }

        public static bool operator !=(IVector2 v1, IVector2 v2)
        {
            return !v1.Equals(v2);
        }

		public override int GetHashCode()
		{
			// Equal values always give equal hashes; for example (2, 3) gives 2*31+3 = 65.
			return x * 31 + y;
		}
    }
}
