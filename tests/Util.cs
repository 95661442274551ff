/*
 * Builds test inputs on disk and reaches into the program under test. Temp and Write create
 * folders and files, Zip writes name and content pairs into an archive, Call and Field use
 * reflection to reach private members, and Run starts a process and captures both output streams.
 * The assembly attribute runs tests one at a time, because tests change PATH, the global I18n.Lang
 * and files in shared folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Small helpers shared by the tests: temporary folders, zips, private members, child processes.
static class Util
{
    public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static string Temp()
    {
        // A new GUID folder on every call keeps tests apart.
        string d = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    public static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// The arguments alternate entry name and content. Content is written as given when it is a
    /// byte[], and otherwise encoded from a string as UTF-8.
    /// </summary>
    public static void Zip(string path, params object[] nameThenData)
    {
        using (ZipArchive z = ZipFile.Open(path, ZipArchiveMode.Create))
            for (int i = 0; i < nameThenData.Length; i += 2)
            {
                object d = nameThenData[i + 1];
                byte[] b = d as byte[] ?? System.Text.Encoding.UTF8.GetBytes((string)d);
                using (Stream s = z.CreateEntry((string)nameThenData[i]).Open()) s.Write(b, 0, b.Length);
            }
    }

    // executável 32-bit little-endian Mach-O (o Builder o usa inteiro)
    public static byte[] MachO()
    {
        byte[] b = new byte[9000];
        // The fixed seed 7 makes the body identical on every call, so a stamp taken over one copy
        // matches another. Only the first four bytes are then overwritten with the header.
        new Random(7).NextBytes(b);
        b[0] = 0xCE; b[1] = 0xFA; b[2] = 0xED; b[3] = 0xFE;
        return b;
    }

    public static object Call(object target, string name, params object[] args)
    {
        Type t = target as Type ?? target.GetType();
        // A Type target means a static call with a null instance. The unwrapped inner exception
        // lets Assert.Throws see the method's own exception.
        try { return t.GetMethod(name, Any).Invoke(target is Type ? null : target, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, Any).GetValue(target);
    }

    public static string Stubs()
    {
        // Walks up from the test binary folder until it finds stubs/setup. TrimEnd('/') makes
        // GetDirectoryName step up from a path with a trailing slash instead of returning the same
        // folder.
        for (string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName(d.TrimEnd('/')))
            if (File.Exists(Path.Combine(d, "stubs", "setup"))) return Path.Combine(d, "stubs");
        throw new DirectoryNotFoundException("stubs");
    }

    public static int Run(string exe, string args, out string stdout, out string stderr)
    {
        ProcessStartInfo psi = new ProcessStartInfo(exe, args)
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process p = Process.Start(psi))
        {
            // Stderr is read asynchronously while stdout is read to the end. This way a child that
            // fills the stderr pipe does not block with nobody reading it.
            var err = p.StandardError.ReadToEndAsync();
            stdout = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            stderr = err.Result;
            return p.ExitCode;
        }
    }
}
