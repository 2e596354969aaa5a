using System;

/// <summary>
/// Cell of the palace grid (a room's place in the palace, an item's place in a room).
/// Compared by value; a missing cell is null. Sent to the server as {x, y}.
/// </summary>
[Serializable]
public class IVector2
{
    public int x;
    public int y;

    public IVector2()
    {
    }

    public IVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static IVector2 operator +(IVector2 a, IVector2 b)
    {
        return new IVector2(a.x + b.x, a.y + b.y);
    }

    public static bool operator ==(IVector2 a, IVector2 b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return false;
        }

        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IVector2 a, IVector2 b)
    {
        return !(a == b);
    }

    public override bool Equals(object o)
    {
        return this == (o as IVector2);
    }

    public override int GetHashCode()
    {
        return x * 31 + y;
    }

    public override string ToString()
    {
        return string.Format("IVector2 {0}:{1}", x, y);
    }
}
