using System;

/// <summary>
/// Integer 2D point, such as a grid size or a cell in it.
/// </summary>
[Serializable]
public struct Point2
{
    public int X;
    public int Y;

    public Point2(int x, int y)
    {
        X = x;
        Y = y;
    }
}
