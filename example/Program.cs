/*
 * Packs the folder that holds a Document.prt into a .sprx archive and then unpacks that archive
 * next to it. CreateSprFile must return null (success) before extraction runs, and the exit code
 * is 1 for bad usage, a create message or a null extraction result.
 */
using System;
using System.IO;
using Dorlania.STDB.Common.SprOperator;

/// <summary>
/// Document.prt のフォルダを .sprx に固め、その .sprx のフォルダへ解凍する例
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: Example <folder>/Document.prt <out>.sprx");
            return 1;
        }

        SprFile spr = new SprFile(args[1]);
        string message = spr.CreateSprFile(args[0], args[1]);
        if (message != null)
        {
            Console.WriteLine(message);
            return 1;
        }

        // GetFullPath runs first so that a bare output name still gives a real parent folder to
        // extract into.
        string extracted = spr.ExtractSprData(Path.GetDirectoryName(Path.GetFullPath(args[1])));
        Console.WriteLine(extracted);
        Console.WriteLine("CheckNewData: " + spr.CheckNewData());
        return extracted == null ? 1 : 0;
    }
}
