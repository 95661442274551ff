/*
 * Tests three launcher routines by calling their private members through reflection: IPA
 * extraction into a game folder, the build stamp over recomp sources, and the download, verify and
 * extract path of EnsureTool against a loopback HTTP server. Each test builds its inputs in a
 * fresh temp folder through Util, so the tests share no files.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

public class ExtractAndToolTests
{
    [Fact]
    public void IpaExtractsNestedEntriesInsideTheAppFolderOnly()
    {
        string tmp = Util.Temp(), ipa = Path.Combine(tmp, "game.ipa"), root = Path.Combine(tmp, "r", "game");
        // The zip mixes normal app entries, one of them nested under data/, with an entry whose
        // name climbs two levels with "..". The test can then check that nested folders are
        // recreated and that the escaping entry is written nowhere.
        Util.Zip(ipa, "Payload/Xenowerk.app/Info.plist", "<plist/>",
            "Payload/Xenowerk.app/Xenowerk", Util.MachO(),
            "Payload/Xenowerk.app/data/level1.dat", "level",
            "Payload/Xenowerk.app/../../x.txt", "escape");

        // Util.Call unwraps TargetInvocationException, so an exception thrown by ExtractIpa
        // reaches the test as itself.
        string app = (string)Util.Call(typeof(Launcher), "ExtractIpa", ipa, root, null);

        Assert.Equal(Path.Combine(root, "Xenowerk.app"), app);
        Assert.Equal("level", File.ReadAllText(Path.Combine(app, "data", "level1.dat")));
        Assert.True(File.Exists(Path.Combine(app, "Xenowerk")));
        // "Payload/Xenowerk.app/../../x.txt" taken against root/Xenowerk.app would land in tmp/r.
        // That folder and root itself are both checked to be free of x.txt.
        Assert.False(File.Exists(Path.Combine(tmp, "r", "x.txt")));
        Assert.False(File.Exists(Path.Combine(root, "x.txt")));
    }

    [Fact]
    public void StampHashesNestedRecompSourcesOnly()
    {
        string dir = Util.Temp(), app = Path.Combine(dir, "app");
        Util.Write(Path.Combine(dir, "recomp", "lifter", "lift_t2.py"), "print()");
        string c = Util.Write(Path.Combine(dir, "recomp", "runtime", "main.c"), "int main(void){return 0;}");
        Directory.CreateDirectory(app);
        File.WriteAllBytes(Path.Combine(app, "Xenowerk"), Util.MachO());

        // A new .txt file under recomp must leave the stamp unchanged, while one added newline in
        // main.c must change it. So file contents are hashed, and a file that is not a source does
        // not enter the hash.
        string s1 = Builder.Stamp(dir, app);
        Util.Write(Path.Combine(dir, "recomp", "runtime", "notes.txt"), "not a source");
        Assert.Equal(s1, Builder.Stamp(dir, app));
        File.AppendAllText(c, "\n");
        Assert.NotEqual(s1, Builder.Stamp(dir, app));
    }

    // EnsureTool baixa de um servidor local, confere o SHA-256 e extrai o arquivo
    [Fact]
    public void EnsureToolChecksTheHashThenExtractsAndStamps()
    {
        string tmp = Util.Temp(), tools = Path.Combine(tmp, "tools"), archive = Path.Combine(tmp, "t.whl");
        Util.Zip(archive, "pkg/bin/z.txt", "zig", "pkg/m.dist-info/METADATA", "meta", "other/o.txt", "other");
        byte[] body = File.ReadAllBytes(archive);
        string sha = Builder.Sha256File(archive);

        // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
        // HttpListener can claim that port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Start();
        var server = new Thread(() =>
        {
            try
            {
                // Exactly two downloads are served: one for the call with the wrong pin and one
                // for the call with the right pin. http.Close in the finally block makes a
                // still-waiting GetContext throw HttpListenerException, which ends the thread
                // quietly.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext ctx = http.GetContext();
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }
            catch (HttpListenerException) { }
        }) { IsBackground = true };
        server.Start();
        try
        {
            // Tool is a private nested type, so Activator builds it from positional arguments. The
            // assertions below show that "zig" becomes the folder under tools and that "pkg/" is
            // the prefix stripped from kept entries: pkg/bin/z.txt ends up as zig/bin/z.txt.
            Type toolType = typeof(Builder).GetNestedType("Tool", BindingFlags.NonPublic);
            Func<string, object> tool = pin => Activator.CreateInstance(toolType,
                "T", "http://127.0.0.1:" + port + "/dl/t.whl", pin, (long)body.Length, "zig", "pkg/");
            Builder.Progress progress = delegate { };
            Func<bool> notCancelled = () => false;

            // When the pin is not the archive's SHA-256, EnsureTool must throw BuildError code 21
            // and leave no tool folder behind.
            BuildError e = Assert.Throws<BuildError>(() => Util.Call(typeof(Builder), "EnsureTool",
                tool(new string('0', 64)), tools, 0.0, 1.0, progress, notCancelled));
            Assert.Equal(21, e.Code);
            Assert.False(Directory.Exists(Path.Combine(tools, "zig")));

            Util.Call(typeof(Builder), "EnsureTool", tool(sha), tools, 0.0, 1.0, progress, notCancelled);
            string zig = Path.Combine(tools, "zig");
            Assert.Equal("zig", File.ReadAllText(Path.Combine(zig, "bin", "z.txt")));
            // Entries outside pkg/ are dropped. The dist-info folder is dropped too, even though
            // it sits inside the prefix.
            Assert.False(Directory.Exists(Path.Combine(zig, "m.dist-info")));
            Assert.False(Directory.Exists(Path.Combine(zig, "other")));
            // The marker file is named after the archive's file name in the URL and holds the
            // verified hash.
            Assert.Equal(sha, File.ReadAllText(Path.Combine(zig, ".t.whl.ok")));
        }
        finally { http.Close(); }
    }
}
