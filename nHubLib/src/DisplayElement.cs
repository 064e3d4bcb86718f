/*
 * Holds one positioned piece of display text and renders it as a field such as 5|10|16,Hi, in
 * x|y|height,text order, for a display-set sentence.
 */
namespace nHubLib;

public class DisplayElement
{
    public DisplayElement(int x, int y, int height, string text)
    {
        X = x;
        Y = y;
        Height = height;
        Text = text;
    }

    public int X { get; set; }

    public int Y { get; private set; }

    public int Height { get; private set; }

    public string Text { get; private set; }

    public string ToNmea()
    {
        var format = "{1}|{2}|{3},{4}";
        return string.Format(format, 0, X, Y, Height, Text);
    }
}
