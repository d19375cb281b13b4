// Stand-in for NorvirenBrowser.exe, the maker's separate browser program (not rebuilt): it only shows
// that it started, and in which folder.
using System;
using System.Windows.Forms;

static class Program
{
    static void Main()
    {
        var text = "NorvirenBrowser stand-in started in " + Environment.CurrentDirectory;
        Console.WriteLine(text);
        MessageBox.Show(text, "NorvirenBrowser");
    }
}
