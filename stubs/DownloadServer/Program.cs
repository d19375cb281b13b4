// Stand-in for the download server: serves the folder named on its command line at
// http://127.0.0.1:<port>/download/. A folder answers with the names of its files, one a line (the
// feature zips of <rhino version>/, the notices of notices/), a file with its bytes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

static class Program
{
    static void Main(string[] args)
    {
        var root = Path.GetFullPath(args[0]);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{args[1]}/download/");
        listener.Start();
        Console.WriteLine($"Serving {root} at http://127.0.0.1:{args[1]}/download");
        while (true)
        {
            var context = listener.GetContext();
            var path = Path.Combine(root, context.Request.Url.LocalPath.Substring("/download".Length).TrimStart('/'));
            var body = Directory.Exists(path) ? Encoding.UTF8.GetBytes(string.Join("\n", Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(f => f)))
                : File.Exists(path) ? File.ReadAllBytes(path) : null;
            if (body == null)
                context.Response.StatusCode = 404;
            else
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
