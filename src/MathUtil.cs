/*
 * Integer GCD by Euclid's algorithm, and aspect-ratio fitting that turns a size into a whole
 * multiple of a ratio.
 */
using System;
using System.Windows;

public static class MathUtil
{
    public static int Gcd(int a, int b)
    {//最大公約数を求める
        if (a < b)
            return Gcd(b, a);
        int temp;
        while (b != 0)
        {
            temp = a % b;
            a = b;
            b = temp;
        }
        return a;
    }

    /// <summary>
    /// Example: 1600x900 at 4:3 gives w=400 and h=300. With both flags the smaller, 300, is used,
    /// giving 1200x900; width-only gives 1600x1200.
    /// </summary>
    public static Size CorrectAspectRatio(double width, double height, int horizontalAspect, int verticalAspect, bool horizontal = true, bool vertical = true)
    {
        //縦横比の補正値を求める処理
        double w = width / horizontalAspect;
        double h = height / verticalAspect;
        double adjust = Math.Min(w, h);
        if (horizontal && !vertical)
            adjust = w;
        else if (!horizontal && vertical)
            adjust = h;
        return new Size(adjust * horizontalAspect, adjust * verticalAspect);
    }
}
