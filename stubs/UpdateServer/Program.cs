// Stand-in for PrivaZo's update server (cdn.updates.example/offline/), which can't be had here. It serves,
// from the folder given as first argument, privazo.ver (the newest version as text major.minor.build) and
// privazo.zip (the update package, sent with its Content-Length so the client shows the download's progress)
// over HTTP on 127.0.0.1; the port is the second argument, 8085 by default. A file missing from the folder
// is answered 404. Start: dotnet run --project stubs/UpdateServer -- <folder> [port]
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

if (args.Length < 1)
{
    Console.WriteLine("UpdateServer <folder with privazo.ver and privazo.zip> [port]");
    return;
}
string folder = Path.GetFullPath(args[0]);
int port = args.Length > 1 ? int.Parse(args[1]) : 8085;

WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
WebApplication app = builder.Build();
app.MapGet("/privazo.ver", () => Serve("privazo.ver", "text/plain"));
app.MapGet("/privazo.zip", () => Serve("privazo.zip", "application/zip"));
app.Run();

IResult Serve(string name, string contentType)
{
    string path = Path.Combine(folder, name);
    return File.Exists(path) ? Results.File(path, contentType) : Results.NotFound();
}
