// A stand-in for the log-upload server (not part of the game): takes the multipart field "file" posted to
// /api/FileUpload/upload on a loopback port, stores it in a folder and answers 200.
// Usage: dotnet run --project stubs/upload -- <port> [folder]   (folder: uploads)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

int port = int.Parse(args[0]);
string dir = Directory.CreateDirectory(args.Length > 1 ? args[1] : "uploads").FullName;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/api/FileUpload/upload/");
listener.Start();
Console.WriteLine("upload: listening at http://127.0.0.1:{0}/api/FileUpload/upload, storing in {1}", port, dir);
while (true)
{
    var ctx = listener.GetContext();
    var body = new MemoryStream();
    ctx.Request.InputStream.CopyTo(body);
    // Latin1 keeps one char a byte, so the part's bytes come back unchanged.
    string text = Encoding.Latin1.GetString(body.ToArray());
    var m = Regex.Match(ctx.Request.ContentType ?? "", "boundary=\"?([^\";]+)");
    ctx.Response.StatusCode = 400;
    foreach (string part in m.Success ? text.Split("--" + m.Groups[1].Value) : new string[0])
    {
        int head = part.IndexOf("\r\n\r\n");
        if (ctx.Request.HttpMethod != "POST" || head < 0 || !Regex.IsMatch(part.Substring(0, head), "name=\"?file\"?(;|\r|$)")) continue;
        string file = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".log");
        File.WriteAllBytes(file, Encoding.Latin1.GetBytes(part.Substring(head + 4, part.Length - head - 6)));
        Console.WriteLine("upload: stored {0}", file);
        ctx.Response.StatusCode = 200;
    }
    ctx.Response.Close();
}
