using System;
using UnityEngine;
using Object = System.Object;

public class VerySimpleXml
{
    // indent line
    public static string Indent(int num)
    {
        string line = "\t"; // tabulation
        // Indent(0) and Indent(1) both return one tab; Indent(3) returns three tabs.
        for (int i = 0; i < num - 1; i++)
        {
            line += "\t";
        }
        return line;
    }

    // returns "<name>"
    public static string StartNode(string nodeName)
    {
        return '<' + nodeName + '>';
    }

    // returns "<name>" with indent
    public static string StartNode(string nodeName, int indent)
    {
        return Indent(indent) + StartNode(nodeName);
    }

    // returns "</name>"
    public static string EndNode(string nodeName)
    {
        return "</" + nodeName + '>';
    }

    // returns "</name>" with indent
    public static string EndNode(string nodeName, int indent)
    {
        return Indent(indent) + EndNode(nodeName);
    }

    // by header and footer returns node value
    // for example NodeValue("<name>John</name>", "name") = "John"
    public static string NodeValue(string line, string nodeName)
    {
        string start = StartNode(nodeName);
        string end = EndNode(nodeName);
        // Takes the text between the first start tag and the first end tag, e.g. "<a>x</a>" with
        // "a" gives "x". No match for either tag makes the length negative and Substring throws.
        int sIndex = line.IndexOf(start) + start.Length;
        string value = line.Substring(sIndex, line.IndexOf(end) - sIndex);
        return value;
    }
}
