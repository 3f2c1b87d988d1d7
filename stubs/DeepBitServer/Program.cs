/*
 * Small working replacement for the pool's web API, on 127.0.0.1 at the port its command line
 * gives: GET /api/{key} answers that account's JSON from accounts.json beside it, read on each
 * request; an unknown key answers 404.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var listener = new HttpListener ();
listener.Prefixes.Add ($"http://127.0.0.1:{args[0]}/");
listener.Start ();
Console.WriteLine ($"listening on http://127.0.0.1:{args[0]}/api/{{key}}");
while (true) {
    var context = listener.GetContext ();
    var path = context.Request.Url.AbsolutePath;
    var accounts = JsonNode.Parse (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "accounts.json")));
    var account = path.StartsWith ("/api/") ? accounts [Uri.UnescapeDataString (path.Substring (5))] : null;
    context.Response.StatusCode = account == null ? 404 : 200;
    var body = Encoding.UTF8.GetBytes (account?.ToJsonString () ?? "unknown key");
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write (body);
    context.Response.Close ();
    Console.WriteLine ($"{context.Request.HttpMethod} {path} {context.Response.StatusCode}");
}
